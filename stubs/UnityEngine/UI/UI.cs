// Stands in for UnityEngine.UI (uGUI) and its engine-side parts (Canvas, CanvasGroup, RectOffset) as components
// holding their state: nothing is drawn or laid out. Button clicks come through onClick (the game invokes it
// itself; the host clicks with Button.OnPointerClick, which honours interactable as Unity's does).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;
        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material materialValue;

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        /// <summary>Its own material, else the shared default UI material.</summary>
        public Material material
        {
            get
            {
                if (materialValue != null) return materialValue;
                if (defaultMaterial == null) defaultMaterial = new Material { name = "Default UI Material" };
                return defaultMaterial;
            }
            set { materialValue = value; }
        }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string textValue = "";
        public string text { get { return textValue; } set { textValue = value ?? ""; } }
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        Sprite overrideValue;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get { return overrideValue != null ? overrideValue : sprite; } set { overrideValue = value; } }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        Graphic target;
        public bool interactable { get; set; } = true;

        /// <summary>The graphic this control tints: the Graphic on its own object unless set otherwise.</summary>
        public Graphic targetGraphic
        {
            get { if (target == null) target = GetComponent<Graphic>(); return target; }
            set { target = value; }
        }

        /// <summary>The target graphic as an Image (a button's prefab carries one; it is added if missing).</summary>
        public Image image
        {
            get
            {
                if (targetGraphic == null) target = gameObject.AddComponent<Image>();
                return targetGraphic as Image;
            }
            set { target = value; }
        }

        /// <summary>As Unity: interactable, and every CanvasGroup above (up to one ignoring its parents) allows it.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.enabled && g.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A click from the pointer: ignored unless the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        string textValue = "";
        public string text { get { return textValue; } set { textValue = value ?? ""; } }
    }

    public class Slider : Selectable
    {
        float minValueField, maxValueField = 1f, valueField;
        RectTransform handle;

        /// <summary>The handle (a prefab's "Handle" child).</summary>
        public RectTransform handleRect { get { if (handle == null) handle = ScrollRect.Child(transform, "Handle"); return handle; } set { handle = value; } }

        public float minValue { get { return minValueField; } set { minValueField = value; Set(valueField); } }
        public float maxValue { get { return maxValueField; } set { maxValueField = value; Set(valueField); } }
        /// <summary>Kept within [minValue, maxValue].</summary>
        public float value { get { return valueField; } set { Set(value); } }

        void Set(float input) { valueField = Mathf.Clamp(input, Mathf.Min(minValueField, maxValueField), Mathf.Max(minValueField, maxValueField)); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        RectTransform contentValue, viewportValue;
        Vector2 position = new Vector2(0f, 1f);

        /// <summary>The scrolled view (a prefab's "Viewport" child), and the content under it.</summary>
        public RectTransform viewport { get { if (viewportValue == null) viewportValue = Child(transform, "Viewport"); return viewportValue; } set { viewportValue = value; } }
        public RectTransform content { get { if (contentValue == null) contentValue = Child(viewport, "Content"); return contentValue; } set { contentValue = value; } }

        public Vector2 normalizedPosition { get { return position; } set { position = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); } }
        public float verticalNormalizedPosition { get { return position.y; } set { normalizedPosition = new Vector2(position.x, value); } }

        /// <summary>A child RectTransform that a prefab of the control would carry.</summary>
        internal static RectTransform Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
    }
}
