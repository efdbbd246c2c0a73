// Stand-in for the game (RoR2 skills): skill definitions and families, the skill slots on a body
// and the catalog they are registered in. Activating a skill sets its state on the named state
// machine. Not the game (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Skill definitions, families and slots, with a catalog that numbers them. A slot's skill is
    /// its override, or else its family's default variant. ExecuteIfReady checks stock, creates the
    /// activation state and sets it on the named state machine, and it subtracts stock only if that
    /// interrupt is accepted. Stock is set to its maximum in Start and nothing here adds it back.
    /// SkillCatalog.Set drops null and duplicate entries and renumbers every index.
    /// </summary>
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public Skills.SkillFamily _skillFamily;
        public Skills.SkillDef skillOverride;
        public int stock;
        public Skills.SkillDef skillDef => skillOverride ? skillOverride : _skillFamily ? _skillFamily.defaultSkillDef : null;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public int maxStock => skillDef ? skillDef.baseMaxStock : 1;
        public bool CanExecute() => skillDef && stock >= skillDef.requiredStock;
        /// <summary>Sets the skill's activation state on its state machine, as the game does.</summary>
        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            EntityStateMachine esm = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            EntityState state = EntityStateCatalog.InstantiateState(skillDef.activationState.stateType);
            if (!esm || state == null) return false;
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            if (!esm.SetInterruptState(state, skillDef.interruptPriority)) return false;
            stock -= skillDef.stockToConsume;
            return true;
        }
        void Start() { stock = maxStock; }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string activationStateMachineName = "Weapon";
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public int baseMaxStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public int skillIndex = -1;
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public int catalogIndex = -1;
        public SkillDef defaultSkillDef => variants.Length > defaultVariantIndex ? variants[defaultVariantIndex].skillDef : null;
    }

    public static class SkillCatalog
    {
        static SkillDef[] skills = new SkillDef[0];
        static SkillFamily[] families = new SkillFamily[0];
        public static IEnumerable<SkillDef> allSkillDefs => skills;
        public static IEnumerable<SkillFamily> allSkillFamilies => families;
        internal static void Set(IEnumerable<SkillDef> allSkills, IEnumerable<SkillFamily> allFamilies)
        {
            skills = allSkills.Where(s => s).Distinct().ToArray();
            families = allFamilies.Where(f => f).Distinct().ToArray();
            for (int i = 0; i < skills.Length; i++) skills[i].skillIndex = i;
            for (int i = 0; i < families.Length; i++) families[i].catalogIndex = i;
        }
    }
}
