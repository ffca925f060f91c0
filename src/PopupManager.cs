/*
 * Finds a popup in the assigned list by GameObject name, returning the first match or null. Null
 * entries are logged with their index and skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

public class PopupManager : SingletonInstance<PopupManager>
{
    public List<Popup> Popups = new List<Popup>();

    public Popup Get(string name)
    {
        for (int i = 0; i < Popups.Count; i++)
        {
            if (Popups[i] != null)
            {
                // A linear scan, so with duplicate names the earliest entry wins.
                if (Popups[i].name == name)
                {
                    return Popups[i];
                }
            }
            else
            {
                Log.Error("Missing pop at index " + i, this.gameObject);
            }
        }

        return null;
    }
}
