/*
 * An observable collection of items tagged with a key, filled once from the given sequence, that
 * reports a property change when its key changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BelraRo.Helpers
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        K _key;

        public K Key
        {
            get { return _key; }
            private set
            {
                // Setting an equal key raises no notification; object.Equals also copes with null
                // keys.
                if (object.Equals(_key, value))
                {
                    return;
                }

                _key = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
            }
        }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
            {
                this.Items.Add(item);
            }
        }
    }
}
