/*
 * Sets up the page's named elements and builds its list and tab templates in code.
 * __InitComponentRuntime loads the XAML and then copies named elements into fields. Three factory
 * methods return DataTemplates: one for tab items and two for spacers above and below the list.
 * The tab template colors its selection bar through a converter that FindStaticResource looks up,
 * checking page resources first and application resources second.
 */
#pragma warning disable 1591

namespace BelraRo.Pages {
    
    
    public partial class NewFormPage : global::BelraRo.Base.BasePage {
        
        private void __InitComponentRuntime() {
            // This must run first, because the FindByName lookups below search the name scope that
            // loading the XAML builds.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(NewFormPage));
            this.This = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BelraRo.Base.BasePage>(this, "This");
            this.HeaderTitleGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "HeaderTitleGrid");
            this.lblJobName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblJobName");
            this.lblCategoryName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblCategoryName");
            this.LblSubmitIcon = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LblSubmitIcon");
            this.FormListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BelraRo.Controls.EnhancedListView>(this, "FormListView");
        }
        
        private global::Xamarin.Forms.DataTemplate CreateTabItemTemplate() {
            // The lambda runs each time the template makes content, so each tab gets its own
            // layout and bindings, resolved against that tab item's BindingContext.
            return new global::Xamarin.Forms.DataTemplate(() => {
                var tabLayout = new global::Xamarin.Forms.StackLayout {
                    BackgroundColor = global::Xamarin.Forms.Color.LightGray,
                    VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand
                };
                
                var tabNumberLabel = new global::Xamarin.Forms.Label {
                    HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center
                };
                tabNumberLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("TabNumber"));
                tabLayout.Children.Add(tabNumberLabel);
                
                var selectionIndicator = new global::Xamarin.Forms.BoxView {
                    HeightRequest = 5d
                };
                // The converter is fetched when each tab is built, not when the template is made,
                // and "Tab" is passed through to it as the parameter.
                selectionIndicator.SetBinding(global::Xamarin.Forms.BoxView.ColorProperty, new global::Xamarin.Forms.Binding(
                    "IsSelected",
                    converter: (global::Xamarin.Forms.IValueConverter)FindStaticResource("BoolToColorConverter"),
                    converterParameter: "Tab"));
                tabLayout.Children.Add(selectionIndicator);
                
                return tabLayout;
            });
        }
        
        /// <summary>
        /// This returns a transparent bar 15 units high that adds a gap above the list.
        /// </summary>
        private global::Xamarin.Forms.DataTemplate CreateListHeaderSpacerTemplate() {
            return new global::Xamarin.Forms.DataTemplate(() => new global::Xamarin.Forms.BoxView {
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                HeightRequest = 15d
            });
        }
        
        /// <summary>
        /// This matches the header spacer, but its own factory gives the footer a separate view
        /// instance.
        /// </summary>
        private global::Xamarin.Forms.DataTemplate CreateListFooterSpacerTemplate() {
            return new global::Xamarin.Forms.DataTemplate(() => new global::Xamarin.Forms.BoxView {
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                HeightRequest = 15d
            });
        }
        
        /// <summary>
        /// Page resources win over application resources, so a key defined in both returns the
        /// page's value. The lookup returns null when neither holds the key or no current
        /// application exists.
        /// </summary>
        private object FindStaticResource(string key) {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value)) {
                return value;
            }
            var application = global::Xamarin.Forms.Application.Current;
            if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }
    }
}

#pragma warning restore 1591
