namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// The colour shown for a calendar that has none of its own.
    /// </summary>
    public static class Office365DefaultCalendarColor
    {
        public static int Get()
        {
            return unchecked((int)0xFF0078D4);
        }
    }
}
