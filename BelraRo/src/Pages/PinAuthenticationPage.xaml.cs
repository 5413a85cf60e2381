/*
 * Backs a PIN entry page where each of two editors caps its input at four characters and mirrors
 * it one character per label. On reaching four characters, the editor loses focus and the PIN goes
 * to the bound view model: the first editor's as EnteredKey, the second's as VerifyKey.
 */
using BelraRo.Base;
using BelraRo.ViewModels;
using Xamarin.Forms;

namespace BelraRo.Pages
{
    public partial class PinAuthenticationPage : BasePage
    {

        /// <summary>
        /// Labels for the first editor, where the label at index i shows PIN character i.
        /// </summary>
        System.Collections.Generic.List<Label> labels;
        /// <summary>
        /// Labels for the confirmation editor, used the same way.
        /// </summary>
        System.Collections.Generic.List<Label> Confirmlabels;
        public PinAuthenticationPage()
        {
            InitializeComponent();
            labels = new System.Collections.Generic.List<Label>();
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldText = e.OldTextValue;
            var newText = e.NewTextValue;
            var editor = sender as Editor;
            var pin = editor.Text;
            // Setting editor.Text raises TextChanged again, so the handler reruns with the
            // shortened value, e.g. "12345" becomes "1234".
            if (pin.Length > 4)
            {
                editor.Text = pin.Substring(0, 4);
            }

            if (pin.Length >= 4)
            {
                editor.Unfocus();
                var vm = BindingContext as PinAuthenticationViewModel;
                // The PIN is passed on only when the BindingContext is a
                // PinAuthenticationViewModel.
                if (vm != null)
                    vm.EnteredKey = editor.Text;
            }
            // With pin "12" and four labels, the labels show "1", "2", "", "".
            for (int i = 0; i < labels.Count; i++)
            {
                var label = labels[i];


                if (i < pin.Length)
                {
                    label.Text = pin.Substring(i, 1);
                }
                else
                {
                    label.Text = "";
                }
            }
        }



        private void Editor2_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldText = e.OldTextValue;
            var newText = e.NewTextValue;
            var editor = sender as Editor;
            var pin = editor.Text;
            if (pin.Length > 4)
            {
                editor.Text = pin.Substring(0, 4);
            }

            if (pin.Length >= 4)
            {
                editor.Unfocus();
                var vm = BindingContext as PinAuthenticationViewModel;
                if (vm != null)
                    vm.VerifyKey = editor.Text;
            }

            for (int i = 0; i < Confirmlabels.Count; i++)
            {
                var label = Confirmlabels[i];


                if (i < pin.Length)
                {
                    label.Text = pin.Substring(i, 1);
                }
                else
                {
                    label.Text = "";
                }
            }
        }

    }
}
