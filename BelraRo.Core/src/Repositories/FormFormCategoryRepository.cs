/*
 * Binds the generic SQLite repository to FormFormCategory rows; all of its behaviour is inherited
 * from the base class.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormFormCategoryRepository : BaseRepository<FormFormCategory>, IFormFormCategoryRepository
    {
        public FormFormCategoryRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
