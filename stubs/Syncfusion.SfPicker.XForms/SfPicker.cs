// Stand-in for Syncfusion.SfPicker.XForms: SfPicker in dialog mode, answered through a prompt with one value per column.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode { Dialog }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object newValue, object oldValue) { NewValue = newValue; OldValue = oldValue; }
        public object NewValue { get; }
        public object OldValue { get; }
    }

    public class SfPicker : View
    {
        static BindableProperty Create(string name) => BindableProperty.Create(name, typeof(Color), typeof(SfPicker), Color.Default);

        /// <summary>
        /// These colours and the header, footer, mode and width settings below are only stored and
        /// shape nothing in the prompt.
        /// </summary>
        public static readonly BindableProperty OKButtonBackgroundColorProperty = Create(nameof(OKButtonBackgroundColor));
        public static readonly BindableProperty CancelButtonBackgroundColorProperty = Create(nameof(CancelButtonBackgroundColor));
        public static readonly BindableProperty UnSelectedItemTextColorProperty = Create(nameof(UnSelectedItemTextColor));

        object selectedItem;
        bool isOpen;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;
        public event EventHandler<SelectionChangedEventArgs> CancelButtonClicked;

        public Color OKButtonBackgroundColor { get => (Color)GetValue(OKButtonBackgroundColorProperty); set => SetValue(OKButtonBackgroundColorProperty, value); }
        public Color CancelButtonBackgroundColor { get => (Color)GetValue(CancelButtonBackgroundColorProperty); set => SetValue(CancelButtonBackgroundColorProperty, value); }
        public Color UnSelectedItemTextColor { get => (Color)GetValue(UnSelectedItemTextColorProperty); set => SetValue(UnSelectedItemTextColorProperty, value); }
        public Color SelectedItemTextColor { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowColumnHeader { get; set; }
        public bool ShowFooter { get; set; }
        public PickerMode PickerMode { get; set; }
        public double PickerWidth { get; set; }
        public object ItemsSource { get; set; }

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                var old = selectedItem;
                selectedItem = value;
                if (!Equals(old, value))
                {
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(value, old));
                }
            }
        }

        public bool IsOpen
        {
            get => isOpen;
            set
            {
                bool opening = value && !isOpen;
                isOpen = value;
                if (opening)
                {
                    Ask();
                }
            }
        }

        /// <summary>
        /// Asks through a text prompt of space-separated values instead of Syncfusion's picker
        /// dialog. A word that matches no item in its column, ignoring case, keeps the previous
        /// value for that column, or else the column's first item.
        /// </summary>
        async void Ask()
        {
            var columns = (ItemsSource as IEnumerable)?.OfType<IList>().ToList();
            var old = selectedItem;
            var current = old as IList;
            Element page = this;
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }
            string choices = string.Join("  ", columns?.Select(c => c.Count > 4 ? $"{c[0]}..{c[c.Count - 1]}" : string.Join("/", c.Cast<object>())) ?? new string[0]);
            string answer = await (page as Page ?? Application.Current.MainPage).DisplayPromptAsync("", choices, initialValue: current == null ? "" : string.Join(" ", current.Cast<object>()));
            if (answer != null && columns != null)
            {
                var words = answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                SelectedItem = new ObservableCollection<object>(columns.Select((c, i) =>
                    c.Cast<object>().FirstOrDefault(x => i < words.Length && string.Equals(x?.ToString(), words[i], StringComparison.OrdinalIgnoreCase))
                    ?? (i < current?.Count ? current[i] : c.Count > 0 ? c[0] : null)));
                OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs(selectedItem, old));
            }
            else
            {
                CancelButtonClicked?.Invoke(this, new SelectionChangedEventArgs(selectedItem, old));
            }
            IsOpen = false;
        }
    }
}
