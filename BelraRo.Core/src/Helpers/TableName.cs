/*
 * Three table identifiers whose names equal the InvMobile_ model class names.
 */
namespace BelraRo.Core.Helpers
{
    public enum TableName
    {
        InvMobile_ItemType,
        InvMobile_ItemUom,
        InvMobile_LocationArea
    }
}
