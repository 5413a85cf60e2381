using Xamarin.Forms;

namespace BelraRo.Views
{
    /// <summary>
    /// Time picker whose minutes step by MinuteInterval (0: every minute).
    /// </summary>
    public class CustomTimePicker : TimePicker
    {
        public static readonly BindableProperty MinuteIntervalProperty = BindableProperty.Create(nameof(MinuteInterval), typeof(int), typeof(CustomTimePicker));

        public int MinuteInterval
        {
            get => (int)GetValue(MinuteIntervalProperty);
            set => SetValue(MinuteIntervalProperty, value);
        }
    }
}
