/*
 * Declares remote reads of form category questions, either all of them from a row version that
 * defaults to 0 or those of one category id.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IFormCategoryQuestionApi
    {
        Task<byte[]> GetLowestRowVersion();

        Task<ICollection<FormCategoryQuestion>> GetFormCategoryQuestions_V2(long rowVersion = 0);

        Task<ICollection<FormCategoryQuestion>> GetFormCategoryQuestionsByCategoryId(int id);
    }
}
