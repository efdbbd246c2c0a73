// Stand-in for TextMeshPro (namespace TMPro): text components store their text.
// Nothing is laid out or drawn. Not the library (see README).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string textValue = "";
        public virtual string text { get => textValue; set => textValue = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
