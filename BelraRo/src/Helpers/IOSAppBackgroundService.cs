/*
 * Forwards iOS background-task begin and end calls to the IAppBackgroundingService that
 * Xamarin.Forms DependencyService resolves on each call, and returns the task id it hands back
 * unchanged.
 */
using BelraRo.Core.Interfaces.Helpers;
using Xamarin.Forms;

// ReSharper disable once CheckNamespace
namespace BelraRo.Helpers
{
    public class IOSAppBackgroundService : IIOSAppBackgroundService
    {
        public IOSAppBackgroundService()
        {
        }

        public int IOSBeginBackgroundTask()
        {
            return DependencyService.Get<Interfaces.IAppBackgroundingService>().IOSBeginBackgroundTask();
        }

        /// <summary>
        /// Pass the id that IOSBeginBackgroundTask returned.
        /// </summary>
        public void IOSEndBackgroundTask(int taskId)
        {
            DependencyService.Get<Interfaces.IAppBackgroundingService>().IOSEndBackgroundTask(taskId);
        }
    }
}
