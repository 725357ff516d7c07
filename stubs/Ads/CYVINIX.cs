// Stand-in for the CYVINIX banner/interstitial ad SDK's Unity bridges (CYVINIXUnitySDK, CYVINIXBottom, CYVINIXRectangle1-3,
// CYVINIXInterstitial1-2): loading always succeeds, an interstitial shown is one finished and closed; results go by method
// name (GameObject.SendMessage) to the object named MessageObjName, as "<event> <location id>", in the next frame.
using UnityEngine;

// One banner slot; each derived class is its own slot with its own settings and state.
public class CYVINIXBanner<TSlot>
{
    public static string AdType, AndroidLocationID, Horizontal, Vertical, MessageObjName;
    public static int Width, Height;
    public static float Scale;
    public static int[] Margin;
    static bool inited;

    public static bool canCallCYVINIX() => inited;

    // The SDK is set up and loads a banner, which it shows (there is no screen to draw it on).
    public static void initCYVINIX()
    {
        inited = true;
        loadCYVINIX();
    }

    public static void loadCYVINIX() => CYVINIXMessages.Send(MessageObjName, "CYVINIXReceiveAd", AndroidLocationID);
    public static void showCYVINIX() { }
    public static void hideCYVINIX() { }
    public static void changeMarginCYVINIX(int[] margin) => Margin = margin;

    public static void finishCYVINIX() => inited = false;
}

public class CYVINIXUnitySDK : CYVINIXBanner<CYVINIXUnitySDK> { }
public class CYVINIXBottom : CYVINIXBanner<CYVINIXBottom> { }
public class CYVINIXRectangle1 : CYVINIXBanner<CYVINIXRectangle1> { }
public class CYVINIXRectangle2 : CYVINIXBanner<CYVINIXRectangle2> { }
public class CYVINIXRectangle3 : CYVINIXBanner<CYVINIXRectangle3> { }

// One interstitial slot.
public class CYVINIXInterstitial<TSlot>
{
    public static string AndroidInterLocationID, MessageObjName;
    public static byte BackgroundType, CloseButtonType;
    public static bool IsPercentage, IsPreventAccidentClick, IsInterstitialFullScreen;
    static bool inited, loaded;

    public static bool canCallCYVINIX() => inited;
    public static void initInterCYVINIX() => inited = true;

    public static void loadInterCYVINIX()
    {
        if (!inited || loaded) return;
        loaded = true;
        CYVINIXMessages.Send(MessageObjName, "CYVINIXReceiveAd", AndroidInterLocationID);
    }

    // Shows the loaded ad, which the player watches and closes.
    public static void showInterCYVINIX()
    {
        if (!loaded) return;
        loaded = false;
        CYVINIXMessages.Send(MessageObjName, "CYVINIXInterstitialClose", AndroidInterLocationID);
    }

    public static void dismissInterCYVINIX() { }

    public static void finishCYVINIX()
    {
        inited = false;
        loaded = false;
    }
}

public class CYVINIXInterstitial1 : CYVINIXInterstitial<CYVINIXInterstitial1> { }
public class CYVINIXInterstitial2 : CYVINIXInterstitial<CYVINIXInterstitial2> { }

static class CYVINIXMessages
{
    public static void Send(string objectName, string method, string locationId)
        => AdMessages.Send(() => GameObject.Find(objectName), method, $"{method} {locationId}");
}
