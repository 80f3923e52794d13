/*
 * Reads and writes Axis configuration rows through SqlSugar, and each static method opens its own
 * client from new DB().Client. Query looks a row up by key and turns any exception into a logged
 * null, and IsExists and InsertOrUpdate both build on that null. The write methods report failure
 * in different ways: Insert logs through Trace, Update shows a message box, DeleteAxis returns 0,
 * and GetAll and the update path of InsertOrUpdate let exceptions reach the caller.
 */
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using DORVITRO.MotionControl.Model;

namespace DORVITRO.DataBase
{
    public class AxisDAO
    {
        public static Axis Query(int axisNO)
        {
            try
            {
                SqlSugarClient db = new DB().Client;
                // InSingle matches axisNO against the entity's primary key and gives null when no
                // row has it.
                return db.Queryable<Axis>().InSingle(axisNO);
            }
            catch (Exception ex)
            {
                DORVITRO.Util.Trace.OnException(ex, "AxisDAO.Query");
            }
            // Reached only after an exception, so to callers a database failure looks the same as
            // a missing axis.
            return null;
        }

        /// <summary>
        /// 加载所有的轴配置信息
        /// </summary>
        /// <returns></returns>
        public static List<Axis> GetAll()
        {
            SqlSugarClient db = new DB().Client;
            return db.Queryable<Axis>().ToList();
        }

        /// <summary>
        /// 新增轴参数
        /// </summary>
        /// <param name="a"></param>
        public static void Insert(Axis a)
        {
            try
            {
                SqlSugarClient db = new DB().Client;
                db.Insertable<Axis>(a).ExecuteCommand();
            }
            catch(Exception ex)
            {
                Util.Trace.OnException(ex, "AxisDAO.Insert");
            }
        }

        /// <summary>
        /// 修改轴参数
        /// </summary>
        /// <param name="a"></param>
        public static void Update(Axis a)
        {
            try
            {
                SqlSugarClient db = new DB().Client;
                // The Where limits the update to the row with the same AxisNO as a.
                db.Updateable<Axis>(a).Where(it => it.AxisNO == a.AxisNO).ExecuteCommand();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Update Axis DAO Failed");
                Console.WriteLine(ex.Message);
            }
        }
        
        /// <summary>
        /// 有就更新，没有就新增
        /// </summary>
        /// <param name="a"></param>
        public static void InsertOrUpdate(Axis a)
        {
            // A null from Query sends the record down the insert path, including a null caused by
            // a database error.
            if(Query(a.AxisNO)==null)
            {
                Insert(a);
                return;
            }
            SqlSugarClient db = new DB().Client;
            db.Updateable<Axis>(a).Where(it => it.AxisNO == a.AxisNO).ExecuteCommand();
        }

        /// <summary>
        /// 根据轴编号删除轴的配置信息
        /// </summary>
        /// <param name="axisNO"></param>
        /// <returns></returns>
        public static int DeleteAxis(int axisNO)
        {
            try
            {
                SqlSugarClient db = new DB().Client;
                // Returns the number of rows removed, which is 0 when no row has that axis number.
                return db.Deleteable<Axis>().In(it => it.AxisNO, axisNO).ExecuteCommand();
            }
            catch { }

            // Any exception is swallowed above, so a failure also yields 0.
            return 0;
        }

        public static bool IsExists(int axisNO)
        {
            return Query(axisNO) != null;
        }
    }
}
