// Stand-in for the game (RoR2.UI): the HUD and the parts of it the plug-in touches (money text,
// health bar colours, objective panel), the main menu controller. Nothing is drawn. Not the game
// (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        public MoneyText moneyText;
        public CameraRigController cameraRigController { get; set; }
    }

    /// <summary>A number shown on the HUD; it shows its target value.</summary>
    public class MoneyText : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI targetText;
        public int targetValue;
        public int displayAmount { get; private set; }
        void Update()
        {
            displayAmount = targetValue;
            if (targetText) targetText.text = targetValue.ToString();
        }
    }

    /// <summary>A health bar for its source; ApplyBars sets its segments from the source's health
    /// with the colours of its bar info collection.</summary>
    public class HealthBar : MonoBehaviour
    {
        public struct BarInfo
        {
            public bool enabled;
            public Color color;
            public float normalizedXMax;
        }
        public struct BarInfoCollection
        {
            public BarInfo trailingUnderHealthbarInfo;
            public BarInfo instantHealthbarInfo;
            public BarInfo trailingOverHealthbarInfo;
            public BarInfo ospBarInfo;
        }
        public HealthComponent source;
        public BarInfoCollection barInfoCollection;

        void Update() => ApplyBars();

        public void ApplyBars() => StandIn.Hooks.Chain<On.RoR2.UI.HealthBar.orig_ApplyBars>("RoR2.UI.HealthBar::ApplyBars", h => h.ApplyBarsOrig())(this);
        void ApplyBarsOrig()
        {
            float fraction = source ? source.combinedHealthFraction : 0f;
            barInfoCollection.instantHealthbarInfo.enabled = source;
            barInfoCollection.instantHealthbarInfo.normalizedXMax = fraction;
            barInfoCollection.trailingOverHealthbarInfo.normalizedXMax = fraction;
            barInfoCollection.trailingUnderHealthbarInfo.normalizedXMax = fraction;
        }
    }

    /// <summary>The objective list: objective sources are collected from
    /// collectObjectiveSources for the viewer's master, each shown by a tracker of its type.</summary>
    public class ObjectivePanelController : MonoBehaviour
    {
        public struct ObjectiveSourceDescriptor
        {
            public UnityEngine.Object source;
            public CharacterMaster master;
            public Type objectiveType;
        }

        public abstract class ObjectiveTracker
        {
            public ObjectiveSourceDescriptor sourceDescriptor;
            public string cachedString;
            public abstract string GenerateString();
            public abstract bool IsDirty();
            public void UpdateString()
            {
                if (cachedString == null || IsDirty()) cachedString = GenerateString();
            }
        }

        public static event Action<CharacterMaster, List<ObjectiveSourceDescriptor>> collectObjectiveSources;
        public CharacterMaster currentMaster;
        readonly List<ObjectiveTracker> trackers = new List<ObjectiveTracker>();
        public IReadOnlyList<string> objectiveStrings => trackers.Select(t => t.cachedString).ToList();

        void Update() => Refresh();

        /// <summary>Collects the sources and updates the trackers' strings.</summary>
        public void Refresh()
        {
            var sources = new List<ObjectiveSourceDescriptor>();
            collectObjectiveSources?.Invoke(currentMaster, sources);
            trackers.RemoveAll(t => !sources.Any(s => s.source == t.sourceDescriptor.source && s.objectiveType == t.GetType()));
            foreach (ObjectiveSourceDescriptor s in sources)
            {
                if (trackers.Any(t => t.sourceDescriptor.source == s.source && t.GetType() == s.objectiveType)) continue;
                var tracker = (ObjectiveTracker)Activator.CreateInstance(s.objectiveType);
                tracker.sourceDescriptor = s;
                trackers.Add(tracker);
            }
            foreach (ObjectiveTracker t in trackers) t.UpdateString();
        }
    }

    public class HGTextMeshProUGUI : TMPro.TextMeshProUGUI { }
}

namespace RoR2.UI.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        public static MainMenuController instance { get; private set; }
        void Awake() { instance = this; }
        void Start() => StandIn.Hooks.Chain<On.RoR2.UI.MainMenu.MainMenuController.orig_Start>("RoR2.UI.MainMenu.MainMenuController::Start", m => m.StartOrig())(this);
        void StartOrig() { }
    }
}
