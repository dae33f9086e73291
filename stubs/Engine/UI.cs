// Stand-in for Unity's UI components (UnityEngine.UI): Graphic/MaskableGraphic (colour, RectTransform), Image (sprite,
// fill amount, native size), Text, Selectable/Button/Toggle/Slider, InputField, ScrollRect and GridLayoutGroup. Nothing
// is drawn; the components keep their state.
using System;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        // A UI graphic lives on a RectTransform: the object's Transform becomes one when the graphic wakes or is first asked.
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        protected void Awake()
        {
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
        }

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }

        // The sprite's pixel size, scaled by the canvas's 100 reference pixels per unit over the sprite's own.
        public override void SetNativeSize()
        {
            if (sprite == null) return;
            float scale = 100f / sprite.pixelsPerUnit;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width * scale, sprite.rect.height * scale);
        }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class Slider : Selectable
    {
        float current, min, max = 1f;

        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public float value { get => current; set => current = Mathf.Clamp(value, min, max); }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        public bool shouldHideMobileInput { get; set; }
    }

    public class ScrollRect : MonoBehaviour { }

    public abstract class LayoutGroup : MonoBehaviour { }

    public class GridLayoutGroup : LayoutGroup { }
}
