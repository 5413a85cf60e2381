/*
 * Binds the generic SQLite repository to FormReference rows; all of its behaviour is inherited
 * from the base class.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormReferenceRepository : BaseRepository<FormReference>, IFormReferenceRepository
    {
        public FormReferenceRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
