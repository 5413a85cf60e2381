/*
 * Backs the forgot-password modal. It holds the entered email with change notification, and both
 * of its commands close the modal through the navigation service.
 */
using System;
using System.Windows.Input;
using BelraRo.Base;
using BelraRo.Interfaces;
using BelraRo.Models;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        string _email = string.Empty;
        public string Email
        {
            get => _email;
            set
            {
                // The ordinal comparison skips the change notification when the value is
                // unchanged, so bindings aren't refreshed needlessly.
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;
                _email = value;
                OnPropertyChanged("Email");
            }
        }
        public ICommand ForogtPasswordCommand { get; }
        public ICommand CancelCommand { get; }

        public ForgotPasswordViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService)
            : base(app, dialogsService, navigationService, insightsService)
        {
            ForogtPasswordCommand = new Command(ForogtPasswordCommandMethod);
            CancelCommand = new Command(CancelCommandMethod);
        }

        void CancelCommandMethod(object obj) => Navigation.PopModalAsync();

        /// <summary>
        /// Does the same as cancel. Email is not read here, so nothing is sent before the modal
        /// closes.
        /// </summary>
        void ForogtPasswordCommandMethod(object obj) => Navigation.PopModalAsync();
    }
}
