/*
 * The small UI toolkit every screen builds with: named rects, texts, boxes, images and frames,
 * placing and filling, the game's loaded fonts and sprites by name, and the mod's colours.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LorbeRa.BetterUI
{
    internal static class Kit
    {
        internal static readonly Color Amber = new Color(0.93f, 0.65f, 0.25f, 1f);
        internal static readonly Color Gold = new Color(0.85f, 0.72f, 0.42f, 1f);
        internal static readonly Color Dark = new Color(0.05f, 0.07f, 0.08f, 0.9f);

        static Sprite left, right;

        internal static RectTransform Rect(string name, Transform parent)
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.localScale = Vector3.one;
            return rt;
        }

        internal static TextMeshProUGUI Text(Transform parent, string name, string text, string font, float size,
            Color color, TextAlignmentOptions align)
        {
            var t = Rect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            var asset = Font(font);
            if (asset != null) t.font = asset;
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.raycastTarget = false;
            return t;
        }

        internal static Image Box(Transform parent, string name, Color color, bool raycast = false)
        {
            var i = Rect(name, parent).gameObject.AddComponent<Image>();
            i.color = color;
            i.raycastTarget = raycast;
            return i;
        }

        internal static Image Img(Transform parent, string name, Sprite sprite, Color color, bool sliced = false, bool raycast = false)
        {
            var i = Box(parent, name, color, raycast);
            i.sprite = sprite;
            i.type = sliced ? Image.Type.Sliced : Image.Type.Simple;
            i.preserveAspect = !sliced && sprite != null;
            return i;
        }

        /// <summary>
        /// A sliced border of the named sprite; w is the line's thickness, so a thicker line is a
        /// smaller pixels-per-unit multiplier.
        /// </summary>
        internal static Image Frame(Transform parent, string name, Color color, float w = 1f, string sprite = "menubox_0")
        {
            var i = Img(parent, name, Sprite(sprite), color, true, false);
            i.pixelsPerUnitMultiplier = 1f / w;
            return i;
        }

        /// <summary>Stretches rt over its parent, inset on every side.</summary>
        internal static RectTransform Fill(RectTransform rt, float inset = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
            return rt;
        }

        internal static void Place(RectTransform rt, Vector2 anchor, Vector2 pos, Vector2 size)
            => Place(rt, anchor, pos, size, new Vector2(.5f, .5f));

        internal static void Place(RectTransform rt, Vector2 anchor, Vector2 pos, Vector2 size, Vector2 pivot)
        {
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
        }

        internal static void Clear(Transform t)
        {
            foreach (Transform child in t) Object.Destroy(child.gameObject);
        }

        internal static TMP_FontAsset Font(string name) =>
            Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(f => f.name == name);

        internal static Sprite Sprite(string name) =>
            Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == name);

        /// <summary>A white triangle pointing left or right, tinted by the image that shows it.</summary>
        internal static Sprite Triangle(bool pointLeft)
        {
            var cached = pointLeft ? left : right;
            if (cached != null) return cached;
            const int w = 11, h = 16;
            var tex = new Texture2D(w, h) { name = pointLeft ? "BetterUI_Left" : "BetterUI_Right" };
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // The tip is at mid height; each column is as tall as its distance from the tip.
                    int fromTip = pointLeft ? x : w - 1 - x;
                    bool inside = Mathf.Abs(y - (h - 1) / 2f) <= fromTip * (h / 2f) / (w - 1);
                    tex.SetPixel(x, y, inside ? Color.white : new Color(1, 1, 1, 0));
                }
            tex.Apply();
            var s = UnityEngine.Sprite.Create(tex, new UnityEngine.Rect(0, 0, w, h), new Vector2(.5f, .5f));
            if (pointLeft) left = s; else right = s;
            return s;
        }
    }
}
