/*
 * Login dialog that builds its own LoginViewModel with the app's error popup, and closes when that
 * view model calls CloseMe after a successful sign-in.
 */
using System.Windows;
using DbDoc.PowerDoc.ViewModel;

namespace DbDoc.PowerDoc.Views
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window, IRequestClose
    {
        public Login()
        {
            InitializeComponent();
            DataContext = new LoginViewModel(this, App.PopupError);
        }

        #region IRequestClose Members

        public void CloseMe()
        {
            this.Close();
        }

        #endregion
    }
}
