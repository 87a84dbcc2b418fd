namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// The colour shown for a calendar that has none of its own: the default the day view gives
    /// such a calendar's group (RGB 255, 112, 166), opaque.
    /// </summary>
    public static class Office365DefaultCalendarColor
    {
        public static int Get()
        {
            return unchecked((int)0xFFFF70A6);
        }
    }
}
