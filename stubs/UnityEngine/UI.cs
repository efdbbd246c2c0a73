// Stand-in for Unity UI (UnityEngine.UI, com.unity.ugui): UI components hold their settings and
// sit on objects with a RectTransform. Nothing is laid out or drawn. Not the library (see README).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color colorValue = Color.white;
        [SerializeField] Material materialValue;
        [SerializeField] bool raycastTargetValue = true;
        public virtual Color color { get => colorValue; set => colorValue = value; }
        public virtual Material material { get => materialValue; set => materialValue = value; }
        public bool raycastTarget { get => raycastTargetValue; set => raycastTargetValue = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite spriteValue;
        [SerializeField] float fillAmountValue = 1f;
        public Sprite sprite { get => spriteValue; set => spriteValue = value; }
        public float fillAmount { get => fillAmountValue; set => fillAmountValue = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string textValue = "";
        public virtual string text { get => textValue; set => textValue = value ?? ""; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool ignore;
        [SerializeField] float minW = -1f, minH = -1f, preferredW = -1f, preferredH = -1f, flexibleW = -1f, flexibleH = -1f;
        public bool ignoreLayout { get => ignore; set => ignore = value; }
        public float minWidth { get => minW; set => minW = value; }
        public float minHeight { get => minH; set => minH = value; }
        public float preferredWidth { get => preferredW; set => preferredW = value; }
        public float preferredHeight { get => preferredH; set => preferredH = value; }
        public float flexibleWidth { get => flexibleW; set => flexibleW = value; }
        public float flexibleHeight { get => flexibleH; set => flexibleH = value; }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode mode;
        [SerializeField] int order;
        [SerializeField] Camera camera;
        public RenderMode renderMode { get => mode; set => mode = value; }
        public int sortingOrder { get => order; set => order = value; }
        public Camera worldCamera { get => camera; set => camera = value; }
    }
}
