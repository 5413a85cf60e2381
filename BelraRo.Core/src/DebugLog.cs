/*
 * Static logging helpers. WriteLine, wl and WriteTitle have empty bodies, so calls to them produce
 * no output. ReturnData packages a message with its caller's file, member and line into a
 * dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace BelraRo.Core
{
    public class DebugLog
    {
        public DebugLog()
        {
        }

        public static void wl(string s)
        {

        }



        public static void WriteLine(string text, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
        }

        public static Dictionary<string, string> ReturnData(string text, [CallerFilePath] string @file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Dictionary<string, string> LogData;

            string fileName = (Path.GetFileName(@file));
            LogData = new Dictionary<string, string>()
            {
                { "FileName", fileName },
                { "MethodName", member + "("+ line + ")" },
                { "ExMessage", text }
            };

            return LogData;

        }

        public static void WriteTitle(string text)
        {
        }

    }
}
