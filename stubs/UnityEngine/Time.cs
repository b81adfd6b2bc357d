// Stand-in for the Unity engine: Time, which the game program advances frame by frame, and
// PlayerPrefs kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; set; }
        public static float time { get; set; }
        public static float unscaledTime { get; set; }
        public static float deltaTime { get; set; }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> s_values = new Dictionary<string, string>();

        public static void SetString(string key, string value) => s_values[key] = value;

        public static string GetString(string key, string defaultValue = "")
        {
            return s_values.TryGetValue(key, out string value) ? value : defaultValue;
        }
    }
}
