/*
 * A generic EF Core repository for one entity type over a BrimedorContext. Reads query the
 * database directly. Insert, update and delete only stage changes in the context's change tracker,
 * and nothing reaches the database until SaveChanges runs on that context, for example through
 * UnitOfWork.Complete. Repositories built on the same context share one tracker, so their staged
 * changes are saved together.
 */
using Com.Brimedor.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Brimedor.Repositories
{
    public class RepositoryBase<TEntity> where TEntity : class
    {
        #region Fields
        protected BrimedorContext _context;
        protected DbSet<TEntity> _entities;
        /// <summary>
        /// The unfiltered set as a query. Each method composes a new query from it, so filters from
        /// one call never carry over to the next.
        /// </summary>
        private IQueryable<TEntity> _query;
        #endregion

        #region Constructors
        public RepositoryBase(BrimedorContext context)
        {
            _context = context;
            _entities = GetDbSet<TEntity>();
            _query = _entities.AsQueryable();
        }
        protected DbSet<T> GetDbSet<T>() where T : class
        {
            return _context.Set<T>();
        }
        #endregion

        #region Methods
        public async Task<IEnumerable<TEntity>> GetAll()
        {
            var data = await _query.ToListAsync();

            return data;
        }

        /// <summary>
        /// FindAsync returns an already-tracked instance before querying, and the key's type must
        /// match the entity's key type. An entity keyed by string needs the string overload.
        /// </summary>
        public async Task<TEntity> GetAsync(long Id)
        {
            return await _entities.FindAsync(Id);
        }

        public async Task<TEntity> GetAsync(string Id)
        {
            return await _entities.FindAsync(Id);
        }

        /// <summary>
        /// Marks the entity Added and returns the tracked instance. Store-generated keys appear on
        /// it only after SaveChanges.
        /// </summary>
        public async Task<TEntity> InsertAsync(TEntity entity)
        {
            var x = await _entities.AddAsync(entity);
            return x.Entity;
        }
        public async Task<bool> InsertRangeAsync(IEnumerable<TEntity> entities)
        {
            await _entities.AddRangeAsync(entities);
            return true;
        }
        /// <summary>
        /// Update marks the whole entity, and related entities reachable from it, for saving. Every
        /// column is written, not just the changed ones.
        /// </summary>
        public bool Update(TEntity entity)
        {
            _context.Entry(entity).State = EntityState.Modified;

            _entities.Update(entity);
            return true;
        }
        public bool UpdateRange(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities)
            {
                _context.Entry(entity).State = EntityState.Modified;
            }

            _entities.UpdateRange(entities);
            return true;
        }

        public bool DeleteRange(IEnumerable<TEntity> entities)
        {
            _entities.RemoveRange(entities);
            return true;
        }

        /// <summary>
        /// The entity is looked up first; a missing id deletes nothing and answers false.
        /// </summary>
        public async Task<bool> DeleteAsync(long Id)
        {
            // An entity found here becomes tracked, and Remove then marks it Deleted.
            var entity = await GetAsync(Id);
            if (entity == null) return false;
            _entities.Remove(entity);

            return true;
        }
        public bool Delete(TEntity entity)
        {
            _entities.Remove(entity);

            return true;
        }

        public async Task<TEntity> FindByConditionAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate)
        {
            return await _entities.FirstOrDefaultAsync(predicate);
        }

        /// <summary>
        /// include is a navigation path string. An empty or whitespace value loads no related data.
        /// </summary>
        public async Task<TEntity> FindByConditionAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate, string include)
        {
            if (string.IsNullOrWhiteSpace(include))
                return await _entities.FirstOrDefaultAsync(predicate);

            return await _entities.Include(include).FirstOrDefaultAsync(predicate);
        }

        public async Task<int> CountAsync()
        {
            return await _query.CountAsync();
        }
        public async Task<int> CountAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate)
        {
            return await _query.Where(predicate).CountAsync();
        }

        /// <summary>
        /// Unlike the AsNoTracking queries in the derived repositories, these results are tracked.
        /// Edits to them are saved by the next SaveChanges.
        /// </summary>
        public async Task<IEnumerable<TEntity>> FindByWhereAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate)
        {
            return await _query.Where(predicate).ToListAsync();
        }
        #endregion
    }
}
