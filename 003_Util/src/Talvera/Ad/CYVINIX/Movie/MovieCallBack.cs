/*
 * Byte-sized codes for movie callback events: load, show, failure, completion, close and expiry.
 */
namespace Talvera.Ad.CYVINIX.Movie
{
    public enum MovieCallBack : byte
    {
        onReceive = 0,
        onFailedToLoad = 1,
        onFailedToShow = 2,
        onFail = 3,
        onComplete = 4,
        onClose = 5,
        onExpired = 6,
        onLoadStart = 7,
        onLoadResult = 8,
    }
}
