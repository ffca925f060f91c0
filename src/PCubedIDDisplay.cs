/*
 * Formats the PCubedID into TextFormat each time the object is enabled, using XXXX when the
 * manager instance is null.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PCubedIDDisplay : MonoBehaviour
{
    public string TextFormat;

    void OnEnable()
    {
        Refresh();
    }

    private void Refresh()
    {
        Text text = GetComponent<Text>();
        if (TIRPCubedManager.Instance == null)
        {
            text.text = string.Format (TextFormat, "XXXX");
        }
        else
        {
            text.text = string.Format(TextFormat, TIRPCubedManager.Instance.PCubedID);
        }
    }
}
