/*
 * Starts the desktop app by creating and seeding a SQLite database under local app data. It then
 * shows the welcome window or the main window, depending on whether onboarding was completed. The
 * database options are kept so the main window gets them, whether it opens now or after
 * onboarding. A startup exception is logged to a file and the app exits.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Data;
using PrintChequePro.Desktop.Licensing;
using Microsoft.UI.Xaml;

namespace PrintChequePro.Desktop
{
    public partial class App : Application
    {
        private Window? _window;
        /// <summary>
        /// Set in OnLaunched and needed by OpenMainWindow.
        /// </summary>
        private DbContextOptions<PrintChequeProDbContext>? _databaseOptions;

        public static Window? MainWindowInstance { get; private set; }

        public App()
        {
            InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            try
            {
                var dataDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PrintChequePro");
                // The folder must exist before SQLite can create the database file in it.
                Directory.CreateDirectory(dataDirectory);

                var databasePath = Path.Combine(dataDirectory, "printchequepro.db");
                var optionsBuilder = new DbContextOptionsBuilder<PrintChequeProDbContext>();
                optionsBuilder.UseSqlite($"Data Source={databasePath}");
                _databaseOptions = optionsBuilder.Options;

                // This short-lived context only creates the schema and the seed rows.
                // EnsureCreated leaves an existing database as it is.
                using (var context = new PrintChequeProDbContext(_databaseOptions))
                {
                    context.Database.EnsureCreated();
                    SeedData.EnsureSeeded(context);
                }

                if (OnboardingStore.HasCompleted())
                {
                    OpenMainWindow();
                }
                else
                {
                    OpenWelcomeWindow();
                }
            }
            catch (Exception ex)
            {
                var errorPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PrintChequePro",
                    "startup-error.log");
                File.WriteAllText(errorPath, $"{DateTimeOffset.UtcNow:O}{Environment.NewLine}{ex}");
                Exit();
            }
        }

        private void OpenWelcomeWindow()
        {
            var welcome = new WelcomeWindow();
            var openingMainWindow = false;
            welcome.OnboardingCompleted += (_, _) =>
            {
                OnboardingStore.MarkCompleted();
                OpenMainWindow();
                // Set before Close so the Closed handler knows the main window took over and does
                // not exit.
                openingMainWindow = true;
                welcome.Close();
            };
            welcome.Closed += (_, _) =>
            {
                // Closing the welcome window without finishing onboarding ends the app.
                if (!openingMainWindow)
                {
                    Exit();
                }
            };

            _window = welcome;
            _window.Activate();
        }

        private void OpenMainWindow()
        {
            // Throws if it runs before OnLaunched has stored the options.
            _window = new MainWindow(_databaseOptions ?? throw new InvalidOperationException("The local database is not available."));
            MainWindowInstance = _window;
            // Closing the main window ends the app.
            _window.Closed += (_, _) => Exit();
            _window.Activate();
        }
    }
}
