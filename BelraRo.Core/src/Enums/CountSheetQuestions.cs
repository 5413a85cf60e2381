/*
 * Assigns fixed values 0 to 3 to four count sheet questions.
 */
namespace BelraRo.Core.Enums
{
    public enum CountSheetQuestions
    {
         Name = 0,
         InventoryLocation = 1,
         CountDate = 2,
         Comments = 3

    }
}
