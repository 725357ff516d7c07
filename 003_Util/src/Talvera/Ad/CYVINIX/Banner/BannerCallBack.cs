/*
 * Byte-sized codes for banner callback events, from receipt and failure to interstitial close.
 */
namespace Talvera.Ad.CYVINIX.Banner
{
    public enum BannerCallBack : byte
    {
        OnReceive = 0,
        OnFailedToReceive = 1,
        OnExceedErrorLimit = 2,
        OnNeedConnection = 3,
        OnInterstitialClose = 4,
    }
}
