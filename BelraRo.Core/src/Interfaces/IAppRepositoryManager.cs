/*
 * Exposes three read-only repositories, for user forms, system users and row versions, through one
 * object.
 */
using BelraRo.Core.Interfaces.Repository;


namespace BelraRo.Core.Interfaces
{
    public interface IAppRepositoryManager
    {
        IUserFormRepository UserFormRepository { get; }
        ISystemUserRepository SystemUserRepository { get; }
        IRowVersionsRepository RowVersionsRepository { get; }

    }
}
