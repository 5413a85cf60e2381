/*
 * IBaseRepository for Settings, declaring no further members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface ISettingsRepository : IBaseRepository<Settings>
    {
    }
}
