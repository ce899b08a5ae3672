using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Linq;
using Xunit;

// The managers share GlobalManager's settings, which each host sets at start: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garretor.Dispenser.Tests
{
    /// <summary>
    /// The program's own host, started on a database file of the test's.
    /// </summary>
    internal sealed class DispenserHost : IDisposable
    {
        public string Database { get; }

        public IHost Host { get; }

        public DispenserHost(string database = null, params string[] args)
        {
            Database = database ?? NewFile(".db");
            Host = Program.CreateHostBuilder(args.Append($"--Database={Database}").ToArray()).Build();
            Host.Start();
        }

        /// <summary>
        /// The weekday table of today: 1 is Monday, 7 is Sunday.
        /// </summary>
        public static int Today => ((int)DateTime.Now.DayOfWeek + 6) % 7 + 1;

        public static string NewFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), $"dispenser-{Guid.NewGuid():N}{extension}");
        }

        public T Get<T>()
        {
            return Host.Services.GetRequiredService<T>();
        }

        /// <summary>
        /// Runs SQL on the database with the values bound as @p0, @p1, ...; returns the first column.
        /// </summary>
        public object Sql(string sql, params object[] values)
        {
            using var connection = new SqliteConnection($"Data Source={Database}");
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue($"@p{i}", values[i]);
            }
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            Host.StopAsync().GetAwaiter().GetResult();
            Host.Dispose();
        }
    }
}
