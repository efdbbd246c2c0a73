// Stand-in for the post-processing stack (UnityEngine.Rendering.PostProcessing): a volume holds a
// profile, a profile holds effect settings, settings hold parameters with a value and an override
// flag. Nothing is rendered. Not the library (see README).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
        public ParameterOverride() { }
        public ParameterOverride(T value) : this(value, false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }
        /// <summary>Sets the value and marks it overridden.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }

    /// <summary>An effect's settings: the parameters are the public fields of the subclass.</summary>
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings => (T)AddSettings(typeof(T));
        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type)) throw new InvalidOperationException("Effect already exists in the stack");
            var effect = (PostProcessEffectSettings)CreateInstance(type);
            effect.name = type.Name;
            settings.Add(effect);
            return effect;
        }
        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType())) throw new InvalidOperationException("Effect already exists in the stack");
            settings.Add(effect);
            return effect;
        }
        public bool HasSettings<T>() where T : PostProcessEffectSettings => HasSettings(typeof(T));
        public bool HasSettings(Type type) => settings.Exists(s => s != null && s.GetType() == type);
        public T GetSetting<T>() where T : PostProcessEffectSettings => (T)settings.Find(s => s is T);
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        [Range(0f, 1f)] public float weight = 1f;
        public float priority;
        PostProcessProfile instance;

        /// <summary>This volume's own copy of the shared profile, made on first use (its effects
        /// copied), so edits do not reach the shared asset.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (instance == null)
                {
                    instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        instance.name = sharedProfile.name + " (Instance)";
                        foreach (PostProcessEffectSettings s in sharedProfile.settings)
                        {
                            if (s != null) instance.settings.Add(Instantiate(s));
                        }
                    }
                }
                return instance;
            }
            set => instance = value;
        }
    }
}
