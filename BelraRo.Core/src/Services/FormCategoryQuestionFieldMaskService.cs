/*
 * Adds no members beyond its constructor, which only passes the repository manager to ServiceBase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Services;

namespace BelraRo.Core.Services
{
    public class FormCategoryQuestionFieldMaskService : ServiceBase, IFormCategoryQuestionFieldMaskService
    {
        public FormCategoryQuestionFieldMaskService(IAppRepositoryManager appRepositoryManager) : base(appRepositoryManager)
        {
        }
    }
}
