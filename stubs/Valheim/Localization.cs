// Stand-in for the game's localization: the words for the world's $ tokens and the selected language.
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Only English words are known; another language changes what the game reports as selected,
/// while the world's tokens keep their English words.
/// </summary>
public class Localization
{
    public static Localization instance { get; } = new Localization();

    /// <summary>The selected language, "English" unless the game was started with another.</summary>
    public string m_language = "English";

    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>
    {
        { "piece_sapling_carrot", "Carrot sapling" },
        { "item_carrotseeds", "Carrot seeds" },
        { "item_cultivator", "Cultivator" },
        { "KEY_Attack", "Mouse 1" },
        { "msg_missingrequirement", "Missing requirements" },
        { "msg_invalidplacement", "Invalid placement" }
    };

    public string GetSelectedLanguage()
    {
        return m_language;
    }

    /// <summary>Replaces every known $token in the text by its word; unknown tokens stay as written.</summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}
