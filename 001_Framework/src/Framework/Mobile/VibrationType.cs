/*
 * Kinds of vibration given to VibrationManager.Vibrate, which only logs them.
 */
namespace Framework.Mobile
{
    public enum VibrationType
    {
        ImpactLight,
        ImpactHeavy,
        NotificationError
    }
}
