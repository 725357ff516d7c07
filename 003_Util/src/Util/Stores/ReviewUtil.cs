/*
 * Opens the store details page for this app, built from Application.identifier, through
 * Application.OpenURL.
 */
using UnityEngine;
namespace Util.Stores
{
    public static class ReviewUtil
    {
        /// <summary>
        /// レビューを開く
        /// </summary>
        /// <param name="iosId">iosのappStoreId</param>
        public static void OpenReview( int iosId )
        {
            var url = string.Format("market://details?id={0}", Application.identifier);
            Application.OpenURL( url );
        }
    }
}
