/*
 * Holds one process-wide table of Axis objects keyed by their AxisNO, shared by all callers
 * through static members. Entries are stored or replaced whole, and lookups give null, or 0 for a
 * point, when the number was never registered.
 */
using DORVITRO.MotionControl.Model;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DORVITRO.MotionControl
{
    public  static class Axes
    {
        private static ConcurrentDictionary<int, Axis> axes = new ConcurrentDictionary<int, Axis>();
        public static Axis Get(int axisNO)
        {
            if (axes.ContainsKey(axisNO))
                return axes[axisNO];
            return null;
        }
        public static Axis[] GetAll()
        {
            return axes.Values.ToArray();
        }
        public static void AddOrUpdate(Axis a)
        {
            // An existing entry with the same AxisNO is replaced by a, so the latest call for a
            // number wins.
            axes.AddOrUpdate(a.AxisNO, a, (key, oldValue) => a);
        }
        public static void AddOrUpdate(List<Axis> axisList)
        {
            foreach(var a in axisList)
                axes.AddOrUpdate(a.AxisNO, a, (key, oldValue) => a);
        }

        /// <summary>
        /// An unregistered number reads as 0, the same as a point at 0, so use Get to test whether
        /// the axis exists.
        /// </summary>
        public static double GetPointA(int axisNO)
        {
            if (axes.ContainsKey(axisNO))
                return axes[axisNO].APoint;
            return 0;
        }
        public static double GetPointB(int axisNO)
        {
            if (axes.ContainsKey(axisNO))
                return axes[axisNO].BPoint;
            return 0;
        }
        public static double GetPointC(int axisNO)
        {
            if (axes.ContainsKey(axisNO))
                return axes[axisNO].CPoint;
            return 0;
        }
    }
}
