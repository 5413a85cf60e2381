using System.Collections.Generic;

namespace BelraRo.Core.Models
{
    /// <summary>
    /// Server answer to a posted submission: its server id and the server id of each category.
    /// </summary>
    public class FormSubmissionAssociationModel
    {
        public int FormId { get; set; }
        public List<FormSubmissionCategoryAssociationModel> Categories { get; set; }
    }
}
