// Stand-in for the invoicing program's plug-in framework (Framework.Plugin.Core): the helpers that
// this library calls. SQLiteHelper works on System.Data.SQLite; RegisterManager is the
// registration licence check, and no registration is present here.
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Xml;
using log4net;

namespace Aisino.Framework.Plugin.Core
{
    public static class CoreStartup
    {
        /// <summary>Loads the host's properties; nothing in this library reads them.</summary>
        public static void LoadProperty()
        {
        }
    }
}

namespace Aisino.Framework.Plugin.Core.Registry
{
    public static class RegisterManager
    {
        /// <summary>Whether a valid registration file of the kind (JS, CT) is installed: never here.</summary>
        public static bool CheckRegFile(string kind)
        {
            return false;
        }
    }
}

namespace Aisino.Framework.Plugin.Core.Util
{
    public static class XmlManager
    {
        /// <summary>Sets an attribute of the node at the path and saves the file.</summary>
        public static void SetNodeAttribute(string file, string nodePath, string attribute, string value)
        {
            XmlDocument doc = new XmlDocument();
            using (FileStream stream = File.OpenRead(file))
            {
                doc.Load(stream);
            }
            ((XmlElement)doc.SelectSingleNode(nodePath)).SetAttribute(attribute, value);
            using (FileStream stream = File.Create(file))
            {
                doc.Save(stream);
            }
        }
    }

    public static class LogUtil
    {
        public static ILog GetLogger<T>()
        {
            return LogManager.GetLogger(typeof(T));
        }
    }

    /// <summary>The invoicing program's database connection, one for the process.</summary>
    public static class SQLiteHelper
    {
        private static SQLiteConnection connection;

        /// <summary>
        /// Opens the database of the connection string. The stand-in database is not encrypted, so
        /// its Password is dropped; the Windows path it is given is turned into this system's.
        /// </summary>
        public static void ConnValue(string connString)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder(connString);
            builder.Remove("Password");
            builder.DataSource = builder.DataSource.Replace('\\', Path.DirectorySeparatorChar);
            builder.FailIfMissing = true;
            CloseConn();
            connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
        }

        public static void CloseConn()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }

        public static DataTable GetDataSet(string sql)
        {
            if (connection == null)
            {
                throw new InvalidOperationException("The database is not connected.");
            }
            DataTable table = new DataTable();
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, connection))
            {
                adapter.Fill(table);
            }
            return table;
        }
    }
}
