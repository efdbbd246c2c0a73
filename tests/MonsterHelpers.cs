// Helpers for the monster tests (brass monolith, wisps, coil golem): spawning a monster from its
// master prefab as the game does, entering a state on its body state machine, and targets and
// ground made for a test.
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

        /// <summary>A body of a team with a bullseye hurt box (what aims and targeting look for).</summary>
        public static CharacterBody Target(Vector3 position, TeamIndex team, string nameToken = "TARGET_BODY_NAME")
        {
            var go = new GameObject("Target");
            go.SetActive(false);
            go.transform.position = position;
            CharacterBody body = go.AddComponent<CharacterBody>();
            body.baseNameToken = nameToken;
            body.baseMaxHealth = 1000f;
            HealthComponent health = go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>()._teamIndex = team;
            var hurtBox = new GameObject("HurtBox").AddComponent<HurtBox>();
            hurtBox.transform.SetParent(go.transform, false);
            hurtBox.healthComponent = health;
            hurtBox.isBullseye = true;
            go.SetActive(true);
            Engine.Settle();
            return body;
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
