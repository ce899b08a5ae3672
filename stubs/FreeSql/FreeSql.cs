// Stand-in for FreeSql, which NuGet does not serve here: the members the report manager uses, on
// SQLite through the same access layer as the repository stand-in.
using Garretor.Repositories;
using System;
using System.Collections.Generic;

namespace FreeSql
{
    public enum DataType
    {
        Sqlite
    }

    /// <summary>
    /// Runs SQL on one database; Dispose closes its pooled connections.
    /// </summary>
    public interface IFreeSql : IDisposable
    {
        ISelect<T> Select<T>() where T : class;
    }

    /// <summary>
    /// A query on the given SQL.
    /// </summary>
    public interface ISelect<T>
    {
        /// <summary>
        /// The SQL to run; the properties of parms are bound as @ parameters.
        /// </summary>
        ISelect<T> WithSql(string sql, object parms = null);

        /// <summary>
        /// One TReturn per row, with the comma-separated columns of field set on its properties.
        /// </summary>
        List<TReturn> ToList<TReturn>(string field);
    }

    /// <summary>
    /// Builds an IFreeSql on a SQLite connection string.
    /// </summary>
    public class FreeSqlBuilder
    {
        private string _connectionString;

        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString)
        {
            _connectionString = connectionString;
            return this;
        }

        public IFreeSql Build()
        {
            return new SqliteFreeSql(new SqliteDatabase(_connectionString));
        }
    }

    internal class SqliteFreeSql : IFreeSql
    {
        private readonly SqliteDatabase _database;

        public SqliteFreeSql(SqliteDatabase database)
        {
            _database = database;
        }

        public ISelect<T> Select<T>() where T : class
        {
            return new SqliteSelect<T>(_database);
        }

        public void Dispose()
        {
            _database.ClearPool();
        }
    }

    internal class SqliteSelect<T> : ISelect<T>
    {
        private readonly SqliteDatabase _database;
        private string _sql;
        private object _parms;

        public SqliteSelect(SqliteDatabase database)
        {
            _database = database;
        }

        public ISelect<T> WithSql(string sql, object parms = null)
        {
            _sql = sql;
            _parms = parms;
            return this;
        }

        public List<TReturn> ToList<TReturn>(string field)
        {
            return _database.Query<TReturn>(_sql, SqliteDatabase.ParametersOf(_parms), field.Split(','));
        }
    }
}
