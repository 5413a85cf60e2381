/*
 * Declares syncing category questions in full, per category server id, or from a row version.
 * Several of these calls also take a list of FormAnswerType. Reads by category id and deletion of
 * inactive records are declared as well.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormCategoryQuestionService
    {
        Task SyncFormCategoryQuestions();

        Task<ICollection<FormCategoryQuestion>> GetQuestionsByCategoryId(int categoryId);

        Task SyncQuestionsFromCategoryServerId(int originalCategoryId, List<FormAnswerType> answers);

        Task SyncQuestions(int categoryServerId, ICollection<FormCategoryQuestion> questions, List<FormAnswerType> answers);
        /// <summary>
        /// This is the only synchronous member; it maps one int answer type id to another int.
        /// </summary>
        int GetFormAnswerTypeId(int formAnswerTypeId);

        Task SyncFormCategoryQuestions_V2(long rowVersion = 0);

        Task SyncQuestionsFromServer_V2(List<FormAnswerType> answers, long rowVersion);

        Task DeleteAllInActiveRecords();
    }
}
