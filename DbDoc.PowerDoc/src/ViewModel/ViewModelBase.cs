using System;
using System.ComponentModel;

namespace DbDoc.PowerDoc.ViewModel
{
    /// <summary>
    /// Change notice for the views, and the popups (message, caption) that the window hands in.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Action<string, string> PopupInfo { get; set; }

        public Action<string, string> PopupError { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
