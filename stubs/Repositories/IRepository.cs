// Stand-in for the maker's framework, which cannot be had here: the repository the managers use.
using Garretor.Entities;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Garretor.Repositories
{
    /// <summary>
    /// Stores entities of any type, each in the table (or view) named after its class.
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Fills Id when it is 0, and CreationTime when it is null.
        /// </summary>
        Task InsertAsync<TEntity>(TEntity entity) where TEntity : Entity;

        Task InsertManyAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : Entity;

        /// <summary>
        /// Writes every property of the row with the entity's Id.
        /// </summary>
        Task UpdateAsync<TEntity>(TEntity entity) where TEntity : Entity;

        Task UpdateManyAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : Entity;

        /// <summary>
        /// The row with this id, or null.
        /// </summary>
        Task<TEntity> GetAsync<TEntity>(long id) where TEntity : Entity;

        /// <summary>
        /// The first matching row, or null. The entities have no related rows, so includeDetails
        /// has nothing more to load.
        /// </summary>
        Task<TEntity> GetAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true) where TEntity : Entity;

        Task<long> GetCountAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : Entity;

        /// <summary>
        /// Page pageIndex (counted from 0) of the matching rows, and the count of all matching rows.
        /// </summary>
        Task<(List<TEntity>, long)> GetListAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, int pageIndex, int pageSize, Action<IOrderBy<TEntity>> orderBy = null) where TEntity : Entity;

        Task DeleteAsync<TEntity>(long id) where TEntity : Entity;

        Task DeleteAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : Entity;

        Task DeleteManyAsync<TEntity>(List<long> ids) where TEntity : Entity;
    }

    /// <summary>
    /// The order of a list query.
    /// </summary>
    public interface IOrderBy<TEntity>
    {
        void OrderByDescending<TKey>(Expression<Func<TEntity, TKey>> keySelector);
    }
}
