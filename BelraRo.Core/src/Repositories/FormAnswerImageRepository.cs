/*
 * Binds the generic SQLite repository to FormAnswerImage rows and adds nothing to the inherited
 * operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormAnswerImageRepository : BaseRepository<FormAnswerImage>, IFormAnswerImageRepository
    {
        public FormAnswerImageRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
