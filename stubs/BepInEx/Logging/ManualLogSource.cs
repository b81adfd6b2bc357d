// Stand-in for BepInEx: a log source that prints "[Level  :Source] text" lines.
using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes through Console.Out, looked up on every line, so a host that redirects the console
    /// captures the log.
    /// </summary>
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Write("Info", data);
        }

        public void LogWarning(object data)
        {
            Write("Warning", data);
        }

        public void LogError(object data)
        {
            Write("Error", data);
        }

        public void LogDebug(object data)
        {
            Write("Debug", data);
        }

        private void Write(string level, object data)
        {
            // Levels are padded to the longest name, "Warning", so the sources line up.
            Console.Out.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);
        }
    }
}
