using System;

namespace DORVITRO.Model
{
    /// <summary>
    /// StartTime is the primary key, so two records with the same start time cannot both be stored.
    /// </summary>
    public  class TestRecord
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        [SqlSugar.SugarColumn(IsPrimaryKey = true)]
        public Int64 StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public Int64 EndTime { get; set; }
        /// <summary>
        /// 动作次数
        /// </summary>
        public Int64 Count { get; set; }
        /// <summary>
        /// 动作间隔(ms)
        /// </summary>
        public int Interval { get; set; }
    }
}
