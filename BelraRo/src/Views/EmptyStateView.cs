/*
 * Builds a single label when the view is created: its text follows the Description property
 * through a binding, and its colour comes from a theme resource key.
 */
using Xamarin.Forms;

namespace BelraRo.Views
{
    /// <summary>
    /// Centred text shown in place of an empty list.
    /// </summary>
    public class EmptyStateView : ContentView
    {
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(EmptyStateView));

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public EmptyStateView()
        {
            var label = new Label { Margin = new Thickness(20), HorizontalTextAlignment = TextAlignment.Center };
            // SetDynamicResource looks the colour up by key, so replacing the TextDarkSecondary
            // resource recolours the label.
            label.SetDynamicResource(Label.TextColorProperty, "TextDarkSecondary");
            // The binding's source is this view, not the inherited BindingContext, so the label
            // keeps showing Description whatever context the page gives the view.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Description), source: this));
            Content = label;
        }
    }
}
