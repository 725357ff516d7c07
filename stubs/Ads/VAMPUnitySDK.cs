// Stand-in for the VAMP movie-ad SDK's Unity bridge: loading always succeeds and showing plays a finished ad that closes;
// the SDK's results reach the object given to initVAMP by method name (GameObject.SendMessage) in the next frame.
using System;
using UnityEngine;

public static class VAMPUnitySDK
{
    static GameObject receiver;
    static string placement;
    static bool loading, ready;

    public static void setDebugMode(bool enable) { }

    public static void initVAMP(GameObject obj, string placementId)
    {
        receiver = obj;
        placement = placementId;
        loading = ready = false;
    }

    public static bool isReady() => ready;

    public static void load()
    {
        if (loading || ready) return;
        loading = true;
        AdMessages.Send(() => receiver, "VAMPLoadStart", $"{placement},StandIn");
        AdMessages.Send(() => receiver, "VAMPLoadResult", $"{placement},true,StandIn,", () => { loading = false; ready = true; });
        AdMessages.Send(() => receiver, "VAMPDidReceive", $"{placement},StandIn");
    }

    public static void show()
    {
        if (!ready)
        {
            AdMessages.Send(() => receiver, "VAMPDidFailToShow", $"NotLoaded,{placement}");
            return;
        }
        ready = false;
        AdMessages.Send(() => receiver, "VAMPDidComplete", $"{placement},StandIn");
        AdMessages.Send(() => receiver, "VAMPDidClose", $"{placement},StandIn");
    }
}

// Delivers an ad SDK's callback the next frame, as the native side answers later: runs `before`, then sends `method`
// with `arg` to the receiver (if it is still alive).
static class AdMessages
{
    public static void Send(Func<GameObject> receiver, string method, string arg, Action before = null)
    {
        EngineHost.AddFrameCallback(() =>
        {
            before?.Invoke();
            var target = receiver();
            if (target) target.SendMessage(method, arg);
            return false;
        });
    }
}
