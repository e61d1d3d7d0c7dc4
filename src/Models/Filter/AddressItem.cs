/*
 * Holds one filter address and raises change notifications only for IsChecked; Address and
 * Position are plain properties that notify nothing when set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelteRex.Models.Filter
{
    /// <summary>
    /// An address offered in the trip filter; IsChecked is bound two-way to its check box.
    /// </summary>
    public class AddressItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Address { get; set; }
        public int Position { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Setting the same value again returns early, so no notification fires and a
                // two-way binding cannot echo back and forth.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, here "IsChecked".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
