/*
 * Reports whether notifications are enabled for the app.
 */
namespace RensaNor.App.Utils
{
    public interface IPermissionHelper
    {
        bool IsNotificationsEnabled();
    }
}
