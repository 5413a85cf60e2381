/*
 * Represents one tab with a number and a selection flag; only IsSelected raises PropertyChanged,
 * and only when its value actually changes, while TabNumber is a plain property whose changes are
 * not announced.
 */
using System.ComponentModel;

namespace BelraRo.ViewModels
{
    public class TabModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int TabNumber { get; set; }

        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
