/*
 * Checks the DAO classes against the store: each test empties its table, writes rows through the
 * DAO insert and update calls, and reads them back. xUnit builds a new instance per test, so the
 * constructor makes the tables before every test.
 */
using System.IO;
using DORVITRO.DataBase;
using DORVITRO.Model;
using DORVITRO.MotionControl.Model;
using DORVITRO.ViewModel;
using Xunit;

namespace DORVITRO.Tests
{
    /// <summary>
    /// The store in GHSQDB under the test's folder. DB.Init sets the file, then its CreateTable names
    /// MessageBox, which Mono cannot load; the tables are made with CreateTable's own calls instead.
    /// </summary>
    public class StoreTests
    {
        public StoreTests()
        {
            // Only FileNotFoundException is swallowed; any other exception from DB.Init still
            // fails the test.
            try
            {
                DB.Init();
            }
            catch (FileNotFoundException)
            {
            }
            new DB().Client.CodeFirst.InitTables(typeof(Axis));
            new DB().Client.CodeFirst.InitTables(typeof(Slide));
            new DB().Client.CodeFirst.InitTables(typeof(TestRecord));
        }

        [Fact]
        public void AxisDAOKeepsOneRowPerAxis()
        {
            // Emptying the table first lets the count of 3 below hold whatever earlier runs left
            // in the file.
            foreach (var axis in AxisDAO.GetAll())
                AxisDAO.DeleteAxis(axis.AxisNO);
            AxisDAO.Insert(new Axis { AxisNO = 1, AxisName = "X", Lead = 5, Mince = 16 });
            AxisDAO.Insert(new Axis { AxisNO = 2, AxisName = "Y" });
            // A second Insert with AxisNO 1 must keep the first row, so the name stays "X", not
            // "again".
            AxisDAO.Insert(new Axis { AxisNO = 1, AxisName = "again" });
            Assert.Equal("X", AxisDAO.Query(1).AxisName);

            // The quotes and comment marks must be stored as plain text, and the later count of 3
            // shows the table still exists.
            AxisDAO.InsertOrUpdate(new Axis { AxisNO = 2, AxisName = "Y'; DROP TABLE Axis; --", APoint = 12.5 });
            AxisDAO.InsertOrUpdate(new Axis { AxisNO = 3, AxisName = "Z", isPDir = true });
            Assert.Equal(12.5, AxisDAO.Query(2).APoint);
            Assert.Equal("Y'; DROP TABLE Axis; --", AxisDAO.Query(2).AxisName);
            Assert.True(AxisDAO.Query(3).isPDir);
            Assert.Equal(3, AxisDAO.GetAll().Count);
            Assert.Null(AxisDAO.Query(7));

            // DeleteAxis returns the rows removed: 1 for the existing axis, then 0 once it is
            // gone.
            Assert.Equal(1, AxisDAO.DeleteAxis(3));
            Assert.Equal(0, AxisDAO.DeleteAxis(3));
            Assert.False(AxisDAO.IsExists(3));
        }

        [Fact]
        public void SlideDAOStoresAndDeletesLongKeys()
        {
            SlideDAO.Clear();
            // Keys such as 1700000000001 exceed the int range, so the round trip checks that long
            // keys survive.
            SlideDAO.Insert(new Slide { Time = 1700000000001 });
            SlideDAO.InsertOrUpdate(new Slide { Time = 1700000000123 });
            // Repeating InsertOrUpdate with the same key must not add a row, so the count stays 2.
            SlideDAO.InsertOrUpdate(new Slide { Time = 1700000000123 });
            Assert.Equal(2, SlideDAO.GetAll().Count);
            Assert.Equal(1, SlideDAO.Delete(1700000000123));
            Assert.Null(SlideDAO.Query(1700000000123));
            SlideDAO.Clear();
            Assert.Empty(SlideDAO.GetAll());
        }

        [Fact]
        public void TestRecordDAOUpdatesOneColumnAtATime()
        {
            TestRecordDAO.Clear();
            TestRecordDAO.Insert(new TestRecord { StartTime = 1700000000456, EndTime = 1700000000500, Count = 3, Interval = 20 });
            // Only Count changes, so EndTime 1700000000500 must survive; after UpdateEndTime,
            // Count 9 and Interval 20 must survive in turn.
            TestRecordDAO.UpdateCout(1700000000456, 9);
            var record = TestRecordDAO.Query(1700000000456);
            Assert.Equal(9, record.Count);
            Assert.Equal(1700000000500, record.EndTime);
            TestRecordDAO.UpdateEndTime(1700000000456, 1700000009999);
            record = TestRecordDAO.Query(1700000000456);
            Assert.Equal(9, record.Count);
            Assert.Equal(1700000009999, record.EndTime);
            Assert.Equal(20, record.Interval);

            Assert.Equal(0, TestRecordDAO.Delete(42));
            TestRecordDAO.Clear();
            Assert.Empty(TestRecordDAO.GetAll());
        }
    }
}
