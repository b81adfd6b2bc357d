namespace AdvancedPlanting
{
    /// <summary>
    /// Resolves game localization keys (a leading '$') for text we show ourselves.
    /// </summary>
    internal static class GameText
    {
        public static string Localize(string text)
        {
            // Text without a '$' is returned unchanged, as it is when no localization instance
            // exists yet.
            if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0)
            {
                return text;
            }
            Localization loc = Localization.instance;
            return loc != null ? loc.Localize(text) : text;
        }
    }
}
