using UnityEngine;
using System;
using MelriLor.PCubed;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;
using MelriLor.PCubed.Tasks;
using MelriLor.Core;

public class TIRPCubedDemo : MonoBehaviour
{
    public void OnGUI()
    {
        GUILayout.BeginVertical();
        if (GUILayout.Button("Login to PCubed"))
        {
            TIRPCubedManager.Instance.LoginToPCubed(null);
        }

        if (GUILayout.Button("Register for Push Notes"))
        {
            TIRPCubedManager.Instance.RegisterForPushNotifications();
        }

        GUILayout.Label("Connected to PCubed: " + (CoreObjectManager.ServerConnection.IsReady ? "Yes" : "No"));

        //Double checking to make sure we are connected. If we are connected, we should have a user at this point.
        UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
        if (userService != null && userService.CurrentUser != null)
        {
            GUILayout.Label("Current User ID: " + userService.CurrentUser.PCubedID);
        }

        GUILayout.EndVertical();
    }
}
