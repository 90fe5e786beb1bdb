/*
 * Backs the Login window. LoginCommand checks Username and Password through AppUserManager.Login
 * and shows an error popup on failure. On success it asks the window to close through
 * IRequestClose, after which App reads User.
 */
using System;
using System.Windows;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;

namespace DbDoc.PowerDoc.ViewModel
{
    /// <summary>
    /// Signs in through AppUserManager; User stays null until a sign-in succeeds.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private readonly Window window;
        private DelegateCommand loginCommand;

        public LoginViewModel(Window window, Action<string, string> popupError)
        {
            this.window = window;
            PopupError = popupError;
        }

        public string Username { get; set; }

        public string Password { get; set; }

        public AppUser User { get; private set; }

        public DelegateCommand LoginCommand
        {
            // The command is made on first read and then kept, so every binding gets the same
            // instance.
            get { return loginCommand ?? (loginCommand = new DelegateCommand(param => Login())); }
        }

        /// <summary>
        /// The window handed in must implement IRequestClose, as Login does, or the cast after a
        /// successful sign-in throws.
        /// </summary>
        private void Login()
        {
            User = AppUserManager.Login(Username, Password);
            if (User == null)
            {
                PopupError("The user name or the password is wrong.", "Sign-in failed");
            }
            else
            {
                ((IRequestClose)window).CloseMe();
            }
        }
    }
}
