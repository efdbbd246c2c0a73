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
        public virtual Color color { get => colorValue; set => colorValue = value; }
        public virtual Material material { get => materialValue; set => materialValue = value; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string textValue = "";
        public virtual string text { get => textValue; set => textValue = value ?? ""; }
    }
}
