/*
 * Extends ListView with a two-way bindable IsScrollTop flag and with two events that code
 * listening on the native side can use to refresh cell sizes or reload the table.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using ListView = Xamarin.Forms.ListView;

namespace BelraRo.Controls
{
    public class EnhancedListView : ListView
    {

        public EnhancedListView(ListViewCachingStrategy strategy) : base(strategy)
        {
        }

        public static readonly BindableProperty IsScrollTopProperty =
            BindableProperty.Create(nameof(IsScrollTop), typeof(bool), typeof(EnhancedListView),
            null, BindingMode.TwoWay);

        public event Action ViewCellSizeChangedEvent;
        public event Action ReloadTableEvent;

        /// <summary>
        /// The size-changed event is raised on every call. The reload event is raised only when
        /// reloadTable is true.
        /// </summary>
        public void ForceNativeTableUpdate(bool reloadTable = false)
        {
            ViewCellSizeChangedEvent?.Invoke();
            if (reloadTable)
            {
                ReloadTableEvent?.Invoke();
            }
        }

        public bool IsScrollTop
        {
            get { return (bool)GetValue(IsScrollTopProperty); }
            set
            {
                // Skips SetValue when the value is unchanged, so a two-way binding does not echo
                // the same value back.
                if (IsScrollTop != value)
                {
                    SetValue(IsScrollTopProperty, value);
                    OnPropertyChanged();
                }
            }
        }
    }
}
