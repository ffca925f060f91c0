// Stand-in for the Unity engine: Canvas, CanvasGroup and CanvasScaler (state only, nothing is drawn).
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public enum DrivenTransformProperties { None = 0, Scale = 1 }

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // As the engine walks the groups from the object up: a disabled group counts for nothing,
        // a group that ignores its parents ends the walk.
        internal static bool Allow(Transform t, Func<CanvasGroup, bool> flag)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!flag(g)) return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }
}
