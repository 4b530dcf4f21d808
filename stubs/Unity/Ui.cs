// Stand-in for the Unity engine (UI - Graphic, Image, Text, Selectable, Button, Toggle, InputField, CanvasGroup, layout).
using System;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>Groups its children: alpha multiplies theirs, interactable/blocksRaycasts apply to them.</summary>
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return m_BlocksRaycasts; }

        /// <summary>The product of the enabled groups' alpha from t up to a group that ignores its parents.</summary>
        internal static float GroupAlpha(Transform t)
        {
            float a = 1f;
            for (; (object)t != null; t = t.m_Parent)
            {
                CanvasGroup g = t.m_GameObject.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                a *= g.m_Alpha;
                if (g.m_IgnoreParentGroups) break;
            }
            return a;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>Whether a raycast at sp may hit this graphic: every ICanvasRaycastFilter on it and its parents must agree
        /// (a CanvasGroup through blocksRaycasts, up to a group that ignores its parents).</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Unlike Unity, the graphic's own isActiveAndEnabled is not checked first, so a
            // disabled graphic still passes when its filters allow.
            bool ignoreParentGroups = false;
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                foreach (Component c in t.m_GameObject.m_Components.ToArray())
                {
                    if (!(c is ICanvasRaycastFilter filter)) continue;
                    if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                    bool valid = true;
                    if (c is CanvasGroup group)
                    {
                        if (!ignoreParentGroups) valid = filter.IsRaycastLocationValid(sp, eventCamera);
                        ignoreParentGroups |= group.ignoreParentGroups;
                    }
                    else valid = filter.IsRaycastLocationValid(sp, eventCamera);
                    if (!valid) return false;
                }
            }
            return true;
        }

        /// <summary>What is visible, for Host.Dump.</summary>
        internal virtual string Describe()
        {
            return GetType().Name + "(a=" + Alpha() + ")";
        }

        internal string Alpha()
        {
            return (m_Color.a * CanvasGroup.GroupAlpha(transform)).ToString("0.##", CultureInfo.InvariantCulture);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>
    /// Image does not implement ICanvasRaycastFilter here, unlike Unity, so
    /// alphaHitTestMinimumThreshold is stored but never tested by Raycast.
    /// </summary>
    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public float alphaHitTestMinimumThreshold { get { return m_AlphaHitTestMinimumThreshold; } set { m_AlphaHitTestMinimumThreshold = value; } }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (m_Sprite != null && rectTransform != null) rectTransform.sizeDelta = m_Sprite.rect.size;
        }

        internal override string Describe()
        {
            string fill = m_FillAmount < 1f ? " fill=" + m_FillAmount.ToString("0.##", CultureInfo.InvariantCulture) : "";
            return "Image(" + (m_Sprite != null ? m_Sprite.name : "none") + " a=" + Alpha() + fill + ")";
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        internal override string Describe()
        {
            return "Text(\"" + m_Text.Replace("\n", "\\n") + "\" a=" + Alpha() + ")";
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        /// <summary>interactable, and no enclosing CanvasGroup (up to one that ignores its parents) forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                CanvasGroup g = t.m_GameObject.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        /// <summary>
        /// Both handlers are empty here; Unity's Selectable uses pointer down and up to select the
        /// object and update its transition state.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here, while Unity's Button acts on the left button only.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        /// <summary>Setting a new value raises onValueChanged.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button toggles here, unlike Unity's left-button-only check, and there is
            // no ToggleGroup to keep one toggle of a group on.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        /// <summary>
        /// Setting text raises no event here; Unity's InputField raises onValueChanged when its
        /// text is set.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    /// <summary>Lays its active children out in cells from the top left, row by row (as many columns as fit).</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        /// <summary>
        /// Unity's GridLayoutGroup also has padding, child alignment, a start corner and column or
        /// row constraints; none exist here, so cells always start flush at the top left.
        /// </summary>
        internal void Layout()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            Vector2 size = rt.sizeDelta, pivot = rt.pivot;
            int columns = Math.Max(1, (int)((size.x + m_Spacing.x) / (m_CellSize.x + m_Spacing.x)));
            int i = 0;
            foreach (Transform child in rt.m_Children)
            {
                var c = child as RectTransform;
                if (c == null || !c.m_GameObject.m_Active) continue;
                int col = i % columns, row = i / columns;
                i++;
                c.sizeDelta = m_CellSize;
                float left = -pivot.x * size.x + col * (m_CellSize.x + m_Spacing.x);
                float top = (1 - pivot.y) * size.y - row * (m_CellSize.y + m_Spacing.y);
                c.anchoredPosition = new Vector2(left + c.pivot.x * m_CellSize.x, top - (1 - c.pivot.y) * m_CellSize.y);
            }
        }
    }

    /// <summary>Scale with screen size: each frame its canvas gets the scale 2^lerp(log2(screen width / reference width),
    /// log2(screen height / reference height), matchWidthOrHeight), the size screen / scale, and the screen's centre.</summary>
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] float m_MatchWidthOrHeight;

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        /// <summary>
        /// This always scales with screen size, unlike Unity, whose CanvasScaler defaults to a
        /// constant pixel size.
        /// </summary>
        void Update()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            double logWidth = Math.Log2(Screen.width / m_ReferenceResolution.x), logHeight = Math.Log2(Screen.height / m_ReferenceResolution.y);
            float scale = (float)Math.Pow(2, logWidth + (logHeight - logWidth) * m_MatchWidthOrHeight);
            rt.localScale = new Vector3(scale, scale, scale);
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
    }
}
