// Stand-in for the maker's framework, which cannot be had here: IRepository on a SQLite file.
using Garretor.Entities;
using Garretor.Generator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Garretor.Repositories
{
    /// <summary>
    /// IRepository over one SQLite database. The table is the entity's class name, the columns are
    /// its read/write properties, and predicates are turned into WHERE clauses with parameters.
    /// </summary>
    public class SqliteRepository : IRepository
    {
        private static readonly Dictionary<ExpressionType, string> _operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "=" },
            { ExpressionType.NotEqual, "<>" },
            { ExpressionType.LessThan, "<" },
            { ExpressionType.LessThanOrEqual, "<=" },
            { ExpressionType.GreaterThan, ">" },
            { ExpressionType.GreaterThanOrEqual, ">=" },
            { ExpressionType.AndAlso, "AND" },
            { ExpressionType.OrElse, "OR" }
        };

        private readonly SqliteDatabase _database;

        public SqliteRepository(string connectionString)
        {
            _database = new SqliteDatabase(connectionString);
        }

        public Task InsertAsync<TEntity>(TEntity entity) where TEntity : Entity
        {
            if (entity.Id == 0)
            {
                entity.Id = IdGenerator.NextId();
            }
            entity.CreationTime ??= DateTime.Now;
            var columns = Columns<TEntity>().Select(property => property.Name).ToList();
            _database.Execute($"INSERT INTO {typeof(TEntity).Name} ({string.Join(",", columns)}) VALUES (@{string.Join(",@", columns)})", Values(entity));
            return Task.CompletedTask;
        }

        public async Task InsertManyAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : Entity
        {
            foreach (var entity in entities)
            {
                await InsertAsync(entity);
            }
        }

        public Task UpdateAsync<TEntity>(TEntity entity) where TEntity : Entity
        {
            var assignments = Columns<TEntity>().Select(property => $"{property.Name}=@{property.Name}");
            _database.Execute($"UPDATE {typeof(TEntity).Name} SET {string.Join(",", assignments)} WHERE Id=@Id", Values(entity));
            return Task.CompletedTask;
        }

        public async Task UpdateManyAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : Entity
        {
            foreach (var entity in entities)
            {
                await UpdateAsync(entity);
            }
        }

        public Task<TEntity> GetAsync<TEntity>(long id) where TEntity : Entity
        {
            return Task.FromResult(Select<TEntity>("Id=@Id LIMIT 1", new Dictionary<string, object> { { "Id", id } }).FirstOrDefault());
        }

        public Task<TEntity> GetAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true) where TEntity : Entity
        {
            var parameters = new Dictionary<string, object>();
            return Task.FromResult(Select<TEntity>(Where(predicate.Body, parameters) + " LIMIT 1", parameters).FirstOrDefault());
        }

        public Task<long> GetCountAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : Entity
        {
            var parameters = new Dictionary<string, object>();
            return Task.FromResult(_database.Count($"SELECT COUNT(*) FROM {typeof(TEntity).Name} WHERE {Where(predicate.Body, parameters)}", parameters));
        }

        public Task<(List<TEntity>, long)> GetListAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, int pageIndex, int pageSize, Action<IOrderBy<TEntity>> orderBy = null) where TEntity : Entity
        {
            var parameters = new Dictionary<string, object>();
            string where = Where(predicate.Body, parameters);
            long count = _database.Count($"SELECT COUNT(*) FROM {typeof(TEntity).Name} WHERE {where}", parameters);
            var order = new SqlOrderBy<TEntity>();
            orderBy?.Invoke(order);
            parameters["Take"] = pageSize;
            parameters["Skip"] = (long)pageIndex * pageSize;
            var list = Select<TEntity>($"{where}{order} LIMIT @Take OFFSET @Skip", parameters);
            return Task.FromResult((list, count));
        }

        public Task DeleteAsync<TEntity>(long id) where TEntity : Entity
        {
            _database.Execute($"DELETE FROM {typeof(TEntity).Name} WHERE Id=@Id", new Dictionary<string, object> { { "Id", id } });
            return Task.CompletedTask;
        }

        public Task DeleteAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : Entity
        {
            var parameters = new Dictionary<string, object>();
            _database.Execute($"DELETE FROM {typeof(TEntity).Name} WHERE {Where(predicate.Body, parameters)}", parameters);
            return Task.CompletedTask;
        }

        public Task DeleteManyAsync<TEntity>(List<long> ids) where TEntity : Entity
        {
            var parameters = ids.Select((id, index) => (Name: $"Id{index}", Value: id)).ToDictionary(pair => pair.Name, pair => (object)pair.Value);
            if (parameters.Count > 0)
            {
                _database.Execute($"DELETE FROM {typeof(TEntity).Name} WHERE Id IN (@{string.Join(",@", parameters.Keys)})", parameters);
            }
            return Task.CompletedTask;
        }

        private List<TEntity> Select<TEntity>(string whereAndRest, IDictionary<string, object> parameters)
        {
            var columns = Columns<TEntity>().Select(property => property.Name).ToList();
            return _database.Query<TEntity>($"SELECT {string.Join(",", columns)} FROM {typeof(TEntity).Name} WHERE {whereAndRest}", parameters, columns);
        }

        private static List<PropertyInfo> Columns<TEntity>()
        {
            return typeof(TEntity).GetProperties().Where(property => property.CanRead && property.CanWrite).ToList();
        }

        private static Dictionary<string, object> Values<TEntity>(TEntity entity)
        {
            return Columns<TEntity>().ToDictionary(property => property.Name, property => property.GetValue(entity));
        }

        /// <summary>
        /// Columns of the row become column names; comparisons, Equals, &amp;&amp; and || become SQL;
        /// any part that does not read the row (a constant, a captured variable) is evaluated and
        /// bound as a parameter.
        /// </summary>
        private static string Where(Expression expression, IDictionary<string, object> parameters)
        {
            switch (expression)
            {
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert:
                    return Where(unary.Operand, parameters);
                case MemberExpression member when member.Expression is ParameterExpression:
                    return member.Member.Name;
                case BinaryExpression binary when _operators.ContainsKey(binary.NodeType):
                    return $"({Where(binary.Left, parameters)} {_operators[binary.NodeType]} {Where(binary.Right, parameters)})";
                case MethodCallExpression call when call.Method.Name == nameof(Equals) && call.Object != null:
                    return $"({Where(call.Object, parameters)} = {Where(call.Arguments[0], parameters)})";
                default:
                    string name = $"p{parameters.Count}";
                    parameters[name] = Expression.Lambda(expression).Compile().DynamicInvoke();
                    return "@" + name;
            }
        }

        /// <summary>
        /// Collects the ORDER BY clause; ToString gives it, or nothing when no order was asked for.
        /// </summary>
        private class SqlOrderBy<TEntity> : IOrderBy<TEntity>
        {
            private readonly List<string> _columns = new List<string>();

            public void OrderByDescending<TKey>(Expression<Func<TEntity, TKey>> keySelector)
            {
                _columns.Add(Where(keySelector.Body, null) + " DESC");
            }

            public override string ToString()
            {
                return _columns.Count > 0 ? " ORDER BY " + string.Join(",", _columns) : string.Empty;
            }
        }
    }
}
