// Stand-in for Syncfusion.SfPopupLayout.XForms: SfPopupLayout shows its PopupView as a modal page.
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AppearanceMode { TwoButton }

    public enum AnimationMode { Fade, Zoom }

    public enum AutoSizeMode { Height }

    public class PopupStyle
    {
        public Color BorderColor { get; set; }
        public Color FooterBackgroundColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
        public Color AcceptButtonBackgroundColor { get; set; }
        public Color DeclineButtonBackgroundColor { get; set; }
        public Color AcceptButtonTextColor { get; set; }
        public Color DeclineButtonTextColor { get; set; }
    }

    public class PopupView : View
    {
        public static readonly BindableProperty AcceptCommandProperty = BindableProperty.Create(nameof(AcceptCommand), typeof(ICommand), typeof(PopupView));
        public static readonly BindableProperty DeclineCommandProperty = BindableProperty.Create(nameof(DeclineCommand), typeof(ICommand), typeof(PopupView));

        public ICommand AcceptCommand { get => (ICommand)GetValue(AcceptCommandProperty); set => SetValue(AcceptCommandProperty, value); }
        public ICommand DeclineCommand { get => (ICommand)GetValue(DeclineCommandProperty); set => SetValue(DeclineCommandProperty, value); }
        /// <summary>
        /// Of the popup's settings, the stub reads only the header title, the header text
        /// alignment, the button texts, the commands and the templates. The colours, animation,
        /// sizing, full-screen, close-button and footer-height settings are ignored here.
        /// </summary>
        public AppearanceMode AppearanceMode { get; set; }
        public AnimationMode AnimationMode { get; set; }
        public AutoSizeMode AutoSizeMode { get; set; }
        public bool IsFullScreen { get; set; }
        public bool ShowCloseButton { get; set; }
        public string AcceptButtonText { get; set; }
        public string DeclineButtonText { get; set; }
        public string HeaderTitle { get; set; }
        public int FooterHeight { get; set; }
        public PopupStyle PopupStyle { get; set; } = new PopupStyle();
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public DataTemplate FooterTemplate { get; set; }
    }

    public class SfPopupLayout : ContentView
    {
        PopupView popupView = new PopupView();
        PopupPage page;

        public event EventHandler Opened;
        public event EventHandler Closed;

        public PopupView PopupView { get => popupView; set => SetInheritedBindingContext(popupView = value, BindingContext); }
        public bool ClosePopupOnBackButtonPressed { get; set; } = true;
        /// <summary>
        /// Never read. A modal page has no outside area to tap, so this setting has no effect here.
        /// </summary>
        public bool StaysOpen { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetInheritedBindingContext(popupView, BindingContext);
        }

        /// <summary>
        /// The isFullScreen argument is ignored. The popup is a modal page pushed onto the main
        /// page's navigation, not Syncfusion's overlay.
        /// </summary>
        public async void Show(bool isFullScreen = false)
        {
            if (page != null)
            {
                return;
            }
            var v = popupView;
            var body = new StackLayout();
            body.Children.Add(v.HeaderTemplate?.CreateContent() as View ?? new Label { Text = v.HeaderTitle, HorizontalTextAlignment = v.PopupStyle.HeaderTextAlignment });
            if (v.ContentTemplate?.CreateContent() is View content)
            {
                body.Children.Add(content);
            }
            if (v.FooterTemplate?.CreateContent() is View footer)
            {
                body.Children.Add(footer);
            }
            else
            {
                body.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Button { Text = v.DeclineButtonText, Command = new Command(() => Close(v.DeclineCommand)) },
                        new Button { Text = v.AcceptButtonText, Command = new Command(() => Close(v.AcceptCommand)) }
                    }
                });
            }
            page = new PopupPage(this) { Content = body, BindingContext = BindingContext };
            await Application.Current.MainPage.Navigation.PushModalAsync(page);
            Opened?.Invoke(this, EventArgs.Empty);
        }

        public async void Dismiss()
        {
            var shown = page;
            if (shown == null)
            {
                return;
            }
            page = null;
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.LastOrDefault() == shown)
            {
                await navigation.PopModalAsync();
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }

        void Close(ICommand command)
        {
            if (command?.CanExecute(null) == true)
            {
                command.Execute(null);
            }
            Dismiss();
        }

        class PopupPage : ContentPage
        {
            readonly SfPopupLayout owner;

            public PopupPage(SfPopupLayout owner) { this.owner = owner; }

            protected override bool OnBackButtonPressed()
            {
                if (owner.ClosePopupOnBackButtonPressed)
                {
                    owner.Dismiss();
                }
                return true;
            }
        }
    }
}
