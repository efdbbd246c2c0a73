// Stand-in for R2API (modding API for the game): DirectorAPI's card holder and stage types, the
// parts the plug-in names. Not the real library (see README).
using RoR2;

namespace R2API
{
    public static class DirectorAPI
    {
        /// <summary>The monster categories of a director card selection ("Basic Monsters",
        /// "Minibosses", "Champions").</summary>
        public enum MonsterCategory
        {
            Invalid,
            BasicMonsters,
            Minibosses,
            Champions,
        }

        /// <summary>A director card and the category it goes in.</summary>
        public class DirectorCardHolder
        {
            public DirectorCard Card { get; set; }
            public MonsterCategory MonsterCategory { get; set; }
        }

        /// <summary>The stages the plug-in tells apart; any other stage is Custom (named by
        /// StageInfo.CustomStageName).</summary>
        public enum Stage
        {
            Custom,
            RallypointDelta,
            ScorchedAcres,
            VoidCell,
            SiphonedForest,
            CommencementSimulacrum,
        }

        public struct StageInfo
        {
            public Stage stage;
            public string CustomStageName;
        }
    }
}
