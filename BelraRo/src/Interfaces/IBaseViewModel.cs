/*
 * Contract for every view model: the page and drawer menu that go with it, its toolbar items,
 * lifecycle calls, navigation notices and error reporting.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using BelraRo.Enum;
using Xamarin.Forms;

namespace BelraRo.Interfaces
{
    public interface IBaseViewModel
    {
        Type PageType { get; }
        Type DrawerMenuViewModelType { get; }
        ObservableCollection<ToolbarItem> ToolbarItems { get; }

        void Init(object args);
        void OnAppearing();
        void OnDisappearing();
        void OnClosing();
        void OnNavigationServiceNotification(object sender, ViewModelNotificationType notificationType, object args);
        /// <summary>
        /// When caller is left out, the compiler fills it with the name of the calling member.
        /// </summary>
        void ReportError(Exception ex, string message = null, bool show = true, [CallerMemberName] string caller = null);
    }
}
