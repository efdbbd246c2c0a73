// The host's part and no more: the stand-in mod loader loads the built plug-in from
// BepInEx/plugins, the stand-in game boots, opens its main menu and starts a run, then each line
// of standard input is typed into the game's console. Every log line is printed.
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using StandIn;

class ConsoleLogListener : ILogListener
{
    public void LogEvent(object sender, LogEventArgs eventArgs) => Console.WriteLine(eventArgs.ToString());
    public void Dispose() { }
}

static class Program
{
    static void Main()
    {
        string root = AppContext.BaseDirectory;
        Logger.Listeners.Add(new ConsoleLogListener());
        Engine.onLog += (type, message) => Console.WriteLine($"[{type,-7}:     Unity] {message}");

        Game.Launch();
        Chainloader.Start(Path.Combine(root, "BepInEx", "config"), Directory.GetFiles(Path.Combine(root, "BepInEx", "plugins"), "*.dll", SearchOption.AllDirectories));
        Engine.Frame();
        Game.Boot();
        Game.OpenMainMenu();
        Game.StartRun();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Game.SubmitConsoleLine(line);
            Engine.Frame();
        }
    }
}
