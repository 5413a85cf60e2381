/*
 * Pairs the displayed text of a sync interval with its numeric value.
 */
namespace BelraRo.Models
{
    public class SyncSettingsModel
    {
        public string SyncTime { get; set; }
        public int SyncTimeValue { get; set; }
    }
}
