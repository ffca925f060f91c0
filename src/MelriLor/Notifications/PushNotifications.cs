/*
 * Registers this device's push token for the logged-in player. A coroutine first waits for the
 * service stack and an authenticated user, then waits for the server's reply. Only a successful
 * reply writes the flag to storage. A failure leaves the flag unset and clears the busy flag, so a
 * later call tries again.
 */
using System.Collections;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;

namespace MelriLor.Notifications
{
    /// <summary>
    /// Registers this device's push token with the server for the logged-in player, once one is
    /// logged in, and remembers that it did ("DEV_push_registered").
    /// </summary>
    public class PushNotifications : Singleton<PushNotifications>
    {
        private const string c_deviceRegisteredKey = "DEV_push_registered";

        private bool m_registering;

        public void RegisterDevice()
        {
            // While a registration is waiting or in flight, further calls do nothing, so only one
            // coroutine runs at a time.
            if (!m_registering)
            {
                StartCoroutine(DoRegisterDevice());
            }
        }

        private IEnumerator DoRegisterDevice()
        {
            m_registering = true;
            // The null check comes first so that GetService is never called before the service
            // manager exists.
            yield return new WaitUntil(() => CoreObjectManager.ServiceManager != null && CoreObjectManager.ServiceManager.GetService<UserService>().IsCurrentUserAuthenticated);

            bool? registered = null;
            CoreObjectManager.ServiceManager.GetService<DeviceService>().RegisterDevice(PushService.Token, success => registered = success);
            yield return new WaitUntil(() => registered.HasValue);

            if (registered.Value)
            {
                KeyValueStorage.SetValue(c_deviceRegisteredKey, true);
                KeyValueStorage.Flush();
            }
            m_registering = false;
        }
    }
}
