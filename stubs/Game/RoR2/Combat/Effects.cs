// Stand-in for the game (RoR2 effects and point sounds): EffectManager instantiates an effect
// prefab where the EffectData says (at a muzzle for a muzzle flash), EffectComponent receives the
// data, ShakeEmitter keeps the time of a screen shake, RoR2.Audio.PointSoundManager posts a sound
// at a point. Nothing is drawn or heard. Not the game (see README).
using UnityEngine;

namespace RoR2
{
    /// <summary>Where and how an effect is shown.</summary>
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public float genericFloat;
        /// <summary>The object the effect refers to (a body for a hurt box reference) and the hurt
        /// box's index in the body's group (-1 for the body itself).</summary>
        public GameObject rootObject;
        public short modelChildIndex = -1;

        public void SetHurtBoxReference(HurtBox hurtBox)
        {
            rootObject = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : null;
            modelChildIndex = hurtBox ? hurtBox.indexInGroup : (short)-1;
        }

        internal EffectData Clone() => (EffectData)MemberwiseClone();
    }

    /// <summary>On an effect prefab: receives the effect's data when spawned; with applyScale, the
    /// effect is scaled by the data's scale.</summary>
    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public EffectData effectData;
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) => Spawn(effectPrefab, effectData);

        public static void SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit) =>
            Spawn(EffectCatalog.GetEffectDef(effectIndex)?.prefab, effectData);

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            Spawn(effectPrefab, new EffectData { origin = position, rotation = rotation });

        /// <summary>Shows the effect at the named muzzle of the object's model, parented to it.</summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!effectPrefab || !obj) return;
            ModelLocator modelLocator = obj.GetComponent<ModelLocator>();
            ChildLocator childLocator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = childLocator ? childLocator.FindChild(muzzleName) : null;
            if (!muzzle) return;
            GameObject effect = Spawn(effectPrefab, new EffectData { origin = muzzle.position, rotation = muzzle.rotation, rootObject = obj });
            if (effect) effect.transform.SetParent(muzzle, true);
        }

        static GameObject Spawn(GameObject effectPrefab, EffectData effectData)
        {
            if (!effectPrefab || effectData == null) return null;
            GameObject effect = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData.Clone();
                if (component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
            }
            return effect;
        }
    }

    /// <summary>A screen shake of the given duration felt within radius; the stand-in keeps its time.</summary>
    public class ShakeEmitter : MonoBehaviour
    {
        public float duration = 1f;
        public float radius = 20f;
        float stopwatch = float.PositiveInfinity;
        public bool isShaking => stopwatch < duration;
        public void StartShake() => stopwatch = 0f;
        void Update() => stopwatch += Time.deltaTime;
    }
}

namespace RoR2.Audio
{
    public static class PointSoundManager
    {
        /// <summary>Posts the sound event on a short-lived object at the position.</summary>
        public static uint EmitSoundLocal(string soundEvent, Vector3 position)
        {
            if (string.IsNullOrEmpty(soundEvent)) return AkSoundEngine.AK_INVALID_PLAYING_ID;
            var emitter = new GameObject("PointSound");
            emitter.transform.position = position;
            uint id = AkSoundEngine.PostEvent(soundEvent, emitter);
            Object.Destroy(emitter, 2f);
            return id;
        }
    }
}
