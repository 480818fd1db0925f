// Stand-in for the invoicing program's start file. It does what that program's install does for
// this library: records the install folder (the folder above Bin) in the registry and creates the
// invoice database Bin/cc3268.dll, with the tables and columns this library reads, if it is missing.
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Aisino.Framework.Startup
{
    internal static class Program
    {
        private const string LineColumns =
            " (FPZL TEXT, FPDM TEXT, FPHM INTEGER, FPMXXH INTEGER, FPHXZ INTEGER NOT NULL DEFAULT 0, SPMC TEXT, JE REAL, SLV REAL," +
            " SE REAL, SL REAL, DJ REAL, GGXH TEXT, SPSM TEXT, HSJBZ INTEGER NOT NULL DEFAULT 0, JLDW TEXT);";

        private const string Schema =
            "CREATE TABLE XXFP (FPZL TEXT, FPDM TEXT, FPHM INTEGER, KPRQ DATETIME, BZ TEXT, XSDJBH TEXT, KPR TEXT, FHR TEXT, SKR TEXT," +
            " BSZT INTEGER, ZFBZ INTEGER NOT NULL DEFAULT 0, XFBZ INTEGER NOT NULL DEFAULT 0, DYBZ INTEGER NOT NULL DEFAULT 0," +
            " ZYSPMC TEXT, HJJE REAL, SLV REAL, HJSE REAL, GFMC TEXT, GFSH TEXT, GFDZDH TEXT, GFYHZH TEXT, XFMC TEXT, XFSH TEXT," +
            " XFDZDH TEXT, XFYHZH TEXT, QDBZ INTEGER NOT NULL DEFAULT 0, MDD TEXT, CM TEXT, TYDH TEXT, YSHWXX TEXT, JQBH TEXT, QYD TEXT," +
            " YYZZH TEXT, HYBM TEXT, SCCJMC TEXT, XSBM TEXT, XFDZ TEXT, KHYHMC TEXT, ZHD TEXT, XHD TEXT, XFDH TEXT, KHYHZH TEXT," +
            " YYSBZ TEXT NOT NULL DEFAULT '0000000000');" +
            "CREATE TABLE XXFP_MX" + LineColumns + "CREATE TABLE XXFP_XHQD" + LineColumns;

        private static void Main()
        {
            string bin = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe"))
            {
                key.SetValue("Path", Path.GetDirectoryName(bin));
            }
            string database = Path.Combine(bin, "cc3268.dll");
            if (File.Exists(database))
            {
                return;
            }
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(Schema, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
