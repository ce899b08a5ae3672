using FreeSql;
using Garretor.Dispenser.Entities.DispConfigs;
using Garretor.Dispenser.Managers;
using Garretor.Dispenser.Managers.ProcessDatas;
using Garretor.Dispenser.Managers.ProcessReports;
using Garretor.Dispenser.Managers.ProcessUPHs;
using Garretor.Repositories;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;

namespace Garretor.Dispenser
{
    /// <summary>
    /// The back end's start: a Generic Host over one SQLite database, running until stopped.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// Reads the settings beside the program (a --Database=&lt;file&gt; argument overrides the
        /// database), applies the schema to the database and registers the managers on it.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureServices((context, services) =>
                {
                    GlobalManager.Instance.DispConfig = context.Configuration.GetSection("DispConfig").Get<DispConfigEntity>();
                    var database = Path.Combine(context.HostingEnvironment.ContentRootPath, context.Configuration["Database"]);
                    using (var connection = new SqliteConnection($"Data Source={database};"))
                    {
                        connection.Open();
                        var command = connection.CreateCommand();
                        command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql"));
                        command.ExecuteNonQuery();
                    }

                    services.AddSingleton(new FreeSqlBuilder().UseConnectionString(DataType.Sqlite, $"Data Source={database};").Build());
                    services.AddSingleton<IRepository>(new SqliteRepository($"Data Source={database};"));
                    services.AddSingleton<ProcessDataManager>();
                    services.AddSingleton<IProcessDataManager>(provider => provider.GetRequiredService<ProcessDataManager>());
                    services.AddSingleton<IProcessUPHManager, ProcessUPHManager>();
                    services.AddSingleton<IProcessReportManager, ProcessReportManager>();
                    // The host creates its hosted services at start, so the UPH manager is created
                    // then too: its counters are restored and its shift timer armed.
                    services.AddHostedService(provider =>
                    {
                        provider.GetRequiredService<IProcessUPHManager>();
                        return provider.GetRequiredService<ProcessDataManager>();
                    });
                });
        }
    }
}
