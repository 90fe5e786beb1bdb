/*
 * Backs the main window. It loads the database list from DatabaseManager, wraps each Database in a
 * DatabaseModel tree for display, and exposes commands for refresh, background synchronization,
 * saving the selected object's comment, settings and exit. The constructor, Refresh and
 * SynchronizeDatabases each rebuild Databases and DatabasesModel together from a fresh
 * GetDatabases(true) call. Synchronization runs on a new thread behind a shared lock, and the tree
 * rebuild is sent back to the UI thread through the dispatcher. Users see results through
 * StatusMessage and the PopupInfo and PopupError delegates passed to the constructor.
 */
using System;
using System.Threading;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;
using DbDoc.PowerDoc.Model;
using DbDoc.PowerDoc.Views;
using System.Collections.ObjectModel;
using System.Windows;

namespace DbDoc.PowerDoc.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// This is the window the view model was created for, and OnExitExecuted casts it to
        /// IRequestExit to end the application.
        /// </summary>
        Window _CurrentView;
        AppUser _LoggedUser;
        ObservableCollection<Database> _Databases;
        ObservableCollection<DatabaseModel> _DatabasesModel;
        DbObjectModel _SelectedObject;
        DelegateCommand _RefreshCommand;
        DelegateCommand _SynchronizeCommand;
        DelegateCommand _UpdateSelectedObjectCommand;
        DelegateCommand _ExitCommand;
        DelegateCommand _SettingsCommand;
        string _StatusMessage;
        string _Message;
        bool _EnableSynchronizeButton;

        MainWindow mainWindow;
        AppUser user;

        /// <summary>
        /// Like the other command properties, the command is created lazily on first read, so
        /// bindings get the same instance. The setter can swap in a different command.
        /// </summary>
        public DelegateCommand SettingsCommand
        {
            get
            {
                if (_SettingsCommand == null)
                {
                    _SettingsCommand = new DelegateCommand(param => this.OnSettingsCommandExecuted());
                }
                return _SettingsCommand;
            }
            set { _SettingsCommand = value; }
        }

        /// <summary>
        /// Opens the settings window without blocking. Its DataContext must be a SettingsViewModel
        /// or the cast throws. Its Changed event is hooked so that a save produces an info popup.
        /// </summary>
        private void OnSettingsCommandExecuted()
        {
            var s = new Settings(LoggedUser, PopupInfo, PopupError);
            ((SettingsViewModel)s.DataContext).Changed += Settings_Changed;
            s.Show();
        }

        private void Settings_Changed(object sender, EventArgs e)
        {
            PopupInfo("Settings have been saved.","Settings Updated.");
        }

        public AppUser LoggedUser
        {
            get { return _LoggedUser; }
            set { _LoggedUser = value; }
        }        


        public string Message
        {
            get { return _Message; }
            set 
            {
                _Message = value;
                OnPropertyChanged("Message");
            }
        }


        public DelegateCommand ExitCommand
        {
            get
            {
                if (_ExitCommand == null)
                {
                    _ExitCommand = new DelegateCommand(param => this.OnExitExecuted());
                }
                return _ExitCommand;
            }
            set { _ExitCommand = value; }
        }        

        public DelegateCommand UpdateSelectedObjectCommand
        {
            get
            {
                if (_UpdateSelectedObjectCommand == null)
                {
                    _UpdateSelectedObjectCommand = new DelegateCommand(param => this.UpdateSelectedObject());
                }
                return _UpdateSelectedObjectCommand;
            }
            set { _UpdateSelectedObjectCommand = value; }
        }

       
        public ObservableCollection<Database> Databases
        {
            get { return _Databases; }
            set 
            { 
                _Databases = value;
                OnPropertyChanged("Databases");
            }
        }      

        public ObservableCollection<DatabaseModel> DatabasesModel
        {
            get { return _DatabasesModel; }
            set
            {
                _DatabasesModel = value;
                OnPropertyChanged("DatabasesModel");
            }
        }      

        public DbObjectModel SelectedObject
        {
            get { return _SelectedObject; }
            set 
            { 
                _SelectedObject = value;
                OnPropertyChanged("SelectedObject");
            }
        }

        public DelegateCommand SynchronizeCommand
        {
            get
            {
                if (_SynchronizeCommand == null)
                {
                    _SynchronizeCommand = new DelegateCommand(param => this.Synchronize());
                }
                return _SynchronizeCommand;
            }
            set { _SynchronizeCommand = value; }
        }

        public DelegateCommand RefreshCommand
        {
            get
            {
                if (_RefreshCommand == null)
                {
                    _RefreshCommand = new DelegateCommand(param => this.Refresh());
                }
                return _RefreshCommand;
            }
            set { _RefreshCommand = value; }
        }

        public string StatusMessage
        {
            get { return _StatusMessage; }
            set 
            { 
                _StatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public bool EnableSynchronizeButton
        {
            get { return _EnableSynchronizeButton; }
            set 
            { 
                _EnableSynchronizeButton = value;
                OnPropertyChanged("EnableSynchronizeButton");
            }
        }

        public string SourceConnectionInfo { get { return DatabaseManager.SourceConnectionInfo; } }

        public string PersistenceConnectionInfo{ get { return DatabaseManager.PersistenceConnectionInfo; } }

        public string SourceStoreageName { get { return DatabaseManager.SourceStorageName; } }

        public string PersistenceStoreageName { get { return DatabaseManager.PersistenceStorageName; } }

        /// <summary>
        /// Shared lock for SynchronizeDatabases. The button is disabled only once a thread is
        /// running, so two quick clicks can start two threads, and the lock makes the second wait
        /// until the first finishes.
        /// </summary>
        private object synchronizationObject = new object();



        /// <summary>
        /// Loads the databases before returning, so the first binding already sees a filled tree.
        /// Status starts as Ready, with synchronization allowed.
        /// </summary>
        public MainViewModel(Window window, AppUser loggedUser, Action<string,string> popupInfo, Action<string,string> popupError)
        {
            this.LoggedUser = loggedUser;
            _CurrentView = window;
            Databases = new ObservableCollection<Database>(DatabaseManager.GetDatabases(true));
            DatabasesModel = new ObservableCollection<DatabaseModel>();
            foreach (var db in Databases)
            {
                DatabasesModel.Add(new DatabaseModel(db));
            }
            StatusMessage = "Ready"; EnableSynchronizeButton = true;
            this.PopupError = popupError;
            this.PopupInfo = popupInfo;
        }


        /// <summary>
        /// Runs on the caller's thread. Databases is replaced, but DatabasesModel is cleared and
        /// refilled in place, so controls bound to that same collection instance see the change
        /// through its collection events.
        /// </summary>
        private object Refresh()
        {
            this.StatusMessage = "Started Refreshing...";
            this.Databases = new ObservableCollection<Database>(DatabaseManager.GetDatabases(true));
            this.DatabasesModel.Clear();
            foreach (var db in Databases)
            {
                DatabasesModel.Add(new DatabaseModel(db));
            }
            this.StatusMessage = "Refreshed.";
            return null;
        }

        private object Synchronize()
        {
            // A separate thread keeps the window responsive while DatabaseManager.Synchronize
            // runs, and the command returns at once.
            System.Threading.Thread th = new System.Threading.Thread(SynchronizeDatabases);
            th.Start();
            return null;
        }

        private void SynchronizeDatabases()
        {
            // The button is disabled for the run and turned back on after the try block, whether
            // the run succeeded or failed.
            EnableSynchronizeButton = false;
            StatusMessage = "Started Synchronizing...";

            try
            {
                lock (synchronizationObject)
                {
                    // Synchronize runs first so that the reload below reads the updated data.
                    DatabaseManager.Synchronize();
                    Databases = new ObservableCollection<Database>(DatabaseManager.GetDatabases(true));

                    //We can not change a Collection out side the UI Thread. Dispatching the task back to UI Thread.
                    Application.Current.Dispatcher.Invoke(
                        new Action(
                            () =>
                                {
                                    // Clearing and refilling keeps the same collection instance
                                    // the tree is bound to. Invoke waits for this to finish, so
                                    // the completion status is set only after the tree is rebuilt.
                                    DatabasesModel.Clear();
                                    foreach (var db in Databases)
                                    {
                                        DatabasesModel.Add(new DatabaseModel(db));
                                    }
                                }));
                    StatusMessage = "Synchronization Completed.";


                }
            }
            catch (Exception ex)
            {
                // A failed run is reported instead of ending the application.
                StatusMessage = "Synchronization Failed.";
                // The error popup is dispatched to the UI thread like the collection update, with
                // the exception text as its message.
                Application.Current.Dispatcher.Invoke(new Action(() => PopupError(ex.Message, "Synchronization Failed.")));
            }
            EnableSynchronizeButton = true;
        }

        /// <summary>
        /// Saves the selected node's comment. It returns quietly when nothing is selected and
        /// stamps the modifier and time on every save. It stamps the creator fields only while
        /// CreatedOn is still DateTime.MinValue, the default for a never-saved comment. LoggedUser
        /// and the object's Comment must be non-null. For example, the first save of a new comment
        /// sets all four fields, and a later save by another user changes only ModifiedBy and
        /// ModifiedOn.
        /// </summary>
        private void UpdateSelectedObject()
        {
            if (SelectedObject == null) return;
            StatusMessage = "Updating selected object.";
            SelectedObject.UnderlyingDbObject.Comment.ModifiedBy = LoggedUser.Username;            
            SelectedObject.UnderlyingDbObject.Comment.ModifiedOn = DateTime.Now;
            if (SelectedObject.UnderlyingDbObject.Comment.CreatedOn == DateTime.MinValue)
            {
                SelectedObject.UnderlyingDbObject.Comment.CreatedOn = DateTime.Now;
                SelectedObject.UnderlyingDbObject.Comment.CreatedBy = LoggedUser.Username;                
            }
            DatabaseManager.UpdateDbObject(SelectedObject.UnderlyingDbObject);
            StatusMessage = "Updated selected object.";
        }


        /// <summary>
        /// _CurrentView must implement IRequestExit, since the explicit cast throws otherwise. The
        /// null check only skips a null window.
        /// </summary>
        private void OnExitExecuted()
        {
            IRequestExit exit = (IRequestExit)_CurrentView;
            if (exit != null) exit.ExitApplication();
        }

        /// <summary>
        /// Depth-first search. A member whose Children is null counts as a leaf and ends the loop
        /// at its level. For other members, the result of searching their children is stored in
        /// foundOne. Returns null for an empty sequence.
        /// </summary>
        private DbObject GetSelectedObject(System.Collections.Generic.IEnumerable<DbObject> dbObjects)
        {
            DbObject foundOne = null;
            foreach (var obj in dbObjects)
            {
                if (obj.Children == null)
                {
                    foundOne = obj;
                    break;
                }
                else if (obj.Children != null) foundOne = GetSelectedObject(obj.Children);
            };
            return foundOne;
        }
    }
}
