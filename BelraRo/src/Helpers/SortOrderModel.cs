/*
 * Simple data holder that pairs a question token string with a value string.
 */
namespace BelraRo.Helpers
{
    public class SortOrderModel
    {
        public string questionToken
        {
            get;
            set;
        }

        public string tokenValue
        {
            get;
            set;
        }
    }
}
