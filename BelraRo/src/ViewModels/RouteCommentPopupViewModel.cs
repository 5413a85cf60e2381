/*
 * Backs a popup where the user enters route notes: the constructor wires the accept and decline
 * commands, and the owner supplies a callback through ConfigureData that receives the outcome.
 * Accept passes the typed notes with false, while decline passes an empty string with true, so the
 * second argument is true only when the popup was declined. The open and close handlers clear the
 * notes so each showing starts empty. If ConfigureData has not been called when a command fires,
 * the outcome goes nowhere.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BelraRo.Core;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class RouteCommentPopupViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string routeNotes;
        public string RouteNotes
        {
            get => routeNotes;
            set
            {
                // Ordinal comparison means any character-for-character difference raises
                // PropertyChanged, so a case-only edit still notifies.
                if (string.Equals(routeNotes, value, StringComparison.Ordinal)) return;

                routeNotes = value;
                OnPropertyChanged(nameof(RouteNotes));
            }
        }

        private string conformationMessage;
        public string ConformationMessage
        {
            get => conformationMessage;
            set
            {
                if (string.Equals(conformationMessage, value, StringComparison.Ordinal)) return;

                conformationMessage = value;
                OnPropertyChanged(nameof(ConformationMessage));
            }
        }

        private ICommand popupAcceptCommand;
        public ICommand PopupAcceptCommand
        {
            get => popupAcceptCommand;
            set
            {
                if (Equals(popupAcceptCommand, value)) return;

                popupAcceptCommand = value;
                OnPropertyChanged(nameof(PopupAcceptCommand));
            }
        }

        private ICommand popupDeclineCommand;
        public ICommand PopupDeclineCommand
        {
            get => popupDeclineCommand;
            set
            {
                if (Equals(popupDeclineCommand, value)) return;

                popupDeclineCommand = value;
                OnPropertyChanged(nameof(PopupDeclineCommand));
            }
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public RouteCommentPopupViewModel()
        {
            PopupAcceptCommand = new Command(async () =>
            {
                PopupAccept();
            });

            PopupDeclineCommand = new Command(() =>
            {
                PopupDecline();
            });
        }

        /// <summary>
        /// Holds the single callback set by ConfigureData; a later call replaces it rather than
        /// adding another.
        /// </summary>
        Action<string, bool> RouteActionHandler;
        public void ConfigureData(Action<string, bool> action)
        {
            RouteActionHandler = action;
        }
        void PopupAccept()
        {
            // Exceptions thrown by the callback are caught and only logged, so accepting never
            // propagates an error out of the command; the decline path has no such guard.
            try
            {
                DebugLog.WriteLine("");
                DebugLog.WriteLine("Route Notes | " + RouteNotes);
                RouteActionHandler?.Invoke(RouteNotes, false);

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

        }

        void PopupDecline()
        {
            DebugLog.WriteLine("");
            DebugLog.WriteLine("Route Notes | " + RouteNotes);
            RouteActionHandler?.Invoke("", true);
        }

        public void PopUpLayoutOpened(object sender, EventArgs e)
        {
            DebugLog.WriteLine("");
            // Clearing on both open and close ensures notes from an earlier showing never appear
            // in the next one.
            RouteNotes = string.Empty;
        }

        public void PopUpLayoutClosed(object sender, EventArgs e)
        {
            DebugLog.WriteLine("");
            RouteNotes = string.Empty;
        }
    }
}
