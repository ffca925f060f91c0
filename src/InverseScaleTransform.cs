/*
 * Cancels the scaling applied by the Canvas so this object keeps a fixed size, in edit mode as
 * well as play mode. With a CanvasScaler it divides the reference size by the screen size,
 * blending width and height by matchWidthOrHeight; without one it inverts the canvas localScale on
 * each axis. It recomputes on enable and whenever the canvas transform reports a change, and
 * registers the scale as driven so the inspector shows it as controlled.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class InverseScaleTransform : MonoBehaviour
{
    public RectTransform Canvas;
    private DrivenRectTransformTracker DrivenRectTransformTracker;

    void OnEnable()
    {
        UpdateScale();
    }

    void OnDisable()
    {
        DrivenRectTransformTracker.Clear();
    }

    void Update()
    {
        if ((Canvas != null) && (Canvas.hasChanged))
        {
            UpdateScale();
        }
    }

    void UpdateScale()
    {
        // Releasing earlier driven properties first keeps the tracker from holding a stale
        // registration when no Canvas is set.
        DrivenRectTransformTracker.Clear();

        if (Canvas != null)
        {
            var scaler = Canvas.gameObject.GetComponent<CanvasScaler>();
            if (scaler != null)
            {
                float widthWeight = 1 - scaler.matchWidthOrHeight;
                float scaleFactor = widthWeight * scaler.referenceResolution.x +
                    scaler.matchWidthOrHeight * scaler.referenceResolution.y;
                float actualFactor = widthWeight * Screen.width + 
                    scaler.matchWidthOrHeight * Screen.height;
                // With a 1080x1920 reference, matchWidthOrHeight 0 and a 540 px wide screen, the
                // scale is 1080 / 540 = 2.
                float scale = scaleFactor / actualFactor;
                
                this.transform.localScale = new Vector3(scale, scale, scale);
            }
            else
            {
                Vector3 scale = Canvas.localScale;
                // An axis of zero stays zero instead of dividing by zero.
                scale.x = (scale.x != 0) ? (1 / scale.x) : 0;
                scale.y = (scale.y != 0) ? (1 / scale.y) : 0;
                scale.z = (scale.z != 0) ? (1 / scale.z) : 0;
                this.transform.localScale = scale;
            }

            var rtTransform = this.transform as RectTransform;
            if (rtTransform != null)
            {
                DrivenRectTransformTracker.Add(this.gameObject, rtTransform, DrivenTransformProperties.Scale);
            }
        }
    }
}
