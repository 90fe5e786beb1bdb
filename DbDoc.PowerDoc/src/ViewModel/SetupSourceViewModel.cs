/*
 * Backs the SetupSource dialog. SaveCommand stores SourceConnectionString as a "string" setting
 * and closes the window, so App finds the setting on its second check.
 */
using System.Windows;
using DbDoc.BusinessManager;
using DbDoc.BusinessObjects;

namespace DbDoc.PowerDoc.ViewModel
{
    /// <summary>
    /// Stores the connection string of the server to document, then closes its window.
    /// </summary>
    public class SetupSourceViewModel : ViewModelBase
    {
        private readonly Window window;
        private DelegateCommand saveCommand;

        public SetupSourceViewModel(Window window)
        {
            this.window = window;
        }

        public string SourceConnectionString { get; set; }

        public DelegateCommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new DelegateCommand(param => Save())); }
        }

        private void Save()
        {
            // The text is stored as typed, null included, without trying the connection.
            SettingsManager.SaveSetting(new Setting { Key = "SourceConnectionString", DataType = "string", RawValue = SourceConnectionString });
            ((IRequestClose)window).CloseMe();
        }
    }
}
