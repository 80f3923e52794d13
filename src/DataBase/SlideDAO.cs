/*
 * Reads and writes Slide rows through SqlSugar, using Time as the row key. Each method builds its
 * own client from DB, so DB.Init must have set the database path first. Query, Insert and Delete
 * trace errors and fall back to null, nothing or 0, while Update reports a failure in a message
 * box. GetAll, Clear and the update branch of InsertOrUpdate let exceptions propagate to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlSugar;
using System.Windows;
using DORVITRO.ViewModel;

namespace DORVITRO.DataBase
{
    public class SlideDAO
    {
        public static Slide Query(long time)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;
                // InSingle looks the value up as the primary key and yields null when no row
                // matches.
                return sugarClient.Queryable<Slide>().InSingle(time);
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "SlideDAO.Query");
                return null;
            }
        }

        public static List<Slide> GetAll()
        {
            DB client = new DB();
            SqlSugarClient sugarClient = client.Client;
            return sugarClient.Queryable<Slide>().ToList<Slide>();
        }
        public static void Insert(Slide slide)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;
                sugarClient.Insertable(slide).ExecuteCommand();
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "SlideDAO.Insert");
            }
        }

        public static void Update(Slide slide)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;
                // Writes every column of slide into the rows whose Time matches; if none match,
                // nothing is updated.
                sugarClient.Updateable(slide).Where(it => it.Time == slide.Time).ExecuteCommand();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Update DryingSlide DAO Failed");
                Console.WriteLine(ex.Message);
            }
        }

        public static void InsertOrUpdate(Slide slide)
        {
            // Query also returns null after a traced error, so a failed lookup leads to an insert
            // attempt as well.
            if (Query(slide.Time) == null)
            {
                Insert(slide);
            }
            else
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;
                // Unlike Update, this branch has no try block, so a failure here reaches the
                // caller.
                sugarClient.Updateable(slide).Where(it => it.Time == slide.Time).ExecuteCommand();
            }
        }

        /// <summary>
        /// Returns the number of rows deleted. Returns 0 both for no match and for any error, which
        /// is traced.
        /// </summary>
        public static int Delete(long time)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;
                return sugarClient.Deleteable<Slide>().In(it => it.Time, time).ExecuteCommand();
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "SlideDAO.Delete");
                return 0;
            }
        }

        public static void Clear()
        {
            DB client = new DB();
            SqlSugarClient sugarClient = client.Client;
            // Deletes every Slide row, then runs VACUUM on a separate connection so the database
            // file gives back the freed space.
            sugarClient.Deleteable<Slide>().With(SqlWith.RowLock).ExecuteCommand();
            client.ExecuteSql("VACUUM");
        }
    }
}
