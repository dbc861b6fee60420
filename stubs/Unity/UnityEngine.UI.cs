// Stand-in for Unity's UI (UnityEngine.UI) and its event interfaces (UnityEngine.EventSystems): graphics,
// buttons, layout components as data, and a plain layout pass (stacks, grids, fitters) run on rebuild.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, disabledColor;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        /// <summary>
        /// All three colors are white in this stub; Unity's default block has a grey highlighted
        /// color and a half-transparent grey disabled color.
        /// </summary>
        public ColorBlock colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, disabledColor = Color.white };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable { }
    public class RectMask2D : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth = true, childControlHeight = true, childForceExpandWidth = true, childForceExpandHeight = true;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1;
        public int layoutPriority = 1;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    /// <summary>A plain layout pass: stacks and grids place their children, fitters take their preferred size.</summary>
    public static class LayoutRebuilder
    {
        static readonly List<RectTransform> marked = new List<RectTransform>();

        public static void MarkLayoutForRebuild(RectTransform rt) { if (!marked.Contains(rt)) marked.Add(rt); }

        public static void ForceRebuildLayoutImmediate(RectTransform rt) => Run(rt);

        /// <summary>At the end of a frame every layout under an active root is laid out again, as the engine does for
        /// the layouts that changed.</summary>
        internal static void RebuildMarked()
        {
            marked.Clear();
            foreach (var root in Object.all.OfType<GameObject>().Where(g => g.transform.parent == null && g.activeSelf).ToList())
                Run((RectTransform)root.transform);
        }

        static void Run(RectTransform rt)
        {
            var fit = rt.GetComponent<ContentSizeFitter>();
            if (fit != null)
            {
                // MinSize is ignored here, so only PreferredSize changes the size; in Unity,
                // MinSize sizes the rect to its minimum size.
                if (fit.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Preferred(rt, 0));
                if (fit.verticalFit == ContentSizeFitter.FitMode.PreferredSize) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Preferred(rt, 1));
            }
            var group = rt.GetComponent<LayoutGroup>();
            if (group is HorizontalOrVerticalLayoutGroup stack && stack.enabled) Stack(rt, stack);
            else if (group is GridLayoutGroup grid && grid.enabled) Grid(rt, grid);
            foreach (Transform child in rt) if (child.gameObject.activeSelf) Run((RectTransform)child);
        }

        static List<RectTransform> Children(RectTransform rt) => rt.kids.Where(k => k.gameObject.activeSelf &&
            (k.GetComponent<LayoutElement>() == null || !k.GetComponent<LayoutElement>().ignoreLayout)).Cast<RectTransform>().ToList();

        static float Size(RectTransform rt, int axis) => axis == 0 ? rt.rect.width : rt.rect.height;

        static float Padding(LayoutGroup g, int axis) => axis == 0 ? g.padding.left + g.padding.right : g.padding.top + g.padding.bottom;

        internal static float Preferred(RectTransform rt, int axis)
        {
            var le = rt.GetComponent<LayoutElement>();
            var min = le == null ? -1 : axis == 0 ? le.minWidth : le.minHeight;
            var set = le == null ? -1 : axis == 0 ? le.preferredWidth : le.preferredHeight;
            if (set >= 0) return Mathf.Max(set, min);
            float size;
            var group = rt.GetComponent<LayoutGroup>();
            var kids = Children(rt);
            if (group is HorizontalOrVerticalLayoutGroup s)
            {
                bool along = s is HorizontalLayoutGroup == (axis == 0);
                var sizes = kids.Select(k => ChildSize(s, k, axis)).ToList();
                size = Padding(s, axis) + (along ? sizes.Sum() + s.spacing * Mathf.Max(0, kids.Count - 1) : sizes.DefaultIfEmpty(0).Max());
            }
            else if (group is GridLayoutGroup g)
            {
                int cols = Columns(rt, g), lines = axis == 0 ? Mathf.Min(cols, kids.Count) : Mathf.CeilToInt(kids.Count / (float)cols);
                size = Padding(g, axis) + (axis == 0 ? lines * g.cellSize.x + Mathf.Max(0, lines - 1) * g.spacing.x
                    : lines * g.cellSize.y + Mathf.Max(0, lines - 1) * g.spacing.y);
            }
            else if (rt.GetComponent<TMPro.TextMeshProUGUI>() is TMPro.TextMeshProUGUI text) size = TextSize(text, rt, axis);
            else size = Size(rt, axis);
            return Mathf.Max(size, min);
        }

        // A rough measure with no font engine: half the font size a character, 1.2 times it a line.
        static float TextSize(TMPro.TextMeshProUGUI t, RectTransform rt, int axis)
        {
            var plain = System.Text.RegularExpressions.Regex.Replace(t.text ?? "", "<[^>]*>", "");
            var lines = plain.Split('\n');
            var width = lines.Max(l => l.Length) * t.fontSize * .5f + t.margin.x + t.margin.z;
            if (axis == 0) return width;
            int count = 0;
            foreach (var l in lines)
                count += t.enableWordWrapping && rt.rect.width > 1 ? Mathf.Max(1, Mathf.CeilToInt(l.Length * t.fontSize * .5f / (rt.rect.width - t.margin.x - t.margin.z))) : 1;
            return count * t.fontSize * 1.2f;
        }

        static float ChildSize(HorizontalOrVerticalLayoutGroup s, RectTransform k, int axis) =>
            (axis == 0 ? s.childControlWidth : s.childControlHeight) ? Preferred(k, axis) : Size(k, axis);

        /// <summary>
        /// FixedRowCount is treated like Flexible here; in Unity it fixes the number of rows.
        /// </summary>
        static int Columns(RectTransform rt, GridLayoutGroup g) => g.constraint == GridLayoutGroup.Constraint.FixedColumnCount
            ? Mathf.Max(1, g.constraintCount)
            : Mathf.Max(1, Mathf.FloorToInt((rt.rect.width - Padding(g, 0) + g.spacing.x) / (g.cellSize.x + g.spacing.x)));

        static void Put(RectTransform k, float x, float y, float w, float h)
        {
            k.anchorMin = k.anchorMax = new Vector2(0, 1);
            k.sizeDelta = new Vector2(w, h);
            k.anchoredPosition = new Vector2(x + w * k.pivot.x, -y - h * (1 - k.pivot.y));
        }

        static void Stack(RectTransform rt, HorizontalOrVerticalLayoutGroup s)
        {
            bool vertical = s is VerticalLayoutGroup;
            var kids = Children(rt);
            float width = rt.rect.width - Padding(s, 0), height = rt.rect.height - Padding(s, 1);
            float ax = (int)s.childAlignment % 3 * .5f, ay = (int)s.childAlignment / 3 * .5f;
            var sizes = kids.Select(k =>
            {
                // Force expand along the stack's own axis is ignored here; in Unity it shares the
                // spare space among the children.
                float w = s.childControlWidth ? (s.childForceExpandWidth && vertical ? width : Mathf.Min(Preferred(k, 0), vertical ? width : float.MaxValue)) : k.rect.width;
                float h = s.childControlHeight ? (s.childForceExpandHeight && !vertical ? height : Preferred(k, 1)) : k.rect.height;
                return new Vector2(w, h);
            }).ToList();
            float total = sizes.Sum(z => vertical ? z.y : z.x) + s.spacing * Mathf.Max(0, kids.Count - 1);
            float at = (vertical ? s.padding.top + (height - total) * ay : s.padding.left + (width - total) * ax);
            if (vertical && total > height || !vertical && total > width) at = vertical ? s.padding.top : s.padding.left;
            for (int i = 0; i < kids.Count; i++)
            {
                var z = sizes[i];
                if (vertical) { Put(kids[i], s.padding.left + (width - z.x) * ax, at, z.x, z.y); at += z.y + s.spacing; }
                else { Put(kids[i], at, s.padding.top + (height - z.y) * ay, z.x, z.y); at += z.x + s.spacing; }
            }
        }

        static void Grid(RectTransform rt, GridLayoutGroup g)
        {
            var kids = Children(rt);
            int cols = Columns(rt, g);
            // childAlignment and the start corner are not applied; cells always start at the top
            // left and fill rows, while Unity offsets the block of cells by the alignment.
            for (int i = 0; i < kids.Count; i++)
                Put(kids[i], g.padding.left + i % cols * (g.cellSize.x + g.spacing.x), g.padding.top + i / cols * (g.cellSize.y + g.spacing.y),
                    g.cellSize.x, g.cellSize.y);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// No event system sends these in this stub; Unity calls the handlers when the pointer enters
    /// or leaves.
    /// </summary>
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}
