/*
 * Declares a begin and end pair for background tasks, linked by the int id that the begin call
 * returns.
 */
namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IIOSAppBackgroundService
    {
        int IOSBeginBackgroundTask();
        void IOSEndBackgroundTask(int taskId);
    }
}
