using Sanukin39;

public class UniLocalNotification
{
	private static ILocalNotification notification;

	public static void Initialize()
	{
#if UNITY_ANDROID
		notification = new AndroidLocalNotification();
#endif
#if UNITY_IOS
		notification = new iOSLocalNotification();
#endif
		notification?.Initialize();
	}

	public static bool IsLocalNotificationPermitted()
		=> notification?.IsNotificationPermitted() ?? true;

	public static void OpenAppSetting()
		=> notification?.OpenAppSetting();

	public static void Register(int delayTime, string message, string title = "")
		=> notification?.Register(delayTime, message, title);

	public static void CancelAll()
		=> notification?.CancelAll();
}
