/*
 * Holds one axis's stored settings as a SqlSugar-mapped row, keyed by axis number. The columns
 * marked nullable include Lead and Mince, which the controller uses for mm-to-pulse conversion,
 * and the A, B and C points.
 */
using System;

namespace DORVITRO.MotionControl.Model
{
    public class Axis
    {
        /// <summary>
        /// AxisNO is the primary key, so each axis number can have only one row.
        /// </summary>
        [SqlSugar.SugarColumn(IsPrimaryKey =true)]
        public int AxisNO { get; set; }
        public string AxisName { get; set; }
        public int Type { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public bool isPDir { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public double Lead { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public int Mince { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public int ZeroDir { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public int ZeroEdge { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public double APoint { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public double BPoint { get; set; }
        [SqlSugar.SugarColumn(IsNullable =true)]
        public double CPoint { get; set; }
    }
}
