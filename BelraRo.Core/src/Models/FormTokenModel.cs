/*
 * Plain data holder of four string settings: ParentToken, QuestionToken, SplitChar and Position.
 */
namespace BelraRo.Core.Models
{
    public class FormTokenModel
    {
        public string ParentToken { get; set; }
        public string QuestionToken { get; set; }
        public string SplitChar { get; set; }
        public string Position { get; set; }
    }
}
