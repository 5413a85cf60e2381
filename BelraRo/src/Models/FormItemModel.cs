/*
 * Describes one question on a form: its answer type, prompt and answer text, time interval,
 * numeric range, attached images, signature image and button options. Both option lists are
 * created lazily.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using BelraRo.Enum;
using Xamarin.Forms;

namespace BelraRo.Models
{
    public class FormItemModel
    {
        public AnswerType AnsType { get; set; }

        public string PlaceHolderText { get; set; }

        public string QuestionTitle { get; set; }

        public string AnswerText { get; set; }

        public int MinuteIntervel { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public int QuestionId { get; set; }

        public ICommand ClickCommand { get; set; }

        public Image SignatureImage { get; set; }

        public ObservableCollection<ImagePickerModel> ImageList { get; set; }

        /// <summary>
        /// The getter creates an empty collection on first read. Its result is therefore never
        /// null, even after null is assigned, because the next read creates a new empty list.
        /// </summary>
        private ObservableCollection<string> _optionsTwoButtonType;
        public ObservableCollection<string> OptionsTwoButtonType
        {
            get { return _optionsTwoButtonType ?? (_optionsTwoButtonType = new ObservableCollection<string>()); }
            set { _optionsTwoButtonType = value; }
        }


        /// <summary>
        /// This follows the same lazy rule as the two-button options: a read never returns null.
        /// </summary>
        private ObservableCollection<string> _optionsThreeButtonType;
        public ObservableCollection<string> OptionsThreeButtonType
        {
            get { return _optionsThreeButtonType ?? (_optionsThreeButtonType = new ObservableCollection<string>()); }
            set { _optionsThreeButtonType = value; }
        }
    }
}
