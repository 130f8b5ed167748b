/*
 * Lets view models tell bound views that a property changed; RaisePropertyChanged does nothing
 * when no handler is attached.
 */
using System.ComponentModel;

namespace EvmeRen.MVVM
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
