using System.Text.Json.Serialization;

namespace ManicTime.Office365Calendar.Models
{
    /// <summary>
    /// The time zone id set in the account's mailbox settings.
    /// </summary>
    public class Office365TimeZone
    {
        [JsonPropertyName("value")]
        public string TimeZone { get; set; }
    }
}
