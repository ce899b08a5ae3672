// Stand-in for the maker's framework and FreeSql, which cannot be had here: the one SQLite access
// layer that both stand-ins run their SQL through.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Garretor.Repositories
{
    /// <summary>
    /// Runs SQL on one SQLite database through Microsoft.Data.Sqlite. Values are bound as @name
    /// parameters (enums as integers, null as NULL), and result columns are mapped onto the
    /// properties of the same name.
    /// </summary>
    internal class SqliteDatabase
    {
        private readonly string _connectionString;

        public SqliteDatabase(string connectionString)
        {
            _connectionString = connectionString;
        }

        public int Execute(string sql, IDictionary<string, object> parameters)
        {
            using (var connection = new SqliteConnection(_connectionString))
            using (var command = CreateCommand(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public long Count(string sql, IDictionary<string, object> parameters)
        {
            using (var connection = new SqliteConnection(_connectionString))
            using (var command = CreateCommand(connection, sql, parameters))
            {
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// One T per row; each named field is read from the column of that name. NULL leaves the
        /// property at its default.
        /// </summary>
        public List<T> Query<T>(string sql, IDictionary<string, object> parameters, IEnumerable<string> fields)
        {
            var properties = fields.Select(field => typeof(T).GetProperty(field.Trim())).ToList();
            var list = new List<T>();
            using (var connection = new SqliteConnection(_connectionString))
            using (var command = CreateCommand(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = Activator.CreateInstance<T>();
                    foreach (var property in properties)
                    {
                        int ordinal = reader.GetOrdinal(property.Name);
                        if (!reader.IsDBNull(ordinal))
                        {
                            property.SetValue(item, Read(reader, ordinal, property.PropertyType));
                        }
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Closes the connections to this database that the pool keeps open.
        /// </summary>
        public void ClearPool()
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                SqliteConnection.ClearPool(connection);
            }
        }

        /// <summary>
        /// The properties of an object (an anonymous one in the report SQL) as named values.
        /// </summary>
        public static IDictionary<string, object> ParametersOf(object values)
        {
            return values == null
                ? new Dictionary<string, object>()
                : values.GetType().GetProperties().ToDictionary(property => property.Name, property => property.GetValue(values));
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
        {
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters)
            {
                object value = parameter.Value is Enum ? Convert.ToInt64(parameter.Value) : parameter.Value ?? DBNull.Value;
                command.Parameters.AddWithValue("@" + parameter.Key.TrimStart('@'), value);
            }
            return command;
        }

        private static object Read(SqliteDataReader reader, int ordinal, Type propertyType)
        {
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type == typeof(DateTime))
            {
                return reader.GetDateTime(ordinal);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, reader.GetInt64(ordinal));
            }
            return Convert.ChangeType(reader.GetValue(ordinal), type, CultureInfo.InvariantCulture);
        }
    }
}
