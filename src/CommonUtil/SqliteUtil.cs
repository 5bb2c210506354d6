/*
 * Offers a thin layer over System.Data.SQLite for a database named without its extension. Every
 * method appends ".db" itself, so the name given to CreateNewDatabase and ConnectToDatabase must
 * match. The connection returned by ConnectToDatabase is what CreateTable, FillTable, ReadInfo and
 * CloseDatabase all expect. Each failure is logged and turned into false, an empty string or
 * nothing.
 */
using Gv_lcd_fw_update.Common;
using System;
using System.Data.SQLite;

namespace Gv_lcd_fw_update.CommonUtil
{
    public class SqliteUtil
    {
        public static bool CreateNewDatabase(string sDataBaseName)
        {
            try
            {
                // With "app" this creates app.db, the same file ConnectToDatabase("app") later
                // opens.
                SQLiteConnection.CreateFile(sDataBaseName + ".db");
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "CreateNewDatabase fail:" + e.Message);
                return false;
            }
        }

        public static bool ConnectToDatabase(string sDataBaseName, out SQLiteConnection m_dbConnection)
        {
            try
            {
                m_dbConnection = new SQLiteConnection(@"Data Source=" + sDataBaseName + @".db;Version=3;");
                m_dbConnection.Open();
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "ConnectToDatabase fail:" + e.Message);
                // Set to null so the out parameter is assigned on the failure path; callers must
                // check the bool before using it.
                m_dbConnection = null;
                return false;
            }
        }

        public static void CloseDatabase(SQLiteConnection m_dbConnection)
        {
            try
            {
                // A null connection throws here; the catch only logs it.
                m_dbConnection.Close();
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "CloseDatabase fail:" + e.Message);
            }
        }

        public static bool CreateTable(SQLiteConnection m_dbConnection, string sTableName, string sColumnInfo)
        {
            try
            {
                // The table name and column definitions are spliced into the SQL text as given, so
                // they must already be valid SQL fragments.
                string sql = "create table if not exists " + @sTableName + " (" + sColumnInfo + @")";
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "CreateTable fail:" + e.Message);
                return false;
            }
        }

        public static void FillTable(SQLiteConnection m_dbConnection, string sTableName, string sColumnName, string sInfoText)
        {
            try
            {
                string sql = "insert into " + @sTableName + " (" + sColumnName + ") values (@infoText)";
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                // Only the value is bound as a parameter, and a null value is stored as an empty
                // string.
                command.Parameters.AddWithValue("@infoText", sInfoText ?? "");
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Failures are only logged, and the caller cannot tell whether the row was
                // written.
                LogUtil.Error("SqliteUtil", "FillTable fail:" + e.Message);
            }
        }

        public static string ReadInfo(SQLiteConnection m_dbConnection, string sTableName, string sColumnName)
        {
            try
            {
                string sql = "select * from " + @sTableName;
                using (SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    string sRet = "";
                    // Each row overwrites sRet, so the last row returned wins. An empty table
                    // yields "".
                    while (reader.Read())
                    {
                        // A column name missing from the result throws, and the catch returns "".
                        sRet = reader[sColumnName].ToString();
                    }
                    return sRet;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "ReadInfo fail:" + e.Message);
                return "";
            }
        }
    }
}
