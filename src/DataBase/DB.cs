/*
 * Holds the SQLite file path and hands out SqlSugar clients bound to it for the DAO classes. Init
 * must run before any other use: it sets the path under the application directory and creates the
 * Axis, Slide and TestRecord tables code-first, showing any failure in a message box. ExecuteSql
 * runs raw statements on its own SQLiteConnection and traces errors instead of throwing them.
 */
using System;
using System.Windows;
using System.Data.SQLite;
using SqlSugar;
using DORVITRO.Model;
using DORVITRO.MotionControl.Model;
using DORVITRO.ViewModel;

namespace DORVITRO.DataBase
{
    public class DB
    {
        /// <summary>
        /// Stays empty until Init sets it, so any connection made before Init gets "DataSource="
        /// with no file.
        /// </summary>
        private static string dbFile = string.Empty;
        public static string DataSource { get { return "DataSource=" + dbFile; } }    // "DataSource=XXYXX.db" for SQLite

        public SqlSugarClient Client { 
            get 
            { 
                // Each read of Client builds a new client. With IsAutoCloseConnection set, the
                // connection closes after every operation. Key columns come from attributes on the
                // entity types.
                return new SqlSugarClient(   
                    new ConnectionConfig() 
                    {
                        ConnectionString = DataSource,
                        DbType = SqlSugar.DbType.Sqlite, 
                        IsAutoCloseConnection = true,
                        InitKeyType = InitKeyType.Attribute
                    }
                ); 
            }   
        }
        public static void Init()
        {
            dbFile = DORVITRO.Util.DirectoryUtil.AppDir + "GHSQDB";
            CreateTable();
        }
        private static void CreateTable()
        {
            try
            {
                DB db = new DB();
                db.Client.CodeFirst.InitTables(typeof(Axis));
                db.Client.CodeFirst.InitTables(typeof(Slide));
                db.Client.CodeFirst.InitTables(typeof(TestRecord));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        public void ExecuteSql(string sqlStr)
        {
            try
            {
                using (var con = new SQLiteConnection("data source = " + dbFile))
                {
                    using (var cmd = new SQLiteCommand())
                    {
                        cmd.Connection = con;
                        con.Open();
                        cmd.CommandText = sqlStr;
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "ExecuteSql");
            }
        }
    }
}
