/*
 * Reads and writes TestRecord rows keyed by StartTime, and each method builds its own client from
 * DB, which needs DB.Init to have run. Besides whole-row inserts and updates, UpdateCout and
 * UpdateEndTime change a single column of one record in place. Query, Insert and Delete trace
 * errors and return null, nothing or 0, and Update shows a message box. GetAll, Clear, the
 * single-column updates and the update branch of InsertOrUpdate let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlSugar;
using System.Windows;
using DORVITRO.Model;

namespace DORVITRO.DataBase
{
    public class TestRecordDAO
    {
        public static TestRecord Query(long startTime)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;
                // InSingle treats startTime as the primary key and gives null when no record has
                // it.
                return sugarClient.Queryable<TestRecord>().InSingle(startTime);
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "TestRecordDAO.Query");
                return null;
            }
        }

        public static List<TestRecord> GetAll()
        {
            DB client = new DB();
            SqlSugarClient sugarClient = client.Client;
            return sugarClient.Queryable<TestRecord>().ToList();
        }
        public static void Insert(TestRecord tr)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;

                sugarClient.Insertable(tr).ExecuteCommand();
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "TestRecordDAO.Insert");
            }
        }

        public static void Update(TestRecord tr)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;

                sugarClient.Updateable(tr).Where(it =>
                it.StartTime == tr.StartTime).ExecuteCommand();
            }
            catch (Exception ex)
            {
                // The message is fixed text, and the exception detail goes only to the console.
                MessageBox.Show("Update Axis DAO Failed");
                Console.WriteLine(ex.Message);
            }
        }

        public static void InsertOrUpdate(TestRecord tr)
        {
            // A null from Query can mean a traced error as well as no matching record, and both
            // cases lead to Insert.
            if (Query(tr.StartTime) == null)
            {
                Insert(tr);
            }
            else
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;

                // No try block here, so an update failure propagates instead of being shown or
                // traced.
                sugarClient.Updateable(tr).Where(it =>
                it.StartTime == tr.StartTime).ExecuteCommand();
            }
        }

        public static void UpdateCout(long startTime, long count)
        {
            DB client = new DB();
            SqlSugarClient sugarClient = client.Client;
            // Only Count is written, and other columns keep their values. For example,
            // UpdateCout(1000, 5) sets Count to 5 on the record whose StartTime is 1000, and does
            // nothing if no record has that StartTime.
            sugarClient.Updateable<TestRecord>()
                .SetColumns(it => new TestRecord() { Count = count })
                .Where(it => it.StartTime == startTime).ExecuteCommand();
        }

        public static void UpdateEndTime(long startTime, long endTime)
        {
            DB client = new DB();
            SqlSugarClient sugarClient = client.Client;
            // Same single-column pattern as UpdateCout, writing only EndTime for the matching
            // StartTime.
            sugarClient.Updateable<TestRecord>()
                .SetColumns(it => new TestRecord() { EndTime = endTime })
                .Where(it => it.StartTime == startTime).ExecuteCommand();
        }

        /// <summary>
        /// Returns the number of rows deleted. Errors also return 0, and are traced.
        /// </summary>
        public static int Delete(long startTime)
        {
            try
            {
                DB client = new DB();
                SqlSugarClient sugarClient = client.Client;
                return sugarClient.Deleteable<TestRecord>().In(it => it.StartTime, startTime).ExecuteCommand();
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "TestRecordDAO.Delete");
                return 0;
            }
        }

        public static void Clear()
        {
            DB client = new DB();
            SqlSugarClient sugarClient = client.Client;
            // Removes all records first, then VACUUM through ExecuteSql shrinks the file. A VACUUM
            // failure is traced, not thrown.
            sugarClient.Deleteable<TestRecord>().With(SqlWith.RowLock).ExecuteCommand();
            client.ExecuteSql("VACUUM");
        }
    }
}
