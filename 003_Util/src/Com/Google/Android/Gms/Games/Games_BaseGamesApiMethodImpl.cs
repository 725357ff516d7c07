/*
 * Wraps the Java Games$BaseGamesApiMethodImpl class for C#, either adopting an existing native
 * pointer or creating a new Java instance.
 */
namespace Com.Google.Android.Gms.Games
{

	// Generated from: com.google.android.gms.games.Games.BaseGamesApiMethodImpl
	public class Games_BaseGamesApiMethodImpl<R> : global::Google.Developers.JavaObjWrapper where R : Com.Google.Android.Gms.Common.Api.Result
	{
		const string CLASS_NAME = "com/google/android/gms/games/Games$BaseGamesApiMethodImpl";
		public Games_BaseGamesApiMethodImpl(System.IntPtr ptr) : base(ptr) {}
		// Constructors
		public Games_BaseGamesApiMethodImpl (Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1) {
			// Creates the Java object by passing the GoogleApiClient as its single constructor
			// argument.
			CreateInstance(CLASS_NAME, new object[]{arg_GoogleApiClient_1});
		}
	} // Com.Google.Android.Gms.Games.Games_BaseGamesApiMethodImpl
} // Com.Google.Android.Gms.Games
