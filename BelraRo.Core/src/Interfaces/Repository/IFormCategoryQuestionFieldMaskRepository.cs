/*
 * IBaseRepository for FormCategoryQuestionFieldMask, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IFormCategoryQuestionFieldMaskRepository : IBaseRepository<FormCategoryQuestionFieldMask>
    {
    }
}
