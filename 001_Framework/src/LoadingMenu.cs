/*
 * First state. OnInit calls SN.Initialize with OnSnServiceInitialized as the callback and
 * schedules a reminder notification one day ahead. The callback loads localization from the
 * "localization" resource, picks the language from SN.Manager.Locale and sets _loaded. The next
 * Update sees the flag and pushes MainMenu.
 */
using Assets.SimpleAndroidNotifications;
using Framework.UI;
using Framework.Localization;
using Framework.States;
using Framework.Utils;
using SNLibrary;

public class LoadingMenu : GameState
{
    private bool _loaded;
    
    public override void OnInit()
    {
        SN.Initialize(OnSnServiceInitialized);
        
        RegisterPushNotifications();
    }

    private void OnSnServiceInitialized()
    {
        Localization.LoadLocalizationsFromResource("localization");
        Localization.SetLanguageFromLocale(SN.Manager.Locale);
        _loaded = true;
    }

    private void Update()
    {
        if (_loaded)
        {
            // Cleared before pushing, so MainMenu is pushed once per load.
            _loaded = false;
            GameStateManager.Get.PushState<MainMenu>();
        }
    }
    
    private void RegisterPushNotifications()
    {
        string[] notifications = new[]
        {
            "It's been so long since we smashed enemies",
            "Hey Master, we must protect our tower!",
            "We must fight with enemies"
        };
        

        // Scheduled one day ahead, with the message picked by RandomHelper.RangeInt over the
        // message array.
        var notificationParams = new NotificationParams
        {
            Id = 242, // Your notification id
            Delay = System.TimeSpan.FromDays(1),
            Title = "Spearman", // Message title
            Message = notifications[RandomHelper.RangeInt(0, notifications.Length)], // Message
            SmallIconColor = new UnityEngine.Color(0, 0.6f, 1), // Small icon color for Android 5.0+
            SmallIcon = NotificationIcon.Star, // Small icon for notification bar
            Repeat = false, // Repeat this notification
            RepeatInterval = System.TimeSpan.FromDays(1), // Time interval between repeats
            ExecuteMode = NotificationExecuteMode.InexactAndAllowWhileIdle,
        };
        // Set after construction because an object initializer cannot read the Message it is
        // assigning.
        notificationParams.Ticker = notificationParams.Message; // Status bar text. Also using for grouping
        
        // Cancelling id 242 first means each launch reschedules the reminder rather than adding
        // another.
        NotificationManager.Cancel(notificationParams.Id);
        NotificationManager.SendCustom(notificationParams);
    }
}
