/*
 * Declares remote calls around category question queries. Query rows are read by row version or by
 * id, and a query string can then be run to get a raw string result or typed personnel and
 * settings rows.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IFormCategoryQuestionsQueryApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<IEnumerable<FormCategoryQuestionsQuery>> GetFormCategoryQuestionsQueryByRowVersion(long rowVersion = 0);
        Task<IEnumerable<FormCategoryQuestionsQuery>> GetFormCategoryQuestionsQuery(int id);

        Task<string> GetFormCategoryQuestionsQueryResultData(string query);

        Task<List<M_Personnel>> GetPersonnelTableDataAsync(string query);

        Task<List<Settings>> GetSettingsTableDataAsync(string query);
    }
}
