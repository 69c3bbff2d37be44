// Stands in for Unity's uGUI package: UnityEngine.UI (Button, Image, Slider, Toggle, ScrollRect, Scrollbar, RectMask2D,
// LayoutRebuilder) and UnityEngine.EventSystems (UIBehaviour, pointer handlers). Plain components that hold their values
// and run their listeners; there is no layout or rendering.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class AbstractEventData { }
    public class BaseEventData : AbstractEventData { }
    public class PointerEventData : BaseEventData { }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { }

    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float _fillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        [field: NonSerialized] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        [field: NonSerialized] public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        float _max = 1f, _value;
        public float maxValue { get => _max; set { _max = value; Set(_value); } }
        public float value { get => _value; set => Set(value); }

        void Set(float input)
        {
            // The lower bound is always 0 here; Unity clamps to minValue and maxValue and rounds
            // when wholeNumbers is set.
            float v = Mathf.Clamp(input, 0f, _max);
            if (v == _value) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();

        bool _isOn;
        public bool isOn
        {
            get => _isOn;
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Scrollbar : Selectable
    {
        float _size = 0.2f;
        public float size { get => _size; set => _size = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        public Scrollbar verticalScrollbar { get; set; }
        /// <summary>
        /// Unity's ScrollRect moves its content and updates its scrollbars in LateUpdate; here
        /// LateUpdate and Rebuild do nothing.
        /// </summary>
        protected virtual void LateUpdate() { }
        public virtual void Rebuild(CanvasUpdate executing) { }
    }

    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    public static class LayoutRebuilder
    {
        // No layout engine here: sizes are whatever the RectTransforms hold.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
