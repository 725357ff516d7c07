// Stand-in for the SocialConnector plug-in (the device's share sheet): prints what would be shared through
// EngineHost.Output; in the next frame the app goes to the background, the post is sent, the result goes to Callback,
// and the app comes back (OnApplicationPause true, then false).
using System;
using UnityEngine;

public static class SocialConnector
{
    public enum ServiceType { Twitter }

    public static Action<bool, ServiceType, string> Callback;

    public static void PostMessage(ServiceType type, string message, string url, string imagePath)
    {
        EngineHost.Output($"[Share: {type}] {message}{(string.IsNullOrEmpty(url) ? "" : " " + url)}{(string.IsNullOrEmpty(imagePath) ? "" : " (image: " + imagePath + ")")}");
        EngineHost.AddFrameCallback(() =>
        {
            EngineHost.SendApplicationPause(true);
            Callback?.Invoke(true, type, type.ToString());
            EngineHost.SendApplicationPause(false);
            return false;
        });
    }
}
