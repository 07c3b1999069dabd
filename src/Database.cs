using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;

namespace Race2
{
    /// <summary>
    /// The app's SQLite database, opened through the platform's ISQLiteService.
    /// </summary>
    public class Database
    {
        private readonly SQLiteConnection connection;

        public Database(string databaseName)
        {
            connection = DependencyService.Get<ISQLiteService>().GetConnection(databaseName);
        }

        public void CreateTable<T>() where T : new()
        {
            connection.CreateTable<T>();
        }

        public List<T> GetItems<T>() where T : new()
        {
            return connection.Table<T>().ToList();
        }

        /// <summary>
        /// A run with ID 0 is new and is inserted, which sets its ID; any other run is updated.
        /// </summary>
        public int SaveItem(Run run)
        {
            if (run.ID != 0)
            {
                return connection.Update(run);
            }
            return connection.Insert(run);
        }

        public int DeleteItem<T>(int id)
        {
            return connection.Delete<T>(id);
        }
    }
}
