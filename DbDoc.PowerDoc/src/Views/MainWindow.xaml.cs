using System.Windows;
using DbDoc.BusinessObjects;
using DbDoc.PowerDoc.Model;
using DbDoc.PowerDoc.ViewModel;

namespace DbDoc.PowerDoc.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IRequestExit
    {
        public MainWindow(AppUser user)
        {
            InitializeComponent();
            DataContext = new MainViewModel(this, user, App.PopupInfo, App.PopupError);
        }

        /// <summary>
        /// A tree's selected item cannot be bound, so the selection is handed on here.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((MainViewModel)DataContext).SelectedObject = e.NewValue as DbObjectModel;
        }

        #region IRequestExit Members

        public void ExitApplication()
        {
            Application.Current.Shutdown();
        }

        #endregion
    }
}
