/*
 * Keeps a local SQLite table that maps a request id (jkid) to a stored result string, so a
 * repeated request can be answered from disk. DbPlugin must be assigned before InitDb, because
 * every operation goes through it. InitDb must run before Insert or Select. It builds the path
 * under the roaming application data folder, creates the folder and the database file when they
 * are missing, and makes sure the SDRelations table exists. dataBasePath is shared static state
 * and holds the full file path only after InitDb has finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GALDALIA.Plugin.Core;

namespace GALDALIA.SDChannel.Plugin
{
    /// <summary>
    /// 百望开票插件sqlite数据库操作类。
    /// 当前数据库文件位于:appdata/Roaming/BWBC/InvoiceBox
    /// </summary>
    public class BwInvoiceSqlite
    {
        /// <summary>
        /// Empty until InitDb runs; after that it holds the full database file path passed to every
        /// DbPlugin call.
        /// </summary>
        private static string dataBasePath = string.Empty;

        private static string dataBaseName = "BWInvoice.db";

        private static object lockObject = new object();

        /// <summary>
        /// Marked volatile so the unlocked first check in InitDb sees a true written by another
        /// thread; it is set only after the table exists.
        /// </summary>
        private static volatile bool isInitDb = false;

        public static IDatabase DbPlugin { get; set; }
        /// <summary>
        /// 初始化插件SqliteDatabase
        /// </summary>
        public static void InitDb()
        {
            // Double-checked locking: this check skips the lock once setup is done, and the inner
            // check stops a thread that waited on the lock from repeating setup.
            if (!isInitDb)
            {
                lock (lockObject)
                {
                    if (!isInitDb)
                    {
                        dataBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BWBC", "InvoiceBox");
                        DirectoryInfo di = new DirectoryInfo(dataBasePath);
                        if (!di.Exists)
                        {
                            di.Create();
                        }
                        // The same variable first holds the folder and from here on holds the
                        // database file inside it.
                        dataBasePath = Path.Combine(dataBasePath, dataBaseName);
                        FileInfo fi = new FileInfo(dataBasePath);
                        if (!fi.Exists)
                        {
                            // The file is created only when missing, so results already stored are
                            // kept across restarts.
                            DbPlugin.CreateDatabase(dataBasePath);
                        }
                        CreateTable();
                        isInitDb = true;
                    }
                }
            }
        }
        /// <summary>
        /// 创建表
        /// </summary>
        private static void CreateTable()
        {
            string table = "SDRelations";
            StringBuilder sb = new StringBuilder();
            // Queries the schema catalog; a returned row means the table already exists and
            // nothing is created.
            sb.Append($"SELECT * FROM sqlite_master WHERE type = 'table' AND tbl_name = '{table}';");
            var ds = DbPlugin.GetDataset(sb.ToString(), dataBasePath, null);
            if (ds.Tables.Count > 0 && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
            {
                return;
            }
            // The builder is not cleared, so the script run below is the catalog query followed by
            // the create statement.
            sb.AppendLine("create table SDRelations ");
            sb.AppendLine("(jkid varchar(20), result varchar(2000));");
            DbPlugin.RunSql(sb.ToString(), dataBasePath, null);
        }

        /// <summary>
        /// 数据入库
        /// </summary>
        public static bool InsertResultInfo(string jkid, string resultInfo)
        {
            // Single quotes are doubled so they stay literal inside the quoted SQL value; a null
            // id interpolates as empty text.
            jkid = jkid?.Replace("'", "''");
            resultInfo = resultInfo?.Replace("'", "''");
            string strSql = $@"Insert into SDRelations(jkid, result) 
                            values('{jkid}', '{resultInfo}')";
            // True when at least one row was affected; existing jkid values are not checked, so
            // repeated inserts add rows.
            return DbPlugin.RunSql(strSql, dataBasePath, null) > 0;
        }

        /// <summary>
        /// 查询结果
        /// </summary>
        public static string SelectResultTable(string jkid)
        {
            jkid = jkid?.Replace("'", "''");
            string selectSql = "SELECT * FROM SDRelations";
            selectSql += $" where jkid='{jkid}'";
            var ds = DbPlugin.GetDataset(selectSql, dataBasePath, null);
            // Only the first returned row is read; empty string when the dataset is null or
            // nothing matches.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["result"].ToString();
            }

            return string.Empty;
        }
    }
}
