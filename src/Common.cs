/*
 * Helpers for a setup program that query a SQL Server instance. One fills a combo box with the
 * names of databases that contain a marker table. The other finds the folder holding the master
 * database's data file. Each method opens and disposes its own connection from the given string,
 * and no state is kept between calls, so they can be called in any order.
 */
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Garrotro.ProjectMate.Setup
{
    class Common
    {

        #region Sql

        /// <summary>
        /// Checks every online database the login can access, with dynamic SQL, so QUOTENAME keeps names with
        /// spaces or brackets valid. Only databases holding a table with exactly this marker name
        /// are returned, sorted by name.
        /// </summary>
        private const string DatabaseListSql =
@"DECLARE databaseCursor CURSOR LOCAL FORWARD_ONLY READ_ONLY FOR SELECT [name] FROM sys.databases WHERE state_desc = 'ONLINE' AND HAS_DBACCESS([name]) = 1
DECLARE @dbname sysname
OPEN databaseCursor
DECLARE @dbs TABLE ([name] sysname not null)

FETCH NEXT FROM databaseCursor INTO @dbname
WHILE @@FETCH_STATUS = 0
BEGIN
	DECLARE @sql nvarchar(max)
	SET @sql = N'SELECT @tableName = [name] FROM ' + QUOTENAME(@dbname) + N'.sys.tables WHERE [name]=''F41AB0F8-FDF0-4FAD-9B71-8F17B4A51B53'''
	DECLARE @tableName sysname
	SET @tableName = NULL
	EXEC sp_executesql @sql, N'@tableName sysname OUTPUT', @tableName OUTPUT
	IF @tableName IS NOT NULL
	BEGIN
		INSERT INTO @dbs VALUES(@dbname)
	END
	FETCH NEXT FROM databaseCursor INTO @dbname
END

CLOSE databaseCursor
DEALLOCATE databaseCursor

SELECT [name] FROM @dbs ORDER BY [name]
";

        #endregion

        #region Public methods

        public static void FillComboWithExistingDatabases(ComboBox combo, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (
                    SqlCommand cmd = new SqlCommand(DatabaseListSql, conn)
                    )
                {
                    // The combo is cleared only after the connection opens and the batch starts
                    // running, so a connection or query error throws and leaves the existing items
                    // in place.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        combo.Items.Clear();
                        while (reader.Read())
                        {
                            // Names arrive already sorted by the batch's ORDER BY, so the combo
                            // shows them alphabetically without sorting here.
                            combo.Items.Add(
                                reader.GetString(0)
                                );
                        }
                    }
                }
            }
        }
        public static string GetDataLocation(string connectionString)
        {
            // Without ORDER BY, "top 1" takes whichever rows file the server returns first.
            string sql = @"select top 1 [physical_name] from sys.master_files WHERE database_id = DB_ID('master') AND type_desc = 'ROWS'";

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // Keeps only the directory part, so a physical_name of C:\Data\master.mdf
                    // yields C:\Data.
                    return System.IO.Path.GetDirectoryName ((string) cmd.ExecuteScalar());
                }
            }
        }

        #endregion
    }
}
