// Stand-in for Syncfusion.Buttons.XForms: SfSegmentedControl, drawn as a row of buttons, one per item; a tapped segment is selected and raises SelectionChanged.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SegmentDisplayMode { Text }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index) { Index = index; }
        public int Index { get; }
    }

    public class SelectionIndicatorSettings : BindableObject
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class SfSegmentedControl : ContentView
    {
        static BindableProperty Create<T>(string name, T value = default, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, typeof(T), typeof(SfSegmentedControl), value, mode, propertyChanged: (b, o, n) => ((SfSegmentedControl)b).Changed());

        public static readonly BindableProperty ItemsSourceProperty = Create<IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty SelectedIndexProperty = Create(nameof(SelectedIndex), -1, BindingMode.TwoWay);
        public static readonly BindableProperty VisibleSegmentsCountProperty = Create<int>(nameof(VisibleSegmentsCount));
        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty FontColorProperty = Create(nameof(FontColor), Color.Default);
        public static readonly BindableProperty SelectionTextColorProperty = Create(nameof(SelectionTextColor), Color.Default);
        public static readonly BindableProperty SegmentBorderColorProperty = Create(nameof(SegmentBorderColor), Color.Default);
        public static readonly BindableProperty ColorProperty = Create(nameof(Color), Color.Default);
        public static readonly BindableProperty DisplayModeProperty = Create<SegmentDisplayMode>(nameof(DisplayMode));
        public static readonly BindableProperty SegmentHeightProperty = Create<double>(nameof(SegmentHeight));
        public static readonly BindableProperty SegmentCornerRadiusProperty = Create<double>(nameof(SegmentCornerRadius));
        public static readonly BindableProperty SegmentPaddingProperty = Create<double>(nameof(SegmentPadding));
        public static readonly BindableProperty SelectionIndicatorSettingsProperty = Create<SelectionIndicatorSettings>(nameof(SelectionIndicatorSettings));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public int VisibleSegmentsCount { get => (int)GetValue(VisibleSegmentsCountProperty); set => SetValue(VisibleSegmentsCountProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public Color SelectionTextColor { get => (Color)GetValue(SelectionTextColorProperty); set => SetValue(SelectionTextColorProperty, value); }
        public Color SegmentBorderColor { get => (Color)GetValue(SegmentBorderColorProperty); set => SetValue(SegmentBorderColorProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public SegmentDisplayMode DisplayMode { get => (SegmentDisplayMode)GetValue(DisplayModeProperty); set => SetValue(DisplayModeProperty, value); }
        public double SegmentHeight { get => (double)GetValue(SegmentHeightProperty); set => SetValue(SegmentHeightProperty, value); }
        public double SegmentCornerRadius { get => (double)GetValue(SegmentCornerRadiusProperty); set => SetValue(SegmentCornerRadiusProperty, value); }
        public double SegmentPadding { get => (double)GetValue(SegmentPaddingProperty); set => SetValue(SegmentPaddingProperty, value); }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); set => SetValue(SelectionIndicatorSettingsProperty, value); }

        /// <summary>
        /// Any property change rebuilds every button. VisibleSegmentsCount, DisplayMode,
        /// SegmentHeight, SegmentCornerRadius, SegmentPadding and BorderColor are never read, so
        /// unlike Syncfusion's control they change nothing on screen in this stub.
        /// </summary>
        void Changed()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            int i = 0;
            foreach (var item in ItemsSource ?? new object[0])
            {
                int index = i++;
                bool selected = index == SelectedIndex;
                // The selected segment's text gets " (selected)" appended, which Syncfusion's
                // control does not do to item text.
                row.Children.Add(new Button
                {
                    Text = selected ? $"{item} (selected)" : item?.ToString(),
                    TextColor = selected ? SelectionTextColor : FontColor,
                    BackgroundColor = selected ? SelectionIndicatorSettings?.Color ?? Color.Default : Color,
                    BorderColor = SegmentBorderColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Command = new Command(() =>
                    {
                        SelectedIndex = index;
                        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(index));
                    })
                });
            }
            Content = row;
        }
    }
}
