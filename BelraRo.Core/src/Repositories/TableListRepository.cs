/*
 * Reads the distinct table-list names that questions in active forms refer to, running raw SQL on
 * the IAppDatabase it also keeps in its own field.
 */
using System.Collections.Generic;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class TableListRepository : BaseRepository<TableList>, ITableListRepository
    {
        private readonly IAppDatabase _context;
        public TableListRepository(IAppDatabase context) : base(context)
        {
            _context = context;
        }

        public List<TableList> GetActiveTables()
        {
            // Links forms to categories through FormFormCategory, categories to their questions,
            // and questions to QuestionTableList; DISTINCT keeps a name used by several questions
            // to one row.
            var query = "SELECT DISTINCT qtl.Name " +
                        "FROM Form f, FormCategory fc, FormFormCategory ffc, FormCategoryQuestion fcq, QuestionTableList qtl " +
                        "WHERE f.Id = ffc.FormId AND fc.Id = ffc.CategoryId AND fcq.FormCategoryId = ffc.CategoryId " +
                        "AND qtl.QuestionId = fcq.Id AND f.IsActive = 1";

            var data = _context.ExecuteSql<TableList>(query);
            DebugLog.WriteLine(query);
            // The ?. keeps this log line from throwing on a null result, which is then returned
            // unchanged.
            DebugLog.WriteLine("Total TableList needs to Sync || " + data?.Count);
            return data;
        }
    }
}
