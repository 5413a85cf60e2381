// Stand-in for Microsoft.AppCenter.Crashes: tracked errors, their properties and attachments go to the log.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// TrackError only writes the exception, properties and attachments to the console, unlike
        /// App Center, which sends the error report to its service.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            Console.WriteLine("AppCenter error: " + exception);
            foreach (var property in properties ?? new Dictionary<string, string>())
            {
                Console.WriteLine($"  {property.Key}: {property.Value}");
            }
            foreach (var attachment in attachments)
            {
                Console.WriteLine($"  {attachment.FileName}: {attachment.Text}");
            }
        }
    }

    public class ErrorAttachmentLog
    {
        internal string Text { get; private set; }

        internal string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }
}
