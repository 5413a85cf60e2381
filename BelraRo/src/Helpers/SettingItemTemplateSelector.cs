/*
 * Picks a cell template for each settings row. A SettingsModel with IsSwitchControl set gets the
 * switch cell, and everything else gets the default cell. Both templates are built once in the
 * constructor and reused.
 */
using BelraRo.Models;
using BelraRo.Views.SettingsViewCell;
using Xamarin.Forms;

namespace BelraRo.Helpers
{
    public class SettingItemTemplateSelector : DataTemplateSelector
    {
        DataTemplate DefaultTemplate { get; set; }
        DataTemplate SwitchCellTemplate { get; set; }

        public SettingItemTemplateSelector()
        {
            this.DefaultTemplate = new DataTemplate(typeof(SettingDefaultViewCell));
            this.SwitchCellTemplate = new DataTemplate(typeof(SettingsSwitchViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Null items and items of any other type fall through to the default template.
            var itemModel = item as SettingsModel;
            if (itemModel != null && itemModel.IsSwitchControl)
                return this.SwitchCellTemplate;

            return this.DefaultTemplate;
        }
    }
}
