/*
 * Exposes FormCategoryQuestionsQuery rows through the generic base repository, passing the
 * database context straight to it and adding no operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class FormCategoryQuestionsQueryRepository : BaseRepository<FormCategoryQuestionsQuery>, IFormCategoryQuestionsQueryRepository
    {
        public FormCategoryQuestionsQueryRepository(IAppDatabase context)
            : base(context)
        {
        }
    }
}
