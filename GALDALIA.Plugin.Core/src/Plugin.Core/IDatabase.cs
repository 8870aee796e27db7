/*
 * Database plugin contract: create a database file, query into a DataSet, or execute a statement.
 * Every call names the database file and passes named parameters.
 */
using System.Collections.Generic;
using System.Data;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 数据库插件（SysSqlite），参数以@名称传入
    /// </summary>
    public interface IDatabase
    {
        void CreateDatabase(string dbFilePath);

        DataSet GetDataset(string sql, string dbFilePath, IDictionary<string, object> parameters);

        /// <summary>
        /// 执行语句，返回影响的行数
        /// </summary>
        int RunSql(string sql, string dbFilePath, IDictionary<string, object> parameters);
    }
}
