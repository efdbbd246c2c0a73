/*
 * At Start, sets the target's death state to the entity state type in toSwitch, which is
 * VolatilityBlast unless changed; without a target it does nothing.
 */
using RoR2;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Networking;
using KinematicCharacterController;
using EntityStates;

namespace PriraTix
{
    public class DeathStateSwapper : MonoBehaviour
    {
        public Type toSwitch = typeof(VolatilityBlast);
        public CharacterDeathBehavior target;
        private void Start()
        {
            if (target)
            {
                target.deathState = new SerializableEntityStateType(toSwitch);
            }
        }
    }
}
