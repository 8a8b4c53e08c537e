// Part of the stand-in for Unity's UI (UnityEngine.Canvas and UnityEngine.UI.CanvasScaler,
// GraphicRaycaster, RectMask2D). Nothing is drawn. A root screen-space canvas sizes its own
// RectTransform as Unity does: the screen divided by the scale factor (a 640x480 reference scaled with
// a 1280x960 screen gives 640x480), placed at the screen's centre and scaled by the factor, so its
// world space is screen pixels.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    // A MonoBehaviour here (a Behaviour in Unity) so the loop sends it Awake/OnEnable.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : MonoBehaviour
    {
        static readonly List<Canvas> all = new List<Canvas>();
        RenderMode mode = RenderMode.ScreenSpaceOverlay;
        float factor = 1f;

        public RenderMode renderMode { get => mode; set { mode = value; Fit(); } }
        public int sortingOrder;
        bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }

        void Awake() { Fit(); }
        void OnEnable() { if (!all.Contains(this)) all.Add(this); Fit(); }
        void OnDisable() { all.Remove(this); }
        void Update() { Fit(); }

        // Lays out every canvas now: sizes the root canvases and applies the content size fitters.
        public static void ForceUpdateCanvases()
        {
            all.RemoveAll(c => c == null);
            foreach (var c in all.ToArray()) { c.Fit(); LayoutRebuilder.ForceRebuildLayoutImmediate(c.transform as RectTransform); }
        }

        internal void Fit()
        {
            if (mode == RenderMode.WorldSpace || !isRootCanvas) return;
            var rt = transform as RectTransform;
            if (rt == null) return;
            var scaler = GetComponent<CanvasScaler>();
            if (scaler != null && scaler.enabled) factor = scaler.Factor();
            float s = factor > 0f ? factor : 1f, w = Screen.width, h = Screen.height;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            rt.localScale = new Vector3(s, s, s);
            rt.position = new Vector3(w / 2f, h / 2f, 0f);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        ScaleMode mode = ScaleMode.ConstantPixelSize;
        Vector2 reference = new Vector2(800f, 600f);
        float matchValue, factor = 1f;

        public ScaleMode uiScaleMode { get => mode; set { mode = value; Apply(); } }
        public Vector2 referenceResolution { get => reference; set { reference = value; Apply(); } }
        public float matchWidthOrHeight { get => matchValue; set { matchValue = value; Apply(); } }
        public float scaleFactor { get => factor; set { factor = Mathf.Max(0.01f, value); Apply(); } }

        protected override void OnEnable() => Apply();
        protected override void OnDisable() => Apply();

        void Apply() { var c = GetComponent<Canvas>(); if (c != null) c.Fit(); }

        // The canvas scale Unity's CanvasScaler would give for the current screen (matching width or height).
        internal float Factor()
        {
            if (mode != ScaleMode.ScaleWithScreenSize) return factor;
            float sw = Screen.width / reference.x, sh = Screen.height / reference.y;
            return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(sw, 2f), Mathf.Log(sh, 2f), matchValue));
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }

    // Clips its children to its rect; nothing is drawn, so it only exists.
    public class RectMask2D : UIBehaviour { }
}
