/*
 * Lets legacy Animation clips drive a UI Graphic. Each LateUpdate compares the animated properties
 * with the values seen on the last frame and marks the Graphic's vertices dirty when they changed,
 * so the change is redrawn. Colour is checked for every Graphic, then fill amount for an Image or
 * the UV rect for a RawImage; Text gets no extra check. Nothing is tracked unless an Animation
 * exists on this object or a parent at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class LegacyAnimationUI : MonoBehaviour
{
    Color m_colour;
    /// <summary>
    /// Last values seen; they start at defaults, so the first frame marks the graphic dirty if its
    /// values differ from zero.
    /// </summary>
    float m_fillAmount;
    Rect m_uvrect;

    Graphic Graphic { get; set; }
    Text Text { get; set; }
    Image Image { get; set; }
    RawImage RawImage { get; set; }

    void Awake()
    {
        // Without an Animation in the parents, Graphic stays null and LateUpdate does nothing.
        if (GetComponentInParent<Animation>())
        {
            Graphic = GetComponent<Graphic>();
            // At most one of these casts is non-null, and that one picks the branch in LateUpdate.
            Text = Graphic as Text;
            Image = Graphic as Image;
            RawImage = Graphic as RawImage;
        }
    }

    void LateUpdate()
    {
        // Flags gathered across the checks so each SetDirty call is made at most once per frame.
        var materialDirty = false;
        var verticesDirty = false;

        if (Graphic != null)
        {
            CheckGraphicProperties(ref materialDirty, ref verticesDirty);

            if (Text != null)
            {
                CheckTextProperties(ref materialDirty, ref verticesDirty);
            }
            else if (Image != null)
            {
                CheckImageProperties(ref materialDirty, ref verticesDirty);
            }
            else if (RawImage != null)
            {
                CheckRawImageProperties(ref materialDirty, ref verticesDirty);
            }

            if (materialDirty)
            {
                Graphic.SetMaterialDirty();
            }

            if (verticesDirty)
            {
                Graphic.SetVerticesDirty();
            }
        }
    }

    void CheckGraphicProperties(ref bool materialDirty, ref bool verticesDirty)
    {
        if (Graphic.color != m_colour)
        {
            m_colour = Graphic.color;

            //vert because the colour is stored in the vertices
            verticesDirty = true;
        }
    }

    void CheckTextProperties(ref bool materialDirty, ref bool verticesDirty)
    {
        //does nothing in this asset
    }

    void CheckImageProperties(ref bool materialDirty, ref bool verticesDirty)
    {
        if(Image.fillAmount != m_fillAmount)
        {
            m_fillAmount = Image.fillAmount;

            //vert because the animation is changing the mesh we are using
            verticesDirty = true;
        }
    }

    void CheckRawImageProperties(ref bool materialDirty, ref bool verticesDirty)
    {
        if (RawImage.uvRect != m_uvrect)
        {
            m_uvrect = RawImage.uvRect;

            //vert because we are changing the mesh we are using
            verticesDirty = true;
        }
    }
}
