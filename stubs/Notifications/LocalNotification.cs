// Stand-in for Sanukin39's local-notification plug-in (the Android class): notifications are kept in a list, each
// registration is printed through EngineHost.Output; cancel clears them; the device permits notifications.
using System.Collections.Generic;
using UnityEngine;

namespace Sanukin39
{
    public interface ILocalNotification
    {
        void Initialize();
        bool IsNotificationPermitted();
        void OpenAppSetting();
        void Register(int delayTime, string message, string title);
        void CancelAll();
    }

    public class AndroidLocalNotification : ILocalNotification
    {
        // The notifications scheduled on the device: seconds from registration, message, title.
        public static readonly List<(int DelayTime, string Message, string Title)> Scheduled = new List<(int, string, string)>();

        public void Initialize() { }
        public bool IsNotificationPermitted() => true;
        public void OpenAppSetting() => EngineHost.Output("[Notification] app settings opened");

        public void Register(int delayTime, string message, string title)
        {
            Scheduled.Add((delayTime, message, title));
            EngineHost.Output($"[Notification] in {delayTime}s: {title} / {message}");
        }

        public void CancelAll() => Scheduled.Clear();
    }
}
