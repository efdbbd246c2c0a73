using BepInEx.Logging;

namespace ForgottenRelics
{
    /// <summary>
    /// The plug-in's log, written through the log source the loader gave the plug-in.
    /// </summary>
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        internal static void Error(string message)
        {
            logSource.LogError(message);
        }
    }
}
