/*
 * Declares, per database name, getting a sqlite-net SQLiteConnection and a long size value.
 */
using SQLite;

namespace Race2
{
    public interface ISQLiteService
    {
        SQLiteConnection GetConnection(string databaseName);
        long GetSize(string databaseName);
    }
}
