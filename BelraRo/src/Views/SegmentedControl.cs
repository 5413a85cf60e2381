/*
 * Lays items out in a horizontal stack by passing ItemsSource and ItemTemplate to Xamarin.Forms'
 * BindableLayout whenever either changes, and BindableLayout then builds one child view per item.
 * Each child view added gets a tap recogniser that copies the child's BindingContext into
 * ItemSelected. ItemSelected binds two-way by default, so a tap reaches the bound view model
 * without the page setting Mode.
 */
using System.Collections;
using Xamarin.Forms;

namespace BelraRo.Views
{
    /// <summary>
    /// A row of segments, one per item of ItemsSource drawn with ItemTemplate; tapping a segment
    /// makes its item ItemSelected.
    /// </summary>
    public class SegmentedControl : StackLayout
    {
        /// <summary>
        /// Each property-changed callback forwards only the new value, so a new collection or
        /// template replaces the old one at once.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SegmentedControl),
            propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(bindable, (IEnumerable)newValue));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SegmentedControl),
            propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemTemplate(bindable, (DataTemplate)newValue));
        public static readonly BindableProperty ItemSelectedProperty = BindableProperty.Create(nameof(ItemSelected), typeof(object), typeof(SegmentedControl), defaultBindingMode: BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object ItemSelected
        {
            get => GetValue(ItemSelectedProperty);
            set => SetValue(ItemSelectedProperty, value);
        }

        public SegmentedControl()
        {
            Orientation = StackOrientation.Horizontal;
        }

        /// <summary>
        /// A recogniser is added on every add, so a child removed and added again carries two, and
        /// each tap then sets ItemSelected twice to the same item.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is View segment)
            {
                // The lambda reads segment.BindingContext when the tap happens, not when the child
                // is added, so it selects whatever item the view is bound to at that moment.
                segment.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ItemSelected = segment.BindingContext) });
            }
        }
    }
}
