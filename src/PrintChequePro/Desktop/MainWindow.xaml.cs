/*
 * Hosts the main window: it builds the view model from the given database options, switches pages
 * by toggling the visibility of page panels, and keeps title bar, license badge and preset buttons
 * in step with view model property changes. Before leaving a page, switching alignment preset or
 * closing the window, pending alignment edits go through one save/discard/cancel dialog, and a
 * cancel puts the earlier selection back. The cheque preview is rebuilt from scratch on each
 * PreviewFields change as a fixed-size canvas of device-independent units inside a uniform
 * Viewbox. Several bool flags guard against handlers firing again when the code itself changes a
 * selection or closes the window.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PrintChequePro.Desktop.Data;
using PrintChequePro.Desktop.ViewModels;

namespace PrintChequePro.Desktop;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Size of the preview canvas in device-independent units; every field position is laid out in
    /// this space, and MatchPreviewAspectRatio keeps the host at the same height-to-width ratio,
    /// which is exactly one half.
    /// </summary>
    private const double ChequePreviewWidth = 672.756;
    private const double ChequePreviewHeight = 336.378;
    /// <summary>
    /// Cached reference to the named PreviewHost border; stays null until the first render that
    /// finds it.
    /// </summary>
    private Border? _previewHost;
    /// <summary>
    /// Set once the SizeChanged handler is attached, so repeated renders do not stack up more
    /// handlers on the host.
    /// </summary>
    private bool _previewHostAspectRatioAttached;
    /// <summary>
    /// Controls how long the copy toast stays fully shown before it fades; each click restarts it.
    /// </summary>
    private readonly DispatcherTimer _copyConfirmationTimer;
    /// <summary>
    /// Item to select again when leaving a page is cancelled; null after the About page, which has
    /// no navigation item.
    /// </summary>
    private NavigationViewItem? _lastNavigatedItem;
    /// <summary>
    /// True while the code puts back the previous navigation item, so the SelectionChanged that
    /// this raises is ignored instead of prompting again.
    /// </summary>
    private bool _restoringNavigationSelection;
    /// <summary>
    /// True while the code sets the preset ComboBox selection itself, so the handler does not treat
    /// that change as a new user request.
    /// </summary>
    private bool _updatingAlignmentPresetSelection;
    /// <summary>
    /// Lets the second Closing event through after pending edits have been saved or discarded.
    /// </summary>
    private bool _allowWindowClose;

    /// <summary>
    /// Casts the navigation view's DataContext, so it can only be read after the constructor has
    /// set that context.
    /// </summary>
    private MainWindowViewModel ViewModel => (MainWindowViewModel)Navigation.DataContext;

    public MainWindow(DbContextOptions<PrintChequeProDbContext> options)
    {
        // Must run first: every named element used below, such as Navigation and AppTitleBar, is
        // created here.
        InitializeComponent();
        _copyConfirmationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1250) };
        _copyConfirmationTimer.Tick += CopyConfirmationTimer_Tick;
        Title = "Cheque Print Pro";
        LoadBrandImage();
        ConfigureTitleBar();
        // ViewModel reads this DataContext, so the event wiring and every UI update below must
        // come after this line.
        Navigation.DataContext = new MainWindowViewModel(options);
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        ViewModel.UpgradeRequired += ViewModel_UpgradeRequired;
        // Remembers the item the XAML selects at start as the fallback for a cancelled page
        // change.
        _lastNavigatedItem = Navigation.SelectedItem as NavigationViewItem;
        UpdatePresetActionVisibility();
        UpdateLicenseUiState();
        RenderChequePreview();
        // Runs on every activation, not just the first, so the printer list is reloaded and the
        // preview redrawn each time the window regains focus.
        Activated += async (_, _) =>
        {
            await ViewModel.LoadInstalledPrintersAsync();
            RenderChequePreview();
        };
    }

    private void ConfigureTitleBar()
    {
        // Content is drawn under the title bar and AppTitleBar becomes the drag region; the
        // caption buttons get transparent backgrounds and white glyphs to suit it.
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(AppTitleBar);

        var taskbarIconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "printer-app-icon.ico");
        // The icon is set only when the file is present in the output folder; otherwise the
        // default icon stays.
        if (File.Exists(taskbarIconPath))
        {
            AppWindow.SetIcon(taskbarIconPath);
        }

        var titleBar = AppWindow.TitleBar;
        titleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonForegroundColor = Windows.UI.Color.FromArgb(255, 255, 255, 255);
        titleBar.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(190, 255, 255, 255);
        titleBar.ButtonHoverBackgroundColor = Windows.UI.Color.FromArgb(64, 255, 255, 255);
        titleBar.ButtonPressedBackgroundColor = Windows.UI.Color.FromArgb(100, 255, 255, 255);
        // Hooked here so that every close request, including one from the caption button, checks
        // for unsaved alignment edits.
        AppWindow.Closing += AppWindow_Closing;

        // Only an overlapped presenter can be maximized; with any other presenter the window keeps
        // its size.
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.Maximize();
        }
    }

    private void LoadBrandImage()
    {
        var logoPath = Path.Combine(AppContext.BaseDirectory, "Assets", "printer-logo.png");
        // If the logo file is missing, the header image keeps whatever source the XAML gives it.
        if (File.Exists(logoPath))
        {
            HeaderLogo.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(logoPath));
        }
    }

    private async void Navigation_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // Ignores the change caused by putting back the earlier item, and any selection that is
        // not a NavigationViewItem, such as the null set by the About link.
        if (_restoringNavigationSelection ||
            args.SelectedItem is not NavigationViewItem item)
        {
            return;
        }

        // An item with no Tag is treated as the Write page.
        var page = item.Tag?.ToString() ?? "Write";
        // Moving to Templates skips the unsaved-edits prompt; any other page asks first, and on
        // Cancel or a failed save the earlier item is selected again under the restoring flag.
        if (page != "Templates" && !await ResolvePendingAlignmentChangesAsync())
        {
            _restoringNavigationSelection = true;
            Navigation.SelectedItem = _lastNavigatedItem;
            _restoringNavigationSelection = false;
            return;
        }

        // Only a confirmed move updates _lastNavigatedItem, so a later cancel returns to the last
        // page that was actually shown.
        NavigateTo(page);
        _lastNavigatedItem = item;
    }

    private async void RenletixLink_Click(object sender, RoutedEventArgs e)
    {
        // Same pending-edit check as a page change; on Cancel nothing changes.
        if (!await ResolvePendingAlignmentChangesAsync())
        {
            return;
        }

        // Clearing the selection raises SelectionChanged with a null item, which that handler
        // ignores, so it cannot navigate a second time.
        Navigation.SelectedItem = null;
        NavigateTo("About");
        _lastNavigatedItem = null;
    }

    /// <summary>
    /// Handles items that open an external page instead of a content page; the two Tag checks are
    /// separate, and any other tag does nothing here.
    /// </summary>
    private void Navigation_ItemInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
    {
        if (args.InvokedItemContainer is not NavigationViewItem item)
        {
            return;
        }

        if (item.Tag?.ToString() == "Updates")
        {
            OpenExternalLink("https://updates.example/releasenotes");
        }

        if (item.Tag?.ToString() == "OtherServices")
        {
            OpenExternalLink("https://vendor.example/products");
        }
    }

    private static void OpenExternalLink(string url)
    {
        // UseShellExecute must be true for a URL to open in the default handler; without it
        // Process.Start tries to run the string as a program.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    private void PreviewWatermark_PointerEntered(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        // Shared hover handler for the preview watermark link; senders of any other type are
        // ignored.
        if (sender is not HyperlinkButton button)
        {
            return;
        }

        button.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(80, 225, 242, 253));
        button.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 8, 118, 209));
    }

    private void PreviewWatermark_PointerExited(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (sender is not HyperlinkButton button)
        {
            return;
        }

        // Restores the idle look: a fully transparent background and a faint foreground at alpha
        // 53.
        button.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(0, 255, 255, 255));
        button.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(53, 8, 118, 209));
    }

    private async void AlignmentPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Returns early for changes the code makes itself, for senders that are not a ComboBox,
        // and when nothing of type AlignmentPresetOption was added, such as when the selection is
        // cleared.
        if (_updatingAlignmentPresetSelection ||
            sender is not ComboBox presetSelector ||
            e.AddedItems.OfType<AlignmentPresetOption>().FirstOrDefault() is not { } requestedPreset)
        {
            return;
        }

        var loadedPreset = ViewModel.LoadedAlignmentPreset;
        // Re-selecting the preset that is already loaded never prompts, even when it has unsaved
        // edits. Nor does a bank change: the loaded preset then belongs to the bank that was left
        // and is no longer in AlignmentPresets, so it cannot be selected back.
        if (loadedPreset is not null &&
            loadedPreset.Id != requestedPreset.Id &&
            ViewModel.AlignmentPresets.Contains(loadedPreset) &&
            ViewModel.HasUnsavedAlignmentChanges)
        {
            // Puts the selection back on the loaded preset while the dialog is open, so a Cancel
            // leaves the ComboBox and view model showing the preset that holds the edits.
            _updatingAlignmentPresetSelection = true;
            presetSelector.SelectedItem = loadedPreset;
            ViewModel.SelectedAlignmentPreset = loadedPreset;
            _updatingAlignmentPresetSelection = false;

            if (!await ResolvePendingAlignmentChangesAsync())
            {
                return;
            }
        }

        // Reached when no prompt was needed or the edits were saved or discarded; the flag keeps
        // this programmatic selection from coming back into the handler.
        _updatingAlignmentPresetSelection = true;
        presetSelector.SelectedItem = requestedPreset;
        ViewModel.ActivateAlignmentPreset(requestedPreset);
        _updatingAlignmentPresetSelection = false;
    }

    private async Task<bool> ResolvePendingAlignmentChangesAsync()
    {
        // With nothing pending the caller goes on at once and no dialog is shown.
        if (!ViewModel.HasUnsavedAlignmentChanges)
        {
            return true;
        }

        // XamlRoot comes from the window content; a ContentDialog cannot be shown without one.
        var dialog = new ContentDialog
        {
            XamlRoot = (Content as FrameworkElement)?.XamlRoot,
            Title = "Save alignment changes?",
            Content = $"{ViewModel.LoadedAlignmentPreset?.Name} has unsaved position changes. Save them before continuing?",
            PrimaryButtonText = "Save changes",
            SecondaryButtonText = "Discard",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        // Save passes on the view model's result, so a failed save blocks the move just as Cancel
        // does; Discard always allows it; Cancel or dismissal returns false.
        return await dialog.ShowAsync() switch
        {
            ContentDialogResult.Primary => ViewModel.SavePendingAlignmentChanges(),
            ContentDialogResult.Secondary => DiscardPendingAlignmentChanges(),
            _ => false
        };
    }

    /// <summary>
    /// Wraps the discard so it fits the bool-returning switch arm above.
    /// </summary>
    private bool DiscardPendingAlignmentChanges()
    {
        ViewModel.DiscardPendingAlignmentChanges();
        return true;
    }

    private async void AppWindow_Closing(Microsoft.UI.Windowing.AppWindow sender, Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
    {
        // The second pass after confirmation, or a close with nothing pending, goes through
        // untouched.
        if (_allowWindowClose || !ViewModel.HasUnsavedAlignmentChanges)
        {
            return;
        }

        // Cancel must be set before the first await, because the event is complete once the
        // handler yields; the window is then closed again below if the user confirms.
        args.Cancel = true;
        if (!await ResolvePendingAlignmentChangesAsync())
        {
            return;
        }

        // Close raises Closing again; this flag lets that second event through.
        _allowWindowClose = true;
        Close();
    }

    private void NavigateTo(string page)
    {
        // The view model is told first; the rest only changes what this window shows.
        ViewModel.NavigateCommand.Execute(page);
        // Write and Templates fill the viewport, so vertical scrolling is turned off for them; the
        // other pages scroll when they overflow.
        var showsFixedContent = page is "Write" or "Templates";

        ContentScrollViewer.VerticalScrollMode = showsFixedContent
            ? ScrollMode.Disabled
            : ScrollMode.Auto;
        ContentScrollViewer.VerticalScrollBarVisibility = showsFixedContent
            ? ScrollBarVisibility.Hidden
            : ScrollBarVisibility.Auto;

        // Exactly one page panel ends up visible for a known page name; an unknown name hides them
        // all.
        SuccessfulPrintCountPanel.Visibility = page == "Write" ? Visibility.Visible : Visibility.Collapsed;
        WritePage.Visibility = page == "Write" ? Visibility.Visible : Visibility.Collapsed;
        PayeesPage.Visibility = page == "Payees" ? Visibility.Visible : Visibility.Collapsed;
        TemplatesPage.Visibility = page == "Templates" ? Visibility.Visible : Visibility.Collapsed;
        PrintersPage.Visibility = page == "Printers" ? Visibility.Visible : Visibility.Collapsed;
        LicensingPage.Visibility = page == "License" ? Visibility.Visible : Visibility.Collapsed;
        AboutPage.Visibility = page == "About" ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void SetDefaultPreset_Click(object sender, RoutedEventArgs e)
    {
        // No preset selected means nothing to save as the default.
        if (ViewModel.SelectedAlignmentPreset is null)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = (Content as FrameworkElement)?.XamlRoot,
            Title = $"Use {ViewModel.SelectedAlignmentPreset.Name} as the default preset?",
            Content = "This preset will be saved locally and selected automatically whenever Cheque Print Pro opens.",
            PrimaryButtonText = "Save as default",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        // Only the primary button saves; Cancel or dismissal leaves the stored default unchanged.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            ViewModel.SavePreferredAlignmentPreset();
        }
    }

    private async void ViewModel_UpgradeRequired(object? sender, UpgradeRequiredEventArgs eventArgs)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = (Content as FrameworkElement)?.XamlRoot,
            Title = "A Pro license is required",
            Content = $"Free printing is available for cheques up to LKR 80,000. To print LKR {eventArgs.Amount:N2}, purchase and activate a Pro license.",
            PrimaryButtonText = "Buy Pro license",
            CloseButtonText = "Continue editing",
            DefaultButton = ContentDialogButton.Primary
        };

        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            ViewModel.OpenPurchaseWebsiteCommand.Execute(null);
        }
    }

    private void PayeeAutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // Programmatic changes, such as setting Text after a suggestion is chosen, are ignored so
        // they do not write back into DraftPayee.
        if (args.Reason != AutoSuggestionBoxTextChangeReason.UserInput)
        {
            return;
        }

        ViewModel.DraftPayee = sender.Text;
        // Reads PayeeSuggestions right after DraftPayee is set, so the list opens only when that
        // collection has entries at this point.
        sender.IsSuggestionListOpen = ViewModel.PayeeSuggestions.Count > 0;
    }

    private void PayeeAutoSuggestBox_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
    {
        if (args.SelectedItem is not PayeeOption selectedPayee)
        {
            return;
        }

        ViewModel.UsePayeeSuggestionCommand.Execute(selectedPayee);
        // Puts the chosen display name in the box; the Reason check above keeps this from being
        // treated as typing.
        sender.Text = selectedPayee.DisplayName;
    }

    private void AlignmentPositionTextBox_TextChanged(object sender, TextChangedEventArgs args)
    {
        if (sender is not TextBox textBox ||
            textBox.DataContext is not FieldAlignmentViewModel alignment ||
            textBox.Tag is not string axis)
        {
            return;
        }

        // The current culture is tried first and the invariant culture second, so "12,5" works
        // where comma is the decimal separator and "12.5" still parses. Text that parses in
        // neither, including an empty box mid-edit, leaves the stored value unchanged. Group
        // separators are not allowed, so neither culture can read the other's decimal mark as one.
        var styles = System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands;
        if (!decimal.TryParse(textBox.Text, styles, System.Globalization.CultureInfo.CurrentCulture, out var value) &&
            !decimal.TryParse(textBox.Text, styles, System.Globalization.CultureInfo.InvariantCulture, out value))
        {
            return;
        }

        // The Tag picks the axis; a value that parses but has any other Tag is not stored.
        if (axis == "X")
        {
            alignment.XMm = value;
        }
        else if (axis == "Y")
        {
            alignment.YMm = value;
        }
    }

    private void CopyDeviceId_Click(object sender, RoutedEventArgs e)
    {
        // Stopping the timer first means a repeat click restarts the full hold time instead of
        // letting an earlier tick fade the new toast early.
        _copyConfirmationTimer.Stop();
        CopyConfirmationToast.Visibility = Visibility.Visible;
        // Starts each show from invisible at 80% scale so the pop-in replays even if the toast is
        // still on screen.
        CopyConfirmationToast.Opacity = 0;
        CopyConfirmationScale.ScaleX = 0.8;
        CopyConfirmationScale.ScaleY = 0.8;

        // Opacity and both scale axes animate to 1 over 120 ms; the animations have no From, so
        // each starts at the values just set.
        var animation = new Microsoft.UI.Xaml.Media.Animation.Storyboard();
        var opacity = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation
        {
            To = 1,
            Duration = TimeSpan.FromMilliseconds(120)
        };
        var scaleX = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation
        {
            To = 1,
            Duration = TimeSpan.FromMilliseconds(120)
        };
        var scaleY = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation
        {
            To = 1,
            Duration = TimeSpan.FromMilliseconds(120)
        };

        // Targets are bound by property name; the scale animations drive the CopyConfirmationScale
        // transform, not the toast itself.
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(opacity, CopyConfirmationToast);
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(opacity, "Opacity");
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(scaleX, CopyConfirmationScale);
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(scaleX, "ScaleX");
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(scaleY, CopyConfirmationScale);
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(scaleY, "ScaleY");
        animation.Children.Add(opacity);
        animation.Children.Add(scaleX);
        animation.Children.Add(scaleY);
        animation.Begin();
        // The hold countdown starts with the pop-in, so the fade begins 1250 ms after the click,
        // not after the animation ends.
        _copyConfirmationTimer.Start();
    }

    private void CopyConfirmationTimer_Tick(object? sender, object e)
    {
        // One-shot: stopped on its first tick so the fade runs once per click.
        _copyConfirmationTimer.Stop();

        var opacity = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation
        {
            To = 0,
            Duration = TimeSpan.FromMilliseconds(140)
        };

        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(opacity, CopyConfirmationToast);
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(opacity, "Opacity");
        var animation = new Microsoft.UI.Xaml.Media.Animation.Storyboard();
        animation.Children.Add(opacity);
        // The toast is collapsed only after the 140 ms fade ends, so it stops taking layout space
        // and hit tests without cutting the fade short.
        animation.Completed += (_, _) => CopyConfirmationToast.Visibility = Visibility.Collapsed;
        animation.Begin();
    }

    private async void EditPayee_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the payee to edit; any other sender or tag does nothing.
        if (sender is not Button { Tag: PayeeOption payee })
        {
            return;
        }

        var nameBox = new TextBox
        {
            Text = payee.DisplayName,
            PlaceholderText = "Payee name",
            MinWidth = 320
        };

        var dialog = new ContentDialog
        {
            XamlRoot = (Content as FrameworkElement)?.XamlRoot,
            Title = "Edit saved payee",
            Content = nameBox,
            PrimaryButtonText = "Save changes",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        // Only Save applies the name; Cancel keeps the stored name.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        try
        {
            ViewModel.RenamePayee(payee.Id, nameBox.Text);
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException from the rename is shown in the payee status text; any
            // other exception is not caught here.
            ViewModel.PayeeStatus = $"Payee could not be updated: {ex.Message}";
        }
    }

    private async void ResetSelectedPreset_Click(object sender, RoutedEventArgs e)
    {
        // Only custom presets can be reset; a built-in or missing selection returns at once.
        if (ViewModel.SelectedAlignmentPreset is not AlignmentPresetOption { IsBuiltIn: false } preset)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = (Content as FrameworkElement)?.XamlRoot,
            Title = $"Reset {preset.Name}?",
            Content = $"This will replace {preset.Name} with Ink tank printer values for every bank and save those changes locally. This cannot be undone.",
            PrimaryButtonText = "Reset all banks",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            ViewModel.ResetCustomerAlignmentCommand.Execute(null);
        }
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
    {
        // Three view model properties are watched; any other property change is ignored.
        if (eventArgs.PropertyName == nameof(MainWindowViewModel.PreviewFields))
        {
            RenderChequePreview();
        }

        if (eventArgs.PropertyName == nameof(MainWindowViewModel.SelectedAlignmentPreset))
        {
            UpdatePresetActionVisibility();
        }

        if (eventArgs.PropertyName == nameof(MainWindowViewModel.IsProLicenseActivated))
        {
            UpdateLicenseUiState();
        }
    }

    private void UpdateLicenseUiState()
    {
        // Active Pro uses a green palette and the free version an amber one; the navigation status
        // text is green or red.
        var active = ViewModel.IsProLicenseActivated;
        var background = active ? Windows.UI.Color.FromArgb(255, 232, 247, 239) : Windows.UI.Color.FromArgb(255, 255, 247, 232);
        var border = active ? Windows.UI.Color.FromArgb(255, 166, 221, 188) : Windows.UI.Color.FromArgb(255, 242, 197, 54);
        var badgeBackground = active ? Windows.UI.Color.FromArgb(255, 207, 239, 219) : Windows.UI.Color.FromArgb(255, 255, 232, 163);
        var accent = active ? Windows.UI.Color.FromArgb(255, 20, 128, 74) : Windows.UI.Color.FromArgb(255, 154, 103, 0);

        LicenseStatusPanel.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(background);
        LicenseStatusPanel.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(border);
        LicenseStatusIconBadge.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(badgeBackground);
        LicenseStatusIcon.Symbol = active ? Symbol.Accept : Symbol.Help;
        LicenseStatusIcon.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(accent);
        LicenseStatusEyebrow.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(accent);
        LicenseNavigationStatus.Text = active ? "Pro version activated" : "Free trial version";
        LicenseNavigationStatus.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(active
            ? Windows.UI.Color.FromArgb(255, 20, 128, 74)
            : Windows.UI.Color.FromArgb(255, 220, 38, 38));
    }

    private void UpdatePresetActionVisibility()
    {
        // Save, reset, export, import and nudge controls are shown only for custom presets;
        // built-in presets and a null selection hide them all.
        var showsPresetActions = ViewModel.SelectedAlignmentPreset is { IsBuiltIn: false };
        var visibility = showsPresetActions ? Visibility.Visible : Visibility.Collapsed;
        SaveAlignmentButton.Visibility = visibility;
        ResetPresetButton.Visibility = visibility;
        ExportPresetButton.Visibility = visibility;
        ImportPresetButton.Visibility = visibility;
        NudgeControlsPanel.Visibility = visibility;
        // The column width is set to zero as well, because collapsing the panel alone would leave
        // its 250-unit column in the layout.
        NudgeControlsColumn.Width = showsPresetActions ? new GridLength(250) : new GridLength(0);
    }

    private void AlignmentFieldsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Deferred through the dispatcher queue so the styling runs after this event returns and
        // reads the containers' updated selection state.
        _ = AlignmentFieldsList.DispatcherQueue.TryEnqueue(UpdateAlignmentFieldSelectionStyles);
    }

    private void UpdateAlignmentFieldSelectionStyles()
    {
        for (var index = 0; index < AlignmentFieldsList.Items.Count; index++)
        {
            // Items with no realized container, or whose template root is not a Border, are
            // skipped and keep their current style.
            if (AlignmentFieldsList.ContainerFromIndex(index) is not ListViewItem { ContentTemplateRoot: Border container } item)
            {
                continue;
            }

            var selected = item.IsSelected;
            container.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(selected
                ? Windows.UI.Color.FromArgb(255, 225, 242, 253)
                : Windows.UI.Color.FromArgb(255, 255, 255, 255));
            container.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(selected
                ? Windows.UI.Color.FromArgb(255, 8, 118, 209)
                : Windows.UI.Color.FromArgb(255, 224, 239, 249));
            // Selected items get a 2-unit blue border on a light blue fill, others a 1-unit pale
            // border on white.
            container.BorderThickness = new Thickness(selected ? 2 : 1);
        }
    }

    private void RenderChequePreview()
    {
        // Looked up on first use and cached; if the host is still unavailable the whole render is
        // skipped.
        _previewHost ??= PreviewHost;
        if (_previewHost is null)
        {
            return;
        }

        if (!_previewHostAspectRatioAttached)
        {
            // Attached once only; from then on every resize of the host keeps its height tied to
            // its width.
            _previewHost.SizeChanged += (_, _) => MatchPreviewAspectRatio();
            _previewHostAspectRatioAttached = true;
        }

        MatchPreviewAspectRatio();

        // A new canvas is built on every call and replaces the old Viewbox child, so no earlier
        // elements stay behind.
        var canvas = new Canvas
        {
            Width = ChequePreviewWidth,
            Height = ChequePreviewHeight,
            Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White),
            Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry
            {
                Rect = new Windows.Foundation.Rect(0, 0, ChequePreviewWidth, ChequePreviewHeight)
            }
        };

        // Children are drawn in the order they are added: security band, lines and printed labels
        // first, then the field guides, then the field text on top.
        var securityBand = new Border
        {
            Width = ChequePreviewWidth,
            Height = 219.21259842519686,
            BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(70, 8, 145, 178)),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = new Image
            {
                Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///Assets/cheque-security-background.png")),
                Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill
            }
        };
        Canvas.SetTop(securityBand, 68.03149606299213);
        canvas.Children.Add(securityBand);

        // Turns millimetre offsets into canvas units; for example the main rule sits at 17 mm,
        // about 64.25 units down, and runs from 5 mm in from each side.
        const double dipsPerMillimetre = 3.7795275590551185;
        var mainLineY = dipsPerMillimetre * 17;
        AddPreviewLine(canvas, 5 * dipsPerMillimetre, mainLineY, ChequePreviewWidth - (5 * dipsPerMillimetre), mainLineY, Windows.UI.Color.FromArgb(110, 100, 116, 139));

        // With no bank selected the header shows the app name and takes the default header colour.
        var bankName = ViewModel.SelectedBank?.Name ?? "Cheque Print Pro";
        var bankHeader = CreatePreviewText(bankName, 6 * dipsPerMillimetre, 4 * dipsPerMillimetre, 16, 265, Microsoft.UI.Text.FontWeights.SemiBold, Microsoft.UI.Xaml.TextAlignment.Left);
        bankHeader.FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Georgia");
        bankHeader.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(BankHeaderColor(bankName));
        canvas.Children.Add(bankHeader);
        canvas.Children.Add(CreatePreviewText("DATE", 494, 20, 7, 60, Microsoft.UI.Text.FontWeights.Normal));
        canvas.Children.Add(CreatePreviewText("PAY", 18, 82, 7, 40, Microsoft.UI.Text.FontWeights.Normal));
        canvas.Children.Add(CreatePreviewText("RUPEES", 18, 127, 7, 50, Microsoft.UI.Text.FontWeights.Normal));
        canvas.Children.Add(CreatePreviewText("AUTHORIZED SIGNATURE", 505, 264, 7, 130, Microsoft.UI.Text.FontWeights.Normal, Microsoft.UI.Xaml.TextAlignment.Center));
        canvas.Children.Add(CreatePreviewText("PLEASE DO NOT WRITE BELOW THIS LINE", 18.898, 306, 7, 635, Microsoft.UI.Text.FontWeights.Normal, Microsoft.UI.Xaml.TextAlignment.Center));
        AddPreviewLine(canvas, 505, 264, 635, 264, Windows.UI.Color.FromArgb(150, 71, 85, 105));

        // Keys are matched ignoring case; two preview fields whose keys differ only by case make
        // ToDictionary throw.
        var fields = ViewModel.PreviewFields.ToDictionary(field => field.Key, StringComparer.OrdinalIgnoreCase);
        // Each known key gets its own guide drawing; keys with no entry just have no guide.
        if (fields.TryGetValue("date", out var dateField))
        {
            DrawDateCells(canvas, dateField);
        }

        if (fields.TryGetValue("payee", out var payeeField))
        {
            DrawPayeeGuide(canvas, payeeField, ChequePreviewWidth, dipsPerMillimetre);
        }

        if (fields.TryGetValue("amountFigures", out var amountFiguresField))
        {
            DrawAmountFrame(canvas, amountFiguresField, dipsPerMillimetre);
        }

        if (fields.TryGetValue("bearer", out var bearerField))
        {
            DrawBearerGuide(canvas, bearerField);
        }

        if (fields.TryGetValue("amountWords", out var amountWordsField))
        {
            DrawAmountWordsPreview(canvas, amountWordsField, dipsPerMillimetre);
        }

        if (fields.TryGetValue("crossing", out var crossingField))
        {
            DrawCrossingGuides(canvas, crossingField, dipsPerMillimetre);
        }

        // Date and amount-in-words are fully drawn by their helpers above, so only the other
        // fields get a plain text block here.
        foreach (var field in ViewModel.PreviewFields.Where(field =>
                     !string.Equals(field.Key, "date", StringComparison.OrdinalIgnoreCase) &&
                     !string.Equals(field.Key, "amountWords", StringComparison.OrdinalIgnoreCase)))
        {
            var isCrossing = string.Equals(field.Key, "crossing", StringComparison.OrdinalIgnoreCase);
            var isAmountFigures = string.Equals(field.Key, "amountFigures", StringComparison.OrdinalIgnoreCase);
            var textBlock = new TextBlock
            {
                Text = field.Value,
                Width = isAmountFigures ? Math.Max(0, field.Width - 80) : field.Width,
                FontSize = isCrossing ? 8.666666666666666 : field.FontSize,
                FontWeight = isCrossing ? Microsoft.UI.Text.FontWeights.SemiBold : field.Weight,
                TextAlignment = isCrossing ? Microsoft.UI.Xaml.TextAlignment.Center : isAmountFigures ? Microsoft.UI.Xaml.TextAlignment.Right : field.Alignment,
                TextWrapping = field.Key is "payee" or "amountFigures" or "bearer"
                    ? TextWrapping.NoWrap
                    : TextWrapping.Wrap,
                Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Black)
            };

            if (isCrossing)
            {
                // A 2.4 mm line height matches the 2.4 mm per line that DrawCrossingGuides allows
                // when sizing its box.
                textBlock.LineHeight = dipsPerMillimetre * 2.4;
                textBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            }

            // Rotation turns about the top-left corner, so the field's Left and Top stay the pivot
            // point.
            if (field.Rotation != 0)
            {
                textBlock.RenderTransformOrigin = new Windows.Foundation.Point(0, 0);
                textBlock.RenderTransform = new Microsoft.UI.Xaml.Media.RotateTransform { Angle = field.Rotation };
            }

            Canvas.SetLeft(textBlock, isAmountFigures ? field.Left + 76 : field.Left);
            Canvas.SetTop(textBlock, field.Top);
            canvas.Children.Add(textBlock);
        }

        // The Viewbox scales the fixed-size canvas uniformly to fit the host, so field positions
        // are never recalculated for the window size.
        _previewHost.Child = new Viewbox
        {
            Child = canvas,
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
        };
    }

    private void MatchPreviewAspectRatio()
    {
        // Before the first layout ActualWidth is 0, and nothing is done until a real width exists.
        if (_previewHost is null || _previewHost.ActualWidth <= 0)
        {
            return;
        }

        // For example a 1000-unit-wide host gets height 1000 × 336.378 / 672.756 = 500.
        var matchingHeight = _previewHost.ActualWidth * ChequePreviewHeight / ChequePreviewWidth;
        // An unset Height reads as NaN; the 0.5 tolerance skips tiny changes so setting Height
        // does not keep raising SizeChanged.
        if (double.IsNaN(_previewHost.Height) || Math.Abs(_previewHost.Height - matchingHeight) > 0.5)
        {
            _previewHost.Height = matchingHeight;
        }
    }

    private static void DrawDateCells(Canvas canvas, ChequePreviewFieldViewModel field)
    {
        // Empty or blank values show the placeholder; others are padded with spaces or cut to
        // exactly 8 characters, so "0105" fills four cells and leaves four blank.
        var value = string.IsNullOrWhiteSpace(field.Value) ? "DDMMYYYY" : field.Value.PadRight(8)[..8];
        // The field width is split into 8 equal cells, each drawn 0.7 narrower to leave a gap; a
        // 160-wide field gives 20-unit steps and 19.3-unit cells.
        var cellWidth = field.Width / 8;
        for (var index = 0; index < 8; index++)
        {
            var cell = new Border
            {
                Width = cellWidth - 0.7,
                Height = 18.898,
                Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(180, 255, 255, 255)),
                BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(150, 71, 85, 105)),
                BorderThickness = new Thickness(0.7),
                Child = new TextBlock
                {
                    Text = value[index].ToString(),
                    FontSize = field.FontSize,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            Canvas.SetLeft(cell, field.Left + (index * cellWidth));
            Canvas.SetTop(cell, field.Top);
            canvas.Children.Add(cell);
        }
    }

    private static void DrawPayeeGuide(Canvas canvas, ChequePreviewFieldViewModel field, double chequeWidth, double dipsPerMillimetre)
    {
        // One rule 5 mm below the field top, from the field's left edge to 20 mm short of the
        // cheque's right edge, whatever the field width.
        AddPreviewLine(canvas, field.Left, field.Top + (5 * dipsPerMillimetre), chequeWidth - (20 * dipsPerMillimetre), field.Top + (5 * dipsPerMillimetre), Windows.UI.Color.FromArgb(150, 71, 85, 105));
    }

    private static void DrawAmountFrame(Canvas canvas, ChequePreviewFieldViewModel field, double dipsPerMillimetre)
    {
        // A 10 mm tall semi-transparent box; the figures themselves are drawn later by the main
        // text loop.
        var frame = new Border
        {
            Width = field.Width,
            Height = 10 * dipsPerMillimetre,
            Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(150, 255, 255, 255)),
            BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(150, 71, 85, 105)),
            BorderThickness = new Thickness(1)
        };
        Canvas.SetLeft(frame, field.Left);
        Canvas.SetTop(frame, field.Top);
        canvas.Children.Add(frame);

        canvas.Children.Add(CreatePreviewText("Amount", field.Left + 6, field.Top + 5, 7, 42, Microsoft.UI.Text.FontWeights.Normal));
        canvas.Children.Add(CreatePreviewText("Rs.", field.Left + 50, field.Top + 11, 9, 24, Microsoft.UI.Text.FontWeights.SemiBold));
        // Vertical divider 46 units in, inset 4 units at top and bottom, between the Amount/Rs.
        // labels and the figures.
        AddPreviewLine(canvas, field.Left + 46, field.Top + 4, field.Left + 46, field.Top + (10 * dipsPerMillimetre) - 4, Windows.UI.Color.FromArgb(120, 71, 85, 105));
    }

    private static void DrawBearerGuide(Canvas canvas, ChequePreviewFieldViewModel field)
    {
        // Only the printed label is drawn here; the field's own value is drawn over it later by
        // the main text loop.
        var label = CreatePreviewText("Or Bearer", field.Left, field.Top, 7, field.Width, Microsoft.UI.Text.FontWeights.Normal);
        label.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.DarkSlateGray);
        canvas.Children.Add(label);
    }

    private static void DrawAmountWordsPreview(
        Canvas canvas,
        ChequePreviewFieldViewModel field,
        double dipsPerMillimetre)
    {
        // The lines come from WrapPreviewText, which uses the same per-line indent and width as
        // this loop, so each pre-broken line fits its guide.
        var lines = WrapPreviewText(field.Value, field, dipsPerMillimetre);
        // At least three writing lines with guides are always drawn; guides past the last text
        // line are left empty.
        var lineCount = Math.Max(3, lines.Count);
        for (var index = 0; index < lineCount; index++)
        {
            // Each line is indented 1 mm more than the one above and sits in a 6 mm band with its
            // guide at the bottom; line index 2 starts 2 mm in, and its guide is 18 mm below the
            // field top.
            var indent = index * 1 * dipsPerMillimetre;
            var wrapWidth = Math.Max(0, field.Width - indent);
            var writingTop = field.Top + (index * 6 * dipsPerMillimetre);
            var guideY = field.Top + ((index + 1) * 6 * dipsPerMillimetre);
            AddPreviewLine(
                canvas,
                field.Left + indent,
                guideY,
                field.Left + field.Width,
                guideY,
                Windows.UI.Color.FromArgb(150, 71, 85, 105));

            if (index >= lines.Count)
            {
                continue;
            }

            var textBlock = new TextBlock
            {
                Text = lines[index],
                Width = wrapWidth,
                Height = 6 * dipsPerMillimetre,
                FontSize = field.FontSize,
                FontWeight = field.Weight,
                Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Black),
                TextAlignment = field.Alignment,
                TextWrapping = TextWrapping.NoWrap,
                LineHeight = 6 * dipsPerMillimetre,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight
            };
            Canvas.SetLeft(textBlock, field.Left + indent);
            Canvas.SetTop(textBlock, writingTop);
            canvas.Children.Add(textBlock);
        }
    }

    private static List<string> WrapPreviewText(
        string value,
        ChequePreviewFieldViewModel field,
        double dipsPerMillimetre)
    {
        var lines = new List<string>();
        // Each newline starts a new paragraph, and words are split on any whitespace, so a
        // carriage return before a newline is dropped.
        foreach (var paragraph in value.Split('\n'))
        {
            var currentLine = "";
            foreach (var word in paragraph.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = string.IsNullOrEmpty(currentLine) ? word : $"{currentLine} {word}";
                // The width allowed shrinks by 1 mm for every line already produced, matching the
                // indent DrawAmountWordsPreview gives that line.
                var indent = lines.Count * 1 * dipsPerMillimetre;
                var wrapWidth = Math.Max(0, field.Width - indent);
                // Greedy fill: a word moves to a new line only when the line already has text and
                // the candidate would overflow, so a single over-long word stays whole, and a zero
                // width never breaks.
                if (!string.IsNullOrEmpty(currentLine) &&
                    wrapWidth > 0 &&
                    MeasurePreviewTextWidth(candidate, field) > wrapWidth)
                {
                    lines.Add(currentLine);
                    currentLine = word;
                    continue;
                }

                currentLine = candidate;
            }

            if (!string.IsNullOrEmpty(currentLine))
            {
                lines.Add(currentLine);
            }
            else if (paragraph.Length == 0)
            {
                lines.Add("");
            }
        }

        // Always returns at least one entry; input that yields no lines, such as only spaces,
        // gives one empty line.
        return lines.Count == 0 ? [""] : lines;
    }

    private static double MeasurePreviewTextWidth(string value, ChequePreviewFieldViewModel field)
    {
        // A throwaway block measured with unbounded space gives the natural single-line width for
        // the field's font size and weight; it is never added to the tree.
        var measurementTextBlock = new TextBlock
        {
            Text = value,
            FontSize = field.FontSize,
            FontWeight = field.Weight,
            TextWrapping = TextWrapping.NoWrap
        };
        measurementTextBlock.Measure(new Windows.Foundation.Size(
            double.PositiveInfinity,
            double.PositiveInfinity));
        return measurementTextBlock.DesiredSize.Width;
    }

    private static void DrawCrossingGuides(Canvas canvas, ChequePreviewFieldViewModel field, double dipsPerMillimetre)
    {
        // Height allows 2.4 mm per text line plus 2 mm, at least 6 mm: one line gives 4.4, raised
        // to 6; two lines give 6.8 mm.
        var guideHeight = Math.Max(6, (field.Value.Split('\n').Length * 2.4) + 2) * dipsPerMillimetre;
        var guides = new Canvas
        {
            Width = field.Width,
            Height = guideHeight,
            RenderTransformOrigin = new Windows.Foundation.Point(0, 0),
            RenderTransform = new Microsoft.UI.Xaml.Media.RotateTransform { Angle = -35 }
        };
        // Two rules, one 1.2 mm above the box top and one 1.2 mm above its bottom, enclose the
        // crossing text.
        AddPreviewLine(guides, 0, -1.2 * dipsPerMillimetre, field.Width, -1.2 * dipsPerMillimetre, Microsoft.UI.Colors.Black);
        AddPreviewLine(guides, 0, guideHeight - (1.2 * dipsPerMillimetre), field.Width, guideHeight - (1.2 * dipsPerMillimetre), Microsoft.UI.Colors.Black);
        Canvas.SetLeft(guides, field.Left);
        Canvas.SetTop(guides, field.Top);
        canvas.Children.Add(guides);
    }

    private static void AddPreviewLine(Canvas canvas, double x1, double y1, double x2, double y2, Windows.UI.Color color)
    {
        // Coordinates are in the given canvas's own space, so for the rotated crossing canvas they
        // turn with it.
        canvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
        {
            X1 = x1,
            Y1 = y1,
            X2 = x2,
            Y2 = y2,
            Stroke = new Microsoft.UI.Xaml.Media.SolidColorBrush(color),
            StrokeThickness = 1
        });
    }

    private static Windows.UI.Color BankHeaderColor(string bankName)
    {
        // Checked in order on the lower-cased name, so a name that holds two keywords takes the
        // colour of the first listed; no match gives a dark default.
        var normalized = bankName.ToLowerInvariant();
        if (normalized.Contains("commercial")) return Windows.UI.Color.FromArgb(255, 0, 93, 169);
        if (normalized.Contains("hatton")) return Windows.UI.Color.FromArgb(255, 18, 63, 120);
        if (normalized.Contains("people")) return Windows.UI.Color.FromArgb(255, 207, 61, 44);
        if (normalized.Contains("sampath")) return Windows.UI.Color.FromArgb(255, 198, 29, 45);
        if (normalized.Contains("seylan")) return Windows.UI.Color.FromArgb(255, 0, 118, 189);
        if (normalized.Contains("hsbc")) return Windows.UI.Color.FromArgb(255, 219, 0, 17);
        if (normalized.Contains("ceylon")) return Windows.UI.Color.FromArgb(255, 185, 138, 0);
        return Windows.UI.Color.FromArgb(255, 15, 23, 42);
    }

    /// <summary>
    /// Builds a positioned, dark slate grey label with left alignment unless told otherwise; the
    /// caller must add it to a canvas.
    /// </summary>
    private static TextBlock CreatePreviewText(
        string value,
        double left,
        double top,
        double fontSize,
        double width,
        Windows.UI.Text.FontWeight weight,
        Microsoft.UI.Xaml.TextAlignment alignment = Microsoft.UI.Xaml.TextAlignment.Left)
    {
        var textBlock = new TextBlock
        {
            Text = value,
            Width = width,
            FontSize = fontSize,
            FontWeight = weight,
            TextAlignment = alignment,
            Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.DarkSlateGray)
        };
        Canvas.SetLeft(textBlock, left);
        Canvas.SetTop(textBlock, top);
        return textBlock;
    }
}
