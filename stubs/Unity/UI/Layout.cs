// Part of the stand-in for Unity's UI package (UnityEngine.UI.ContentSizeFitter, LayoutRebuilder):
// a fitter sizes its rect to the preferred size of the Text or TextMeshPro text on the same object,
// when a layout is rebuilt (LayoutRebuilder, Canvas.ForceUpdateCanvases) and at the end of each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode verticalFit = FitMode.Unconstrained;

        protected override void OnEnable() => SetLayout();
        protected virtual void LateUpdate() => SetLayout();

        // Applies the fit now: the height, wrapped at the rect's width.
        internal void SetLayout()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            if (verticalFit != FitMode.Unconstrained)
            {
                float h = PreferredHeight();
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y + h - rt.rect.height);
            }
        }

        float PreferredHeight()
        {
            var tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null && tmp.enabled) return tmp.preferredHeight;
            var text = GetComponent<Text>();
            if (text != null && text.enabled) return text.preferredHeight;
            return 0f;
        }
    }

    public static class LayoutRebuilder
    {
        // Applies every active fitter under the rect, deepest first.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var fitters = layoutRoot.GetComponentsInChildren<ContentSizeFitter>(false);
            for (int i = fitters.Length - 1; i >= 0; i--) if (fitters[i].enabled) fitters[i].SetLayout();
        }
    }
}
