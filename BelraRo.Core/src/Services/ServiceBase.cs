/*
 * Base class that holds the app repository manager passed to each service and exposes it read-only
 * to subclasses.
 */
using BelraRo.Core.Interfaces;

namespace BelraRo.Core.Services
{
    public class ServiceBase
    {
        protected IAppRepositoryManager AppRepositoryManager { get; private set; }

        public ServiceBase(IAppRepositoryManager _appRepositoryManager)
        {
            AppRepositoryManager = _appRepositoryManager;
        }
    }
}
