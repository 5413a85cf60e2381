/*
 * Provides a base content page that uses the iOS safe area and takes its background from the
 * current theme. The background is refreshed once on a ChangeTheme message. BindViewModel connects
 * a view model's appearing, disappearing and closing callbacks to the page. After the binding
 * context changes, the page's toolbar mirrors the view model's ToolbarItems collection, with items
 * kept unique by their Text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using BelraRo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace BelraRo.Base
{
    public class BasePage : ContentPage, IBasePage
    {
        Action _customBackButtonAction;

        /// <summary>
        /// The bindable property defaults to false. Setting it through the wrapper raises the
        /// bindable property change and also an extra PropertyChanged.
        /// </summary>
        public static readonly BindableProperty EnableBackButtonOverrideProperty = BindableProperty.Create(nameof(EnableBackButtonOverride),
            typeof(bool), typeof(BasePage), false, propertyChanged: null);

        public Action CustomBackButtonAction
        {
            get => _customBackButtonAction;
            set
            {
                if (Equals(_customBackButtonAction, value))
                {
                    return;
                }

                _customBackButtonAction = value;
                OnPropertyChanged();
            }
        }

        public bool EnableBackButtonOverride
        {
            get => (bool)GetValue(EnableBackButtonOverrideProperty);
            set
            {
                if (EnableBackButtonOverride == value)
                {
                    return;
                }

                SetValue(EnableBackButtonOverrideProperty, value);
                OnPropertyChanged();
            }
        }

        public event PageClosedEventHandler PageClosing;
        
        public BasePage()
        {
            global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(
                On< global::Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // The handler reads the page background from the current resources and then
            // unsubscribes, so only the first ChangeTheme message after construction updates this
            // page. A failure is only logged.
            MessagingCenter.Subscribe<BelraRo.App, string>(this, "ChangeTheme", (sender, arg) =>
            {
                try
                {
                    BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
                    MessagingCenter.Unsubscribe<BelraRo.App>(this, "ChangeTheme");
                }
                catch (Exception ex){ Core.DebugLog.WriteLine(ex.Message); }
            });
            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
        }

        /// <summary>
        /// Forwards to the expression-based SetBinding extension, so callers can name the source
        /// property with a lambda.
        /// </summary>
        public void SetBinding<TSource>(BindableProperty targetProperty, Expression<Func<TSource, object>> sourceProperty,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            BindableObjectExtensions.SetBinding<TSource>(this, targetProperty, sourceProperty, mode, converter, stringFormat);
        }

        /// <summary>
        /// Makes the view model the BindingContext and forwards the page's appearing,
        /// disappearing and closing to it.
        /// </summary>
        public void BindViewModel(IBaseViewModel viewModel)
        {
            // Each call adds another set of handlers. Binding twice makes every view model
            // callback fire twice.
            BindingContext = viewModel;
            Appearing += (sender, e) => viewModel.OnAppearing();
            Disappearing += (sender, e) => viewModel.OnDisappearing();
            PageClosing += (sender, e) => viewModel.OnClosing();
        }

        public void OnPageClosing()
        {
            PageClosing?.Invoke(this, new EventArgs());
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = BindingContext as IBaseViewModel;

            // Toolbar syncing happens only when the new context is an IBaseViewModel with a
            // non-null ToolbarItems collection.
            if (viewModel?.ToolbarItems == null)
            {
                return;
            }

            viewModel.ToolbarItems.CollectionChanged += ViewModelToolbarItemsCollectionChanged;
            foreach (var toolBarItem in viewModel.ToolbarItems)
            {
                // Items are added only if no toolbar item with the same Text exists. Items already
                // on the page stay, and repeated texts are skipped.
                if (ToolbarItems.All(x => x.Text != toolBarItem.Text))
                {
                    ToolbarItems.Add(toolBarItem);
                }
            }
        }

        private void ViewModelToolbarItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The toolbar is rebuilt from scratch on every change. For items "Save", "Save" and
            // "Delete" it ends up with "Save" and "Delete". If the sender is not an
            // ObservableCollection<ToolbarItem>, the toolbar is left empty.
            ToolbarItems.Clear();

            var barItems = sender as ObservableCollection<ToolbarItem>;

            if (barItems == null)
            {
                return;
            }

            foreach (var item in barItems)
            {
                if (ToolbarItems.All(x => x.Text != item.Text))
                {
                    ToolbarItems.Add(item);
                }
            }
        }
    }
}
