/*
 * Fixed values 0 through 7 for the eight pick ticket item questions.
 */
namespace BelraRo.Core.Enums
{
    public enum PickTicketItemQuestions
    {
         Barcode = 0,
         ItemNumber = 1,
         ItemName = 2,
         Uom = 3,
         QuantityRequested = 4,
         QuantityPicked = 5,
         Area = 6,
         Comment = 7
    }
}
