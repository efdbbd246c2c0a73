// Stand-in for the game (monster and gadget states the plug-in reads values from or names):
// EntityStates.GreaterWispMonster/ArchWispMonster.FireCannons, EntityStates.GolemMonster.FireLaser,
// EntityStates.Engi.Mine.Detonate. Their values are the game's state configuration, which is not
// stood in: the numbers below are the stand-in's, and the effect prefabs are null unless a
// stand-in asset is loaded into them. Not the game (see README).
using UnityEngine;

namespace EntityStates.GreaterWispMonster
{
    /// <summary>The greater wisp's cannon volley; the plug-in's incinerator wisp reads its muzzle effect.</summary>
    public class FireCannons : BaseState
    {
        [SerializeField] public GameObject effectPrefab;
    }
}

namespace EntityStates.ArchWispMonster
{
    public class FireCannons : GreaterWispMonster.FireCannons { }
}

namespace EntityStates.GolemMonster
{
    /// <summary>The stone golem's laser: the values of its blast.</summary>
    public class FireLaser : BaseState
    {
        public static float damageCoefficient = 3f;
        public static float force = 2000f;
        public static float blastRadius = 3f;
    }
}

namespace EntityStates.Engi.Mine
{
    /// <summary>The engineer mine's detonation: its explosion effect.</summary>
    public class Detonate : BaseState
    {
        public static GameObject explosionEffectPrefab;
    }
}
