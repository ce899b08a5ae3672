namespace Garretor.Dispenser.Managers.SQLiteManagers
{
    /// <summary>
    /// A manager of TEntity rows in the SQLite database.
    /// </summary>
    public interface ISQLiteManager<TEntity>
    {
    }
}
