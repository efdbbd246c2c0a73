// Stand-in for the game (RoR2 targeting helpers): a set of teams (TeamMask) and the game's named
// physics layers (LayerIndex), which attacks and projectiles use to pick what they may hit.
// Not the game (see README).
using UnityEngine;

namespace RoR2
{
    /// <summary>A set of teams, one bit per team.</summary>
    public struct TeamMask
    {
        public byte a;
        public static readonly TeamMask all = new TeamMask { a = (byte)((1 << (int)TeamIndex.Count) - 1) };
        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        public void RemoveTeam(TeamIndex teamIndex) { if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex); }
    }

    /// <summary>The game's named physics layers. A stand-in scene object is on the default layer
    /// unless its GameObject.layer is set to one of these.</summary>
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => (LayerMask)(intVal >= 0 ? 1 << intVal : 0);
        LayerIndex(int layer) { intVal = layer; }
        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(22);
    }
}
