using System.IO;
using SQLite;

namespace Race2.Host
{
    /// <summary>
    /// The app's SQLite databases, each a file in the data folder named after it.
    /// </summary>
    public class SQLiteService : ISQLiteService
    {
        private readonly string folder;

        public SQLiteService(string folder)
        {
            this.folder = folder;
        }

        public SQLiteConnection GetConnection(string databaseName)
        {
            return new SQLiteConnection(GetPath(databaseName));
        }

        public long GetSize(string databaseName)
        {
            return new FileInfo(GetPath(databaseName)).Length;
        }

        private string GetPath(string databaseName)
        {
            return Path.Combine(folder, databaseName + ".db3");
        }
    }

    /// <summary>
    /// The public external storage folder, where backups are written and searched.
    /// </summary>
    public class PathService : IPathService
    {
        private readonly string publicFolder;

        public PathService(string publicFolder)
        {
            this.publicFolder = publicFolder;
        }

        public string getAndroidPublicExternalFolder()
        {
            return publicFolder;
        }
    }
}
