namespace BelraRo.Core.Models
{
    /// <summary>
    /// This is specifically used when post data to the API controller
    /// for authentication.
    /// </summary>
    public class UserAuth
    {
        /// <summary>
        /// AuthData is "username:password", as built by AuthHelper.GetAccessCode.
        /// </summary>
        public string AuthData { get; set; }
        public string AccessCode { get; set; }
    }
}
