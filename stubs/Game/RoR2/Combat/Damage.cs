// Stand-in for the game (RoR2 damage): the damage a hit carries (DamageInfo), the report of a hit
// dealt (DamageReport), damage type flags and their combination, damage colours and the proc
// chain mask. Plain data, as the game's are. Not the game (see README).
using System;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1 << 0,
        BypassArmor = 1 << 1,
        BypassOneShotProtection = 1 << 2,
        BypassBlock = 1 << 3,
        Stun1s = 1 << 4,
        ClayGoo = 1 << 5,
        AOE = 1 << 6,
    }

    /// <summary>The damage type flags of a hit (the game's also carries extended flags and the
    /// damage source, which the plug-in does not use).</summary>
    [Serializable]
    public struct DamageTypeCombo : IEquatable<DamageTypeCombo>
    {
        public DamageType damageType;
        public DamageTypeCombo(DamageType damageType) { this.damageType = damageType; }
        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) => new DamageTypeCombo(a.damageType | b);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) => new DamageTypeCombo(a.damageType | b.damageType);
        public static DamageType operator &(DamageTypeCombo a, DamageType b) => a.damageType & b;
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) => a.damageType == b.damageType;
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => a.damageType != b.damageType;
        public bool Equals(DamageTypeCombo other) => damageType == other.damageType;
        public override bool Equals(object obj) => obj is DamageTypeCombo o && Equals(o);
        public override int GetHashCode() => (int)damageType;
        public override string ToString() => damageType.ToString();
    }

    public enum DamageColorIndex : byte { Default, Item }

    /// <summary>The procs already triggered in a chain of hits (carried from hit to hit).</summary>
    [Serializable]
    public struct ProcChainMask : IEquatable<ProcChainMask>
    {
        public ulong mask;
        public bool Equals(ProcChainMask other) => mask == other.mask;
        public override bool Equals(object obj) => obj is ProcChainMask o && Equals(o);
        public override int GetHashCode() => mask.GetHashCode();
    }

    /// <summary>Who a blast or overlap attack may hit besides the team filter.</summary>
    public enum AttackerFiltering
    {
        /// <summary>The team filter decides (the attacker is on its own team, so it is spared).</summary>
        Default,
        /// <summary>Every body in range, allies and the attacker included.</summary>
        AlwaysHit,
        /// <summary>The team filter decides for others; the attacker is always hit.</summary>
        AlwaysHitSelf,
        /// <summary>The team filter decides for others; the attacker is never hit.</summary>
        NeverHitSelf,
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public bool rejected;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType = DamageType.Generic;
        public DamageColorIndex damageColorIndex;
    }

    /// <summary>A hit that was dealt: who hit whom, how much, and what the victim had before.</summary>
    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly CharacterMaster victimMaster;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly CharacterMaster attackerMaster;
        public readonly float damageDealt;
        public readonly float combinedHealthBeforeDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim ? victim.body : null;
            victimMaster = victimBody ? victimBody.master : null;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
        }
    }
}
