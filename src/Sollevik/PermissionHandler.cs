using System;
using UnityEngine;
using JsonFx;

namespace Sollevik
{
    /// <summary>
    /// Receives the device's permission replies. A check answers once with every result; a request
    /// answers once per permission, so its subscriber stays until DidFinishRequestPermission.
    /// </summary>
    public class PermissionHandler : MonoBehaviour
    {
        public static event Action<PermissionRequest[]> didHasPermissionEvent;
        public static event Action<PermissionRequest> didRequestPermissionEvent;

        public void DidHasPermission(string json)
        {
            if (didHasPermissionEvent == null) return;

            var callback = didHasPermissionEvent;
            didHasPermissionEvent = null;
            callback(JsonReader.Deserialize<PermissionRequest[]>(json));
        }

        public void DidRequestPermission(string json)
        {
            if (didRequestPermissionEvent == null) return;

            didRequestPermissionEvent(JsonReader.Deserialize<PermissionRequest>(json));
        }

        public void DidFinishRequestPermission(string message)
        {
            didRequestPermissionEvent = null;
        }
    }
}
