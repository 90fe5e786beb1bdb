/*
 * Settings window whose view model reads all stored values in its constructor, so the window shows
 * them as they were when it opened.
 */
using System;
using System.Windows;
using DbDoc.BusinessObjects;
using DbDoc.PowerDoc.ViewModel;

namespace DbDoc.PowerDoc.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public Settings(AppUser user, Action<string, string> popupInfo, Action<string, string> popupError)
        {
            InitializeComponent();
            DataContext = new SettingsViewModel(user, popupInfo, popupError);
        }
    }
}
