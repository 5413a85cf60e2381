/*
 * Implements common insert, query, update and delete operations for any SQLite-mapped class by
 * forwarding each call to the async connection that the shared IAppDatabase hands out. Every
 * method asks the context for its connection at call time instead of keeping one. The two
 * FirstOrDefaultAsync overloads swallow exceptions and return null, while the other methods let
 * exceptions reach the caller. Subclasses reach the context through the protected Context
 * property.
 */
using BelraRo.Core.Interfaces;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BelraRo.Core.Repositories
{
    /// <summary>
    /// A generic reference implementation of the generic repository
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseRepository<T> : IBaseRepository<T> where T : class, new()
    {
        /// <summary>
        /// Lets subclasses build their own queries on the same context.
        /// </summary>
        protected IAppDatabase Context => _context;
        private readonly IAppDatabase _context;
        public BaseRepository(IAppDatabase context)
        {
            _context = context;
        }

        public async Task<int> InsertAllAsync(IEnumerable<T> items)
        {
            return await _context.GetOrCreateConnection().InsertAllAsync(items);
        }

        public async Task<int> InsertAsync(T item)
        {
            return await _context.GetOrCreateConnection().InsertAsync(item);
        }
        public async Task<int> InsertOrReplaceAsync(T item)
        {
            return await _context.GetOrCreateConnection().InsertOrReplaceAsync(item);
        }

        public async Task<IList<T>> FindAsync(Expression<Func<T, bool>> predicate)
        {
            return await _context.GetOrCreateConnection().Table<T>().Where(predicate).ToListAsync();
        }

        public async Task<int> UpdateAsync(T item)
        {
            // Before updating, sets a 600 ms busy timeout, so SQLite retries a locked database for
            // up to that long instead of failing at once with a busy error.
            var timeout = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 600);
            await _context.GetOrCreateConnection().SetBusyTimeoutAsync(timeout);
            return await _context.GetOrCreateConnection().UpdateAsync(item);
        }

        public async Task UpdateAllAsync(IList<T> itema) {
            await _context.GetOrCreateConnection().UpdateAllAsync(itema);
        }
        /// <summary>
        /// Returns null both when no row matches and when the query throws. The exception message
        /// is only logged, so callers cannot tell the two cases apart.
        /// </summary>
        public async Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
        {
            try
            {
                return await _context.GetOrCreateConnection().Table<T>().Where(predicate).FirstOrDefaultAsync();
            }
           
            catch ( Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Works like the overload above but without logging: any failure yields null.
        /// </summary>
        public async Task<T> FirstOrDefaultAsync()
        {
            try
            {
                return await _context.GetOrCreateConnection().Table<T>().FirstOrDefaultAsync();
            }

            catch (Exception)
            {
                return null;
            }
        }

        public async Task<int> DeleteAsync(T item)
        {
            return await _context.GetOrCreateConnection().DeleteAsync(item);
        }

        public async Task<int> DeleteAsync(int id)
        {
            // Deletes by primary key; the returned count is 0 when no row has that key.
            return await _context.GetOrCreateConnection().DeleteAsync<T>(id);
        }

        public async Task<int> DeleteAllAsync()
        {
            return await _context.GetOrCreateConnection().DeleteAllAsync<T>();
        }
        public async Task<List<T>> AllAsync()
        {
            return await _context.GetOrCreateConnection().Table<T>().ToListAsync();
        }

        public async Task<List<T>> FindAllAsync(Expression<Func<T, bool>> predicate)
        {
            return await _context.GetOrCreateConnection().Table<T>().Where(predicate).ToListAsync();
        }

        /// <summary>
        /// Batch numbers start at zero: batchSize 50 and batchNumber 2 give skip 100, which returns
        /// matching rows 101 to 150, or fewer in the last batch.
        /// </summary>
        public async Task<List<T>> FindAllAsync(Expression<Func<T, bool>> predicate, int batchSize, int batchNumber)
        {
            var skip = batchSize * batchNumber;

            return await _context.GetOrCreateConnection().Table<T>()
                .Where(predicate)
                .Skip(skip)
                .Take(batchSize)
                .ToListAsync();
        }

       /// <summary>
       /// Uses the same zero-based paging as the filtered overload, applied to the whole table.
       /// </summary>
       public async Task<List<T>> AllAsync(int batchSize, int batchNumber)
        {
            var skip = batchSize * batchNumber;

            return await _context.GetOrCreateConnection().Table<T>().Skip(skip).Take(batchSize).ToListAsync();
        }
    }
}
