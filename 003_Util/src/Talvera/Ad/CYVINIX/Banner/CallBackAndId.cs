/*
 * Immutable pairing of a banner callback type with a string ID, both fixed at construction.
 */
namespace Talvera.Ad.CYVINIX.Banner
{
    /// <summary>
    /// コールバックタイプとID用の構造体
    /// </summary>
    public struct CallBackAndId
    {
        public readonly BannerCallBack Type;
        public readonly string ID;
        public CallBackAndId(BannerCallBack type, string id)
        {
            Type = type;
            ID = id;
        }
    }
}
