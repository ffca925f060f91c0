// Stand-in for the Unity engine: Canvas, CanvasGroup and CanvasScaler (state only, nothing is drawn).
using System;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public enum DrivenTransformProperties { None = 0, Scale = 1 }

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;

        // As the engine walks the groups from the object up: a disabled group counts for nothing.
        internal static bool Allow(Transform t, Func<CanvasGroup, bool> flag)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!flag(g)) return false;
                }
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
