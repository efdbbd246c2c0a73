/*
 * On Start, sets the target CharacterDeathBehavior's death state to the entity state type in
 * toSwitch, which is VolatilityBlast by default; nothing happens when no target is assigned.
 */
using EntityStates;
using RoR2;
using System;
using UnityEngine;
namespace PriraTix
{
    public class DeathStateSwapper : MonoBehaviour
    {
        public System.Type toSwitch = typeof(VolatilityBlast);
        public CharacterDeathBehavior target;

        void Start()
        {
            if (target)
            {
                target.deathState = new SerializableEntityStateType(toSwitch);
            }
        }
    }
}
