/*
 * Shows modal dialogs in turn before the main window and reads each one's outcome afterwards: the
 * login view model's User, or whether the source setting now exists. ShutdownMode goes back to
 * closing with the main window only once that window has been made.
 */
using System;
using System.Windows;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;
using DbDoc.PowerDoc.ViewModel;
using DbDoc.PowerDoc.Views;

namespace DbDoc.PowerDoc
{
    /// <summary>
    /// The start: signs in when required, asks for the source when none is stored, then shows the
    /// main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The dialogs below must not end the application when they close.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Without sign-in, the user is just the current Windows account name, with Id 0 and
            // IsAdmin false.
            var user = new AppUser { Username = Environment.UserName };
            if (SettingsManager.RequireLogin())
            {
                var login = new Login();
                login.ShowDialog();
                // ShowDialog returns only after the window closes. User is still null if the
                // dialog was closed without a successful sign-in.
                user = ((LoginViewModel)login.DataContext).User;
                if (user == null)
                {
                    Shutdown();
                    return;
                }
            }

            if (SettingsManager.GetSettingByKey("SourceConnectionString") == null)
            {
                new SetupSource().ShowDialog();
                // The setting is read again because SetupSourceViewModel saves it only on Save.
                // Closing the dialog any other way leaves it missing and ends the application.
                if (SettingsManager.GetSettingByKey("SourceConnectionString") == null)
                {
                    Shutdown();
                    return;
                }
            }

            MainWindow = new Views.MainWindow(user);
            // This is set only after MainWindow is assigned, so from now on closing that window
            // ends the application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        internal static void PopupInfo(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        internal static void PopupError(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
