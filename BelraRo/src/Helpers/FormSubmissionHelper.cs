/*
 * Lowers a counter of running form submissions that is kept as text in Xamarin.Essentials
 * preferences under the SubmissionCount key.
 */
using BelraRo.Core.Enums;
using Xamarin.Essentials;

namespace BelraRo.Helpers
{
    /// <summary>
    /// Keeps the count of running form submissions in preferences.
    /// </summary>
    public class FormSubmissionHelper
    {
        public static FormSubmissionHelper Instance { get; } = new FormSubmissionHelper();

        public void DecreaseSubmissionCount()
        {
            var key = AppPreferences.SubmissionCount.ToString();
            // A missing or non-numeric value parses to 0, so nothing is written and the count
            // never goes below zero.
            int.TryParse(Preferences.Get(key, string.Empty), out var count);
            if (count > 0)
            {
                Preferences.Set(key, (count - 1).ToString());
            }
        }
    }
}
