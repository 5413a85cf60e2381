/*
 * Carries a question together with the currently selected header, header details, item, unit of
 * measure, custom unit and location area as plain settable properties with no behavior.
 */
using BelraRo.Core.Models;

namespace BelraRo.ViewModels
{
    public class InvMobileSelectedData
    {
        public FormSubmissionQuestion Question { get; set; }
        public InvMobile_Header SelectedInvMobilHeader { get; set; }
        public InvMobile_HeaderDetails SelectedInvMobilHeaderDetails { get; set; }
        public InvMobile_Item SelectedInvMobileItem { get; set; }
        public InvMobile_ItemUom SelectedInvMobileItemUom { get; set; }
        public InvMobile_CustomUom SelectedInvMobileCustomUom { get; set; }
        public InvMobile_LocationArea SelectedInvMobileLocationArea { get; set; }
    }
}
