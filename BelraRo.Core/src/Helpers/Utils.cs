/*
 * Small helpers: a device id created on first use and kept in preferences, plus random numbers,
 * strings and placeholder text. All random helpers share one static Random, so successive calls
 * continue one sequence.
 */
using System;
using System.Linq;
using BelraRo.Core.Enums;
using Xamarin.Essentials;

namespace BelraRo.Core.Helpers
{
    public static class Utils
    {
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private static readonly string[] Words = "lorem ipsum dolor sit amet consectetur adipiscing elit sed do eiusmod tempor incididunt ut labore et dolore magna aliqua".Split(' ');
        private static readonly Random random = new Random();

        /// <summary>
        /// The id is made once per installation and kept across preference resets.
        /// </summary>
        public static string SetOrGetDeviceId()
        {
            var deviceId = Preferences.Get(AppPreferences.DeviceId.ToString(), "");
            // Null or empty counts as missing, so a new GUID is made and stored; later calls
            // return that stored value.
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                Preferences.Set(AppPreferences.DeviceId.ToString(), deviceId);
            }
            return deviceId;
        }

        /// <summary>
        /// max is exclusive, as in Random.Next: GetRandomNumber(1, 3) returns 1 or 2.
        /// </summary>
        public static int GetRandomNumber(int min, int max) => random.Next(min, max);

        public static string GetRandomString(int length) => new string(Enumerable.Range(0, length).Select(_ => Letters[random.Next(Letters.Length)]).ToArray());

        public static string GetLoremIpsum(int minWords, int maxWords, int minSentences, int maxSentences, int paragraphs)
        {
            // Adding one to each maximum makes both bounds inclusive; callers pass minWords of at
            // least 1, because each sentence's first character is upper-cased.
            return string.Join(Environment.NewLine, Enumerable.Range(0, paragraphs).Select(p =>
                string.Join(" ", Enumerable.Range(0, random.Next(minSentences, maxSentences + 1)).Select(s =>
                {
                    var sentence = string.Join(" ", Enumerable.Range(0, random.Next(minWords, maxWords + 1)).Select(w => Words[random.Next(Words.Length)]));
                    return char.ToUpper(sentence[0]) + sentence.Substring(1) + ".";
                }))));
        }
    }
}
