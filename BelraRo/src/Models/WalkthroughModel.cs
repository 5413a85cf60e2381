namespace BelraRo.Models
{
    public class WalkthroughModel
    {
        public string ImageUrl { get; set; }
        public string GetStartedText { get; set; }
        public string DescriptionText { get; set; }
    }
}
