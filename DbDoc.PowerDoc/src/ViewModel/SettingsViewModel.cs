/*
 * The constructor loads a snapshot of the stored settings, the user list and the persistence
 * provider names, and the view edits these properties. SaveCommand writes the login flag, both
 * settings and all users back through SettingsManager, then raises Changed. Nothing is stored
 * before Save runs. SelectedProvider is read for display and is not written by Save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration.Provider;
using System.Linq;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;

namespace DbDoc.PowerDoc.ViewModel
{
    /// <summary>
    /// Edits the stored settings and users and shows the configured persistence providers; Save
    /// stores them all and raises Changed.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private DelegateCommand saveCommand;

        public event EventHandler Changed;

        public SettingsViewModel(AppUser loggedUser, Action<string, string> popupInfo, Action<string, string> popupError)
        {
            LoggedUser = loggedUser;
            PopupInfo = popupInfo;
            PopupError = popupError;
            RequireLogin = SettingsManager.RequireLogin();
            // A stored IncludeSystemObjects setting with DataType "bool" is required. A missing
            // key makes GetSettingByKey give null, and a text value fails the cast.
            IncludeSystemObjects = (bool)SettingsManager.GetSettingByKey("IncludeSystemObjects").Value;
            ExcludedDatabases = SettingsManager.GetSelectedSourceProvider().ExcludedDatabases;
            Users = new ObservableCollection<AppUser>(SettingsManager.GetAllUsers());
            // Each provider is cast to ProviderBase to read its configured Name.
            Providers = SettingsManager.GetPersistenceProviders().Cast<ProviderBase>().Select(p => p.Name).ToList();
            SelectedProvider = SettingsManager.GetSelectedProvider().Name;
        }

        public AppUser LoggedUser { get; private set; }

        public bool RequireLogin { get; set; }

        public bool IncludeSystemObjects { get; set; }

        public string ExcludedDatabases { get; set; }

        public ObservableCollection<AppUser> Users { get; private set; }

        public IList<string> Providers { get; private set; }

        public string SelectedProvider { get; private set; }

        public DelegateCommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new DelegateCommand(param => Save())); }
        }

        private void Save()
        {
            SettingsManager.UserLoginRequired(RequireLogin);
            // bool.ToString gives "True" or "False", which Setting.Value reads back with
            // bool.Parse.
            SettingsManager.SaveSetting(new Setting { Key = "IncludeSystemObjects", DataType = "bool", RawValue = IncludeSystemObjects.ToString() });
            // A null list is stored as empty text, so a later read gives "" rather than null.
            SettingsManager.SaveSetting(new Setting { Key = "ExcludedDatabases", DataType = "string", RawValue = ExcludedDatabases ?? string.Empty });
            // Every user in the list is handed over. In SettingsTests, blank names or empty
            // passwords are left out, and a known name is changed in place.
            SettingsManager.SaveUsers(Users);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
