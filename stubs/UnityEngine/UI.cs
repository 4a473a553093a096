// Stand-in for the Unity engine: UnityEngine.UI, UnityEngine.EventSystems and UnityEngine.Events.
// UI components hold their values and change state as Unity's do; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void Start() { }
    }

    /// <summary>The host puts its pointer on a UI object (pointerOver) and selects what it clicks; arrow keys move the selection's value.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject pointerOver;
        public GameObject currentSelectedGameObject { get; private set; }

        protected override void Awake() => current = this;

        public bool IsPointerOverGameObject() => pointerOver && pointerOver.activeInHierarchy;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void Update()
        {
            if (!currentSelectedGameObject || !currentSelectedGameObject.activeInHierarchy) return;
            MoveDirection dir = Input.GetKeyDown(KeyCode.LeftArrow) ? MoveDirection.Left : Input.GetKeyDown(KeyCode.RightArrow) ? MoveDirection.Right : MoveDirection.None;
            if (dir == MoveDirection.None) return;
            foreach (var handler in currentSelectedGameObject.GetComponents<IMoveHandler>())
            {
                handler.OnMove(new AxisEventData(this) { moveDir = dir });
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        /// <summary>
        /// The body is empty, so nothing is cleared, whereas Unity's VertexHelper.Clear empties the
        /// vertex and index lists.
        /// </summary>
        public void Clear() { }
    }

    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize = 14;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        protected bool IsInteractable()
        {
            foreach (var group in GetComponentsInParent())
            {
                if (!group.interactable) return false;
            }
            return interactable;
        }

        List<CanvasGroup> GetComponentsInParent()
        {
            var list = new List<CanvasGroup>();
            for (var t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<CanvasGroup>());
            return list;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// A plain field with no change event, whereas setting Unity's Toggle.isOn raises
        /// onValueChanged.
        /// </summary>
        public bool isOn;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    /// <summary>Moves by a tenth of its range for each Left or Right while selected, as Unity's keyboard navigation does.</summary>
    public class Slider : Selectable, IMoveHandler
    {
        public float minValue = 0f;
        public float maxValue = 1f;
        [SerializeField] float m_Value;

        public float value
        {
            get => m_Value;
            // The value is only clamped to the range here, whereas Unity's Slider also rounds when
            // wholeNumbers is set and raises onValueChanged on each change.
            set => m_Value = value < minValue ? minValue : value > maxValue ? maxValue : value;
        }

        public void OnMove(AxisEventData eventData)
        {
            if (!IsInteractable()) return;
            float step = (maxValue - minValue) * 0.1f;
            // Rounding to four decimals is this stub's own step, which Unity does not do; with the
            // range 0 to 1, a value of 0.3 moved Left gives 0.2 rather than a float just off it.
            if (eventData.moveDir == MoveDirection.Left) value = (float)System.Math.Round(value - step, 4);
            else if (eventData.moveDir == MoveDirection.Right) value = (float)System.Math.Round(value + step, 4);
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// The body is empty, so no layout is recomputed, whereas Unity's call rebuilds the layout
        /// under the given root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
