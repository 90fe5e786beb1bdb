/*
 * Window for setting up the source, with a view model that can close it through IRequestClose.
 */
using System.Windows;
using DbDoc.PowerDoc.ViewModel;

namespace DbDoc.PowerDoc.Views
{
    /// <summary>
    /// Interaction logic for SetupSource.xaml
    /// </summary>
    public partial class SetupSource : Window, IRequestClose
    {
        public SetupSource()
        {
            InitializeComponent();
            // Passing this gives the view model the window as its IRequestClose target.
            DataContext = new SetupSourceViewModel(this);
        }

        #region IRequestClose Members

        public void CloseMe()
        {
            this.Close();
        }

        #endregion
    }
}
