/*
 * Holds six string fields describing a substring rule on tokens. All values, including the number
 * and the sign, are kept as text.
 */
namespace BelraRo.Core.Models
{
    public class SubStringModel
    {
        public string ParentToken { get; set; }
        public string QuestionToken { get; set; }
        public string CharIndexChar { get; set; }
        public string SubStringPosition { get; set; }
        public string AddOrRemoveNumber { get; set; }
        public string AddOrRemoveSign { get; set; }

    }
}
