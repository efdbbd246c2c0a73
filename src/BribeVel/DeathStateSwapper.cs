/*
 * On Start it replaces target's death state with toSwitch, which defaults to VolatilityBlast; with
 * no target it does nothing.
 */
using System;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;
using EntityStates;
using HG.Reflection;
using ThreeEyedGames;

namespace BribeVel
{
	public class DeathStateSwapper : MonoBehaviour
    {
        void Start()
        {
            if(target != null)
			{
                target.deathState = new SerializableEntityStateType(toSwitch);
			}
        }

		public Type toSwitch = typeof(VolatilityBlast);
        public CharacterDeathBehavior target;
    }
}
