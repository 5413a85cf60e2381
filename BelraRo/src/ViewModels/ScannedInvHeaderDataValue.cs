/*
 * Pairs a scanned barcode string with an InvMobile_Header, holding data only.
 */
using BelraRo.Core.Models;

namespace BelraRo.ViewModels
{
    public class ScannedInvHeaderDataValue
    {
        public string barcodeScannedValue { get; set; }
        public InvMobile_Header invMobileHeader { get; set; }
    }
}
