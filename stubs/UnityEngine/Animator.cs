// Stand-in for the Unity engine (UnityEngine.AnimationModule): an Animator stores its parameters,
// the state each layer was last told to play and its speed. No clip is evaluated.
// Not the engine (see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An animation controller asset (the stand-in holds no states or clips).</summary>
    public class RuntimeAnimatorController : Object { }

    /// <summary>What an animation event passes to the method it names.</summary>
    public sealed class AnimationEvent
    {
        public float time;
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float speed { get; internal set; }
        /// <summary>True for the state's name or its "Layer.State" path.</summary>
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
    }

    public class Animator : Behaviour
    {
        sealed class Layer
        {
            public string name;
            public AnimatorStateInfo state;
        }

        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

        [SerializeField] float speedValue = 1f;
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly List<Layer> layers = new List<Layer> { new Layer { name = "Base Layer" } };

        public float speed { get => speedValue; set => speedValue = value; }

        public static int StringToHash(string name)
        {
            int id = Shader.StringId(name ?? "");
            hashNames[id] = name;
            return id;
        }

        // Parameters: every name the code uses exists (the stand-in has no controller data).
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => parameters[id] = value;
        /// <summary>Damped set: moves toward the value by deltaTime/dampTime of the way.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            SetFloat(id, dampTime <= 0f ? value : Mathf.Lerp(current, value, deltaTime / dampTime));
        }
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out object v) ? Convert.ToSingle(v) : 0f;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => parameters.TryGetValue(id, out object v) && v is bool b && b;

        // Layers: the base layer is index 0; a layer named by the code is made when first named.
        public int GetLayerIndex(string layerName)
        {
            int i = layers.FindIndex(l => l.name == layerName);
            if (i >= 0) return i;
            layers.Add(new Layer { name = layerName });
            return layers.Count - 1;
        }

        // States: the state a layer was last told to play.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => SetState(stateName, StringToHash(stateName), layer);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => SetState(null, stateNameHash, layer);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => SetState(stateName, StringToHash(stateName), layer);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => SetState(null, stateHashName, layer);

        void SetState(string name, int hash, int layer)
        {
            if (name == null) hashNames.TryGetValue(hash, out name);
            Layer l = layers[layer < 0 ? 0 : layer];
            var info = new AnimatorStateInfo { shortNameHash = hash, fullPathHash = hash, speed = 1f };
            if (name != null)
            {
                int dot = name.LastIndexOf('.');
                info.shortNameHash = StringToHash(dot >= 0 ? name.Substring(dot + 1) : name);
                info.fullPathHash = dot >= 0 ? hash : StringToHash(l.name + "." + name);
            }
            l.state = info;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => layers[layerIndex].state;
    }
}
