/*
 * Declares a generic async repository for entity type T. Inserts, replaces, deletes and updates
 * return int results, while finds take expression predicates. Two overloads read a single batch by
 * size and number.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IBaseRepository<T>
    {
        Task<int> InsertAllAsync(IEnumerable<T> entities);
        Task<int> InsertAsync(T item);
        Task<int> InsertOrReplaceAsync(T item);

        Task<IList<T>> FindAsync(Expression<Func<T, bool>> predicate);
        Task<T> FirstOrDefaultAsync();
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);

        Task<int> DeleteAsync(T item);
        Task<int> DeleteAsync(int id);
        Task<int> DeleteAllAsync();
        Task<List<T>> AllAsync();
        Task<List<T>> FindAllAsync(Expression<Func<T, bool>> predicate);
        Task<List<T>> FindAllAsync(Expression<Func<T, bool>> predicate, int batchSize, int batchNumber);
        Task<int> UpdateAsync(T item);
        /// <summary>
        /// Unlike the other write methods, the bulk update returns a plain Task with no int result.
        /// </summary>
        Task UpdateAllAsync(IList<T> itema);

        Task<List<T>> AllAsync(int batchSize, int batchNumber);
    }
}
