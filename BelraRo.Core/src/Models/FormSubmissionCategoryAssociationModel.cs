/*
 * Holds one category's pair of ids, MobileCategoryId beside WebCategoryId, as two plain integers.
 */
namespace BelraRo.Core.Models
{
    public class FormSubmissionCategoryAssociationModel
    {
        public int MobileCategoryId { get; set; }
        public int WebCategoryId { get; set; }
    }
}
