// Stand-in for Syncfusion.Core.XForms: SfTextInputLayout, its input view with the hint above it.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        readonly Label hint = new Label();
        View inputView;

        public View InputView
        {
            get => inputView;
            set
            {
                inputView = value;
                Content = new StackLayout { Spacing = 0, Children = { hint, value } };
            }
        }

        public string Hint { get => hint.Text; set => hint.Text = value; }
        /// <summary>
        /// This and the next three properties are only stored here, while Syncfusion's layout draws
        /// with them.
        /// </summary>
        public Color ContainerBackgroundColor { get; set; }
        public Color FocusedColor { get; set; }
        public Color UnfocusedColor { get; set; }
        public bool EnablePasswordVisibilityToggle { get; set; }
    }
}
