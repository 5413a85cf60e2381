/*
 * Repository for Form rows that relies entirely on the generic base repository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormRepository : BaseRepository<Form>, IFormRepository
    {
        public FormRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
