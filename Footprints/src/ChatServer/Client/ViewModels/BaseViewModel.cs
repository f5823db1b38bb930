/*
 * Provides change notification for chat view models. Set stores a value and raises PropertyChanged
 * with the calling property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Footprints.ChatServer.Client.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        bool isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return isBusy; }
            set { Set(ref isBusy, value); }
        }

        /// <summary>
        /// The event is raised on every call, even when the new value equals the old one.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
