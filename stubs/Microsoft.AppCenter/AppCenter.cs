// Stand-in for Microsoft.AppCenter: start, user id and custom properties go to the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored and nothing is sent, whereas App Center starts reporting to
        /// its service.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine("AppCenter: started with " + string.Join(", ", services.Select(s => s.Name)));

        public static void SetUserId(string userId) => Console.WriteLine("AppCenter: user " + userId);

        public static void SetCustomProperties(CustomProperties properties) =>
            Console.WriteLine("AppCenter: " + string.Join(", ", properties.Values.Select(p => p.Key + "=" + p.Value)));
    }

    public class CustomProperties
    {
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public CustomProperties Set(string key, string value)
        {
            Values[key] = value;
            return this;
        }
    }
}
