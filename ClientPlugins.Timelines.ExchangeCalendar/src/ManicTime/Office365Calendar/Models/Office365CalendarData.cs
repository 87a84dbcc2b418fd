using System.Text.Json.Serialization;

namespace ManicTime.Office365Calendar.Models
{
    /// <summary>
    /// One calendar of the signed-in account, as the Graph calendars list returns it.
    /// </summary>
    public class Office365CalendarData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The calendar's colour as "#RRGGBB"; null when the account gave it none.
        /// </summary>
        [JsonPropertyName("hexColor")]
        public string Color { get; set; }

        [JsonPropertyName("isDefaultCalendar")]
        public bool IsDefault { get; set; }
    }
}
