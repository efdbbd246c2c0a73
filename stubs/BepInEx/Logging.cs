// Stand-in for BepInEx (plug-in loader): BepInEx.Logging. Not the real library (see README).
// A ManualLogSource hands each line to every ILogListener in Logger.Listeners; the host adds a
// listener to print them (e.g. Logger.Listeners.Add(myListener); LogEventArgs.ToString() gives
// "[Info   :SourceName] text").
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug,
    }

    public interface ILogSource
    {
        string SourceName { get; }
    }

    public interface ILogListener : IDisposable
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }

        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
    }

    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>
        /// Any ManualLogSource reaches the listeners in this stub, even one created with new and
        /// never added to Sources, whereas in BepInEx listeners hear only the sources held in
        /// Logger.Sources.
        /// </summary>
        public void Log(LogLevel level, object data) => Logger.Dispatch(new LogEventArgs(data, level, this));
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    public static class Logger
    {
        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener>();
        public static ICollection<ILogSource> Sources { get; } = new List<ILogSource>();

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }

        static ManualLogSource bepInExSource;
        /// <summary>The loader's own log source ("BepInEx").</summary>
        internal static ManualLogSource BepInExSource => bepInExSource ?? (bepInExSource = CreateLogSource("BepInEx"));

        internal static void Dispatch(LogEventArgs e)
        {
            foreach (ILogListener listener in new List<ILogListener>(Listeners)) listener.LogEvent(e.Source, e);
        }
    }
}
