// Helpers for the monster tests (brass monolith, wisps, coil golem): spawning a monster from its
// master prefab as the game does, entering a state on its body state machine, the run's players
// as targets and ground made for a test.
using System.Linq;
using EntityStates;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;

namespace PriraTix.Tests
{
    public static class Monsters
    {
        /// <summary>The master is made and spawns its body; one frame starts them (the state
        /// machines enter their initial states).</summary>
        public static CharacterBody Spawn(GameObject masterPrefab, Vector3 position)
        {
            CharacterMaster master = Object.Instantiate(masterPrefab, position, Quaternion.identity).GetComponent<CharacterMaster>();
            NetworkServer.Spawn(master.gameObject);
            CharacterBody body = master.SpawnBody(position, Quaternion.identity);
            Engine.Frame();
            return body;
        }

        public static EntityStateMachine Machine(Component body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body");

        /// <summary>Sets the state next on the body's machine; one frame enters it.</summary>
        public static T Enter<T>(Component body, T state) where T : EntityState
        {
            Machine(body).SetNextState(state);
            Engine.Frame();
            return state;
        }

        /// <summary>The run's i-th player (a survivor body, its hurt box a bullseye) moved to the position.</summary>
        public static CharacterBody PlayerAt(int i, Vector3 position)
        {
            CharacterBody player = TestHost.Player(i);
            player.transform.position = position;
            return player;
        }

        /// <summary>A world-layer floor whose top is at y = 0.</summary>
        public static GameObject Ground()
        {
            var go = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            go.transform.position = new Vector3(0f, -1f, 0f);
            go.AddComponent<BoxCollider>().size = new Vector3(1000f, 2f, 1000f);
            return go;
        }

        public static T[] Live<T>() where T : Object => Object.FindObjectsOfType<T>().Where(o => o).ToArray();

        public static void Kill(CharacterBody body) =>
            body.healthComponent.TakeDamage(new DamageInfo { damage = 1e6f, position = body.transform.position, damageType = DamageType.BypassArmor });
    }
}
