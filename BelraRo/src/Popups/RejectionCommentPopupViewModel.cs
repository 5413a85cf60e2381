/*
 * Holds the comment typed into a popup and hands it to a callback that the caller supplies,
 * raising change notifications so the bound entry stays in step.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using BelraRo.Core;
using Xamarin.Forms;

namespace BelraRo.Popups
{
    /// <summary>
    /// The caller's callback gets (comment, false) on accept and (empty string, true) on decline.
    /// </summary>
    public class RejectionCommentPopupViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by ConfigureData; until then both commands do nothing because the handler is invoked
        /// with a null-conditional call.
        /// </summary>
        Action<string, bool> rejectionActionHandler;

        string rejectionComment;
        public string RejectionComment
        {
            get => rejectionComment;
            set
            {
                // The ordinal comparison skips the notification when the text is unchanged, so a
                // binding writing back the same value raises nothing.
                if (string.Equals(rejectionComment, value, StringComparison.Ordinal)) return;

                rejectionComment = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RejectionComment)));
            }
        }

        public ICommand PopupAcceptCommand { get; }
        public ICommand PopupDeclineCommand { get; }

        public RejectionCommentPopupViewModel()
        {
            PopupAcceptCommand = new Command(() => rejectionActionHandler?.Invoke(RejectionComment, false));
            PopupDeclineCommand = new Command(() => rejectionActionHandler?.Invoke("", true));
        }

        public void ConfigureData(Action<string, bool> action)
        {
            rejectionActionHandler = action;
        }

        public void PopUpLayoutOpened(object sender, EventArgs e)
        {
            // Clearing the comment on open keeps text from an earlier showing out of the next one.
            RejectionComment = string.Empty;
        }

        public void PopUpLayoutClosed(object sender, EventArgs e)
        {
            DebugLog.WriteLine("Rejection Comment | " + RejectionComment);
        }
    }
}
