// The start every test shares, done once per test process as the game does once per session: the
// game launches, the stand-in loader loads the built plug-in DLL (with the LookingGlass stand-in
// installed beside it), the first frame runs the plug-ins' Start, and the game boots.
using System;
using System.IO;
using BepInEx.Bootstrap;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PriraTix.Tests
{
    public static class TestHost
    {
        static bool started;

        public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "PriraTixTests-" + Guid.NewGuid().ToString("N"), "config");

        public static void EnsureStarted()
        {
            if (started) return;
            started = true;
            Game.Launch();
            Chainloader.Start(ConfigFolder, new[] { typeof(ForgottenRelics.Main).Assembly.Location }, typeof(LookingGlass.LookingGlassPlugin));
            Engine.Frame();
            Game.Boot();
        }

        /// <summary>The body of the run's i-th player.</summary>
        public static RoR2.CharacterBody Player(int i = 0) => RoR2.PlayerCharacterMasterController.instances[i].master.GetBody();

        /// <summary>A fresh run as the host (the previous one ended), its first stage loaded.</summary>
        public static RoR2.Run NewRun(int players = 1, string firstStage = "golemplains")
        {
            EnsureStarted();
            Game.EndRun();
            Network.Reset();
            Network.StartHost();
            return Game.StartRun(players, firstStage);
        }
    }
}
