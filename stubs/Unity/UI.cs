// Stand-in for UnityEngine.UI, UnityEngine.Events and TMPro: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Canvas : Behaviour { public bool overrideSorting; }
    public class CanvasGroup : Behaviour { public float alpha = 1; public bool blocksRaycasts = true; }
}
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        /// <summary>
        /// Unlike Unity's Graphic.material, which falls back to the default UI material when none
        /// is set, this field stays null until it is assigned.
        /// </summary>
        public Material material;
        public bool raycastTarget = true;
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1;
    }
    public class RawImage : MaskableGraphic { public Texture texture; }
    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1;
    }
}
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);
    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => listeners.Add(a);
        public void Invoke() { foreach (var a in listeners.ToArray()) a(); }
    }
    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => listeners.Add(a);
        public void Invoke(T0 v) { foreach (var a in listeners.ToArray()) a(v); }
    }
}
namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text;
        public void SetText(string t, bool syncTextInputBox = true) => text = t;
    }
    public class TextMeshProUGUI : TMP_Text { }
}
