/*
 * Starting a DispenserHost must create the SQLite file with seven weekday process tables, the
 * ProcessUPHEntity and DispNumEntity tables and a ProcessDataEntity view. It must also register
 * the process-data manager as its only hosted service.
 */
using Garretor.Dispenser.Managers.ProcessDatas;
using Microsoft.Extensions.Hosting;
using System.IO;
using System.Linq;
using Xunit;

namespace Garretor.Dispenser.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Start_CreatesTheSchemaAndRunsTheProcessDataManagerAsHostedService()
        {
            using var host = new DispenserHost();

            Assert.True(File.Exists(host.Database));
            Assert.Equal(9L, host.Sql("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name IN ('ProcessDataEntity1', 'ProcessDataEntity2', 'ProcessDataEntity3', 'ProcessDataEntity4', 'ProcessDataEntity5', 'ProcessDataEntity6', 'ProcessDataEntity7', 'ProcessUPHEntity', 'DispNumEntity')"));
            Assert.Equal(1L, host.Sql("SELECT COUNT(*) FROM sqlite_master WHERE type = 'view' AND name = 'ProcessDataEntity'"));
            var hosted = host.Get<System.Collections.Generic.IEnumerable<IHostedService>>().Single();
            // The hosted service must be the same instance that callers get as
            // IProcessDataManager.
            Assert.Same(host.Get<IProcessDataManager>(), hosted);
        }
    }
}
