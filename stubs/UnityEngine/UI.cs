// Stand-in for the Unity engine's UI, event system and events: Graphic, Image, RawImage, Text,
// Selectable, Button, Slider, ScrollRect, PointerEventData, the pointer and drag handler
// interfaces, UnityAction and UnityEvent. The host plays the event system's part.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> _Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _Calls.Add(call);

        public void Invoke()
        {
            foreach (var call in _Calls.ToArray()) call();
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy._Calls = new List<UnityAction>(_Calls);
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public GameObject pointerPress;
        public GameObject lastPress;
        public GameObject pointerEnter;
        public Vector2 position;
        public Vector2 pressPosition;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 40;

        /// <summary>The height the text needs when wrapped to its rect's width, a line a font size.</summary>
        public float preferredHeight
        {
            get
            {
                // Estimates characters per line as the rect width over half the font size (width
                // 100, size 40 gives 5), not from glyph metrics as Unity does; a 12-character line
                // then counts as 3 lines, 144 units high.
                var perLine = Math.Max(1, (int)((rectTransform?.rect.width ?? 100f) / (fontSize * 0.5f)));
                var lines = 0;
                foreach (var line in text.Split('\n')) lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
                return lines * fontSize * 1.2f;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>onClick runs when the button is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public float value;
    }

    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;

        /// <summary>
        /// Empty drag handlers: the content never moves, unlike Unity's ScrollRect.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
