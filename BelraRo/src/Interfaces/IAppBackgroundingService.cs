/*
 * iOS background-task contract; the begin call returns an id that the end call takes back.
 */
namespace BelraRo.Interfaces
{
    public interface IAppBackgroundingService
    {
        public int IOSBeginBackgroundTask();
        public void IOSEndBackgroundTask(int taskId);
    }
}
