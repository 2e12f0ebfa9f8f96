/*
 * Shows a welcome window that cycles through three feature blurbs every four seconds until the
 * user moves on. The constructor loads optional images from the Assets folder, styles and
 * maximizes the title bar, then starts a dispatcher timer whose ticks call AdvanceFeature. Each
 * advance fades the slide out, swaps in the next Features entry, updates the counter and dots,
 * then fades and slides the slide back in. Clicking the start button only raises
 * OnboardingCompleted and does not close the window.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using System.IO;

namespace PrintChequePro.Desktop;

public sealed partial class WelcomeWindow : Window
{
    /// <summary>
    /// The rotation index is taken modulo this array's length, but UpdateFeatureDots has exactly
    /// three dots, so the entry count and the dots must change together.
    /// </summary>
    private static readonly (string Title, string Description)[] Features =
    [
        ("Print with confidence", "Use bank-ready layouts and a live cheque preview before you send a cheque to your printer."),
        ("Keep your work on this PC", "Saved payees and personal alignment adjustments stay on this computer for a focused workflow."),
        ("Upgrade only when needed", "Print cheques up to LKR 80,000 free. A Pro license is only needed for higher-value cheques.")
    ];

    private readonly Microsoft.UI.Dispatching.DispatcherQueueTimer _featureTimer;
    /// <summary>
    /// Starts at 0, so the first tick moves the slide to entry 1.
    /// </summary>
    private int _featureIndex;

    public event EventHandler? OnboardingCompleted;

    public WelcomeWindow()
    {
        InitializeComponent();
        Title = "Welcome to Cheque Print Pro";
        LoadBrandImages();
        ConfigureTitleBar();

        _featureTimer = DispatcherQueue.CreateTimer();
        _featureTimer.Interval = TimeSpan.FromSeconds(4);
        _featureTimer.Tick += (_, _) => AdvanceFeature();
        _featureTimer.Start();
        // Stops the timer when the window closes, so no further ticks start animations.
        Closed += (_, _) => _featureTimer.Stop();
    }

    private void ConfigureTitleBar()
    {
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(AppTitleBar);
        AppWindowTitleBar titleBar = AppWindow.TitleBar;
        titleBar.ButtonBackgroundColor = Colors.Transparent;
        titleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
        titleBar.ButtonForegroundColor = Color.FromArgb(255, 23, 63, 115);
        titleBar.ButtonInactiveForegroundColor = Color.FromArgb(255, 91, 119, 152);
        titleBar.ButtonHoverBackgroundColor = Color.FromArgb(255, 225, 242, 253);
        titleBar.ButtonPressedBackgroundColor = Color.FromArgb(255, 202, 234, 254);
        // Only an OverlappedPresenter can maximize, so other presenter types keep their default
        // size.
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.Maximize();
        }
    }

    private void LoadBrandImages()
    {
        var printerLogoPath = Path.Combine(AppContext.BaseDirectory, "Assets", "printer-logo.png");
        // A missing file is skipped and leaves that image's Source unchanged, so startup does not
        // fail over an absent asset.
        if (File.Exists(printerLogoPath))
        {
            WelcomeHeaderLogo.Source = new BitmapImage(new Uri(printerLogoPath));
        }

        var featureImagePath = Path.Combine(AppContext.BaseDirectory, "Assets", "welcome-licensing-hero.png");
        if (File.Exists(featureImagePath))
        {
            WelcomeFeatureImage.Source = new BitmapImage(new Uri(featureImagePath));
        }
    }

    private void AdvanceFeature()
    {
        var fadeOut = new DoubleAnimation
        {
            To = 0,
            Duration = TimeSpan.FromMilliseconds(170)
        };
        Storyboard.SetTarget(fadeOut, FeatureSlide);
        Storyboard.SetTargetProperty(fadeOut, "Opacity");

        var storyboard = new Storyboard();
        storyboard.Children.Add(fadeOut);
        // The text is swapped only after the fade-out finishes, so the change happens while the
        // slide is invisible.
        storyboard.Completed += (_, _) =>
        {
            // Wraps around after the last entry. With three entries, index 2 becomes (2+1)%3 = 0
            // and the counter reads "01 / 03".
            _featureIndex = (_featureIndex + 1) % Features.Length;
            var feature = Features[_featureIndex];
            FeatureNumberText.Text = $"{_featureIndex + 1:00} / {Features.Length:00}";
            FeatureTitleText.Text = feature.Title;
            FeatureDescriptionText.Text = feature.Description;
            // Puts the slide 26 pixels to the right and fully transparent, so the enter animation
            // slides it left to 0 while fading it in over 260 ms.
            FeatureSlideTransform.X = 26;
            FeatureSlide.Opacity = 0;
            UpdateFeatureDots();

            var enter = new Storyboard();
            var fadeIn = new DoubleAnimation { To = 1, Duration = TimeSpan.FromMilliseconds(260) };
            Storyboard.SetTarget(fadeIn, FeatureSlide);
            Storyboard.SetTargetProperty(fadeIn, "Opacity");
            var slide = new DoubleAnimation { To = 0, Duration = TimeSpan.FromMilliseconds(260) };
            Storyboard.SetTarget(slide, FeatureSlideTransform);
            Storyboard.SetTargetProperty(slide, "X");
            enter.Children.Add(fadeIn);
            enter.Children.Add(slide);
            enter.Begin();
        };
        storyboard.Begin();
    }

    private void UpdateFeatureDots()
    {
        var active = new SolidColorBrush(Color.FromArgb(255, 8, 118, 209));
        var inactive = new SolidColorBrush(Color.FromArgb(255, 185, 226, 248));
        // The active dot is blue and 24 wide, and the others are pale and 8 wide. An index above 2
        // would leave every dot inactive.
        FeatureDotOne.Background = _featureIndex == 0 ? active : inactive;
        FeatureDotTwo.Background = _featureIndex == 1 ? active : inactive;
        FeatureDotThree.Background = _featureIndex == 2 ? active : inactive;
        FeatureDotOne.Width = _featureIndex == 0 ? 24 : 8;
        FeatureDotTwo.Width = _featureIndex == 1 ? 24 : 8;
        FeatureDotThree.Width = _featureIndex == 2 ? 24 : 8;
    }

    private void StartUsingApp_Click(object sender, RoutedEventArgs e)
    {
        // Nothing happens if no handler is attached. Any closing or navigation is left to the
        // subscribers.
        OnboardingCompleted?.Invoke(this, EventArgs.Empty);
    }
}
