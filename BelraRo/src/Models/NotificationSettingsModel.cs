/*
 * Holds the label text of one notification setting.
 */
namespace BelraRo.Models
{
    public class NotificationSettingsModel
    {
        public string SettingsType { get; set; }
    }
}
