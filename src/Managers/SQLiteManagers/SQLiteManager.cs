using Garretor.Repositories;

namespace Garretor.Dispenser.Managers.SQLiteManagers
{
    /// <summary>
    /// Base of the managers of TEntity rows; the derived manager keeps the repository it is given.
    /// </summary>
    public class SQLiteManager<TEntity> : ISQLiteManager<TEntity>
    {
        public SQLiteManager(IRepository repository)
        {
        }
    }
}
