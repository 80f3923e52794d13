/*
 * Unit tests for the shared helpers: conversion between millimetres, pulses and microstep indexes,
 * time-stamp formatting and day naming, the static axis registry, and fitting a size inside a
 * limit. The time tests set the current culture to invariant before formatting anything. The axis
 * test writes into the same static registry that the servo tests fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using DORVITRO.Common;
using DORVITRO.MotionControl;
using DORVITRO.MotionControl.Model;
using DORVITRO.Util;
using Xunit;

namespace DORVITRO.Tests
{
    public class UnitConverterTests
    {
        [Fact]
        public void ConvertsMillimetresAndPulses()
        {
            // 5 mm at microstep 16 and lead 5 is expected to be 3200 pulses, and PulseToMM and
            // PulseToLead must both turn 3200 back into 5. The IMC variants use a different scale,
            // where 10 mm is 32 pulses.
            Assert.Equal(3200, UnitConverter.MMtoPulse(5, 16, 5));
            Assert.Equal(5, UnitConverter.PulseToMM(3200, 16, 5));
            Assert.Equal(5, UnitConverter.PulseToLead(3200, 5, 16));
            Assert.Equal(32, UnitConverter.MMtoPulse_IMC(10, 16, 5));
            Assert.Equal(10, UnitConverter.PulseToMM_IMC(32, 16, 5));
        }

        [Fact]
        public void MapsMicrostepsToIndexesAndBack()
        {
            // Microstep 16 and index 4 map to each other. Microstep 3 gives index 0, and index 9
            // gives microstep 32.
            Assert.Equal(4, UnitConverter.MinceToIndex(16));
            Assert.Equal(16, UnitConverter.IndexToMince(4));
            Assert.Equal(0, UnitConverter.MinceToIndex(3));
            Assert.Equal(32, UnitConverter.IndexToMince(9));
        }
    }

    public class TimeUtilTests
    {
        [Fact]
        public void FormatsMillisecondStampsFromTheLocalEpoch()
        {
            // In .NET format strings '/' and ':' are replaced by the current culture's separators.
            // The invariant culture keeps them literal for both ToString and ParseExact, which
            // uses the current culture when the provider is null.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var epoch = DateTime.ParseExact(TimeUtil.ToFullDateTime(0), "yy/MM/dd HH:mm:ss.FFF", null);
            // Stamp 0 is the Unix epoch shown in local time, so any UTC offset from -14 to +14
            // hours puts it between these two bounds.
            Assert.InRange(epoch, new DateTime(1969, 12, 31, 10, 0, 0), new DateTime(1970, 1, 1, 14, 0, 0));
            // Each stamp takes the local offset of its own day: the test host runs in Europe/Berlin,
            // where 1 July 2023 12:00 UTC is 14:00, not the 13:00 of the 1970 offset.
            foreach (long stamp in new[] { 1700000003004, 1688212800000 })
            {
                // The expected text comes from the platform's own UTC-to-local conversion at each
                // stamp, so ToHMF and ToDateTime must use the offset of that date.
                var local = DateTimeOffset.FromUnixTimeMilliseconds(stamp).LocalDateTime;
                Assert.Equal(local.ToString("HH:mm:ss.FFF"), TimeUtil.ToHMF(stamp));
                Assert.Equal(local.ToString("yy/MM/dd HH:mm:ss"), TimeUtil.ToDateTime(stamp));
            }
        }

        [Fact]
        public void ConvertDataNamesRecentDays()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var today = DateTime.Now.Date;
            // A time today gives the time alone. Yesterday and the day before get a day word: 8.5
            // hours after yesterday's midnight reads 8:30, and one hour before yesterday's
            // midnight is 23:00 on the day before yesterday.
            Assert.Equal("0:05", TimeUtil.ConvertData(today.AddMinutes(5)));
            Assert.Equal("昨天 8:30", TimeUtil.ConvertData(today.AddDays(-1).AddHours(8.5)));
            Assert.Equal("前天 23:00", TimeUtil.ConvertData(today.AddDays(-1).AddHours(-1)));
            // Ten days back falls in the previous year during early January, so the expected
            // format is chosen by year. Within the current year it is month and day; otherwise a
            // two-digit year is added, as the 2020 date shows.
            var earlier = today.AddDays(-10).AddHours(9);
            Assert.Equal(earlier.ToString(earlier.Year == today.Year ? "M/d H:mm" : "yy/M/d H:mm"), TimeUtil.ConvertData(earlier));
            Assert.Equal("20/6/1 9:05", TimeUtil.ConvertData(new DateTime(2020, 6, 1, 9, 5, 0)));
        }

        [Fact]
        public void IsSameDayComparesWholeDays()
        {
            // Day boundaries sit at whole multiples of MSPerDay. 5 ms past one stays on that day,
            // while 1 ms before MSPerDay*11 belongs to the previous day.
            Assert.True(TimeUtil.IsSameDay(TimeUtil.MSPerDay * 10 + 5, TimeUtil.MSPerDay * 10));
            Assert.False(TimeUtil.IsSameDay(TimeUtil.MSPerDay * 11, TimeUtil.MSPerDay * 11 - 1));
        }
    }

    public class AxesTests
    {
        [Fact]
        public void RegistersReplacesAndMissesAxes()
        {
            // Axis numbers 101, 102 and 199 stay apart from 1 to 4 and 9, which the servo fixture
            // and tests register in the same static registry.
            Axes.AddOrUpdate(new List<Axis> { new Axis { AxisNO = 101, APoint = 1 }, new Axis { AxisNO = 102, BPoint = 2 } });
            var replaced = new Axis { AxisNO = 102, BPoint = 7, CPoint = 3 };
            // Adding number 102 again swaps in the new object itself rather than merging values.
            // An unregistered number gives null and a point of 0.
            Axes.AddOrUpdate(replaced);
            Assert.Equal(1, Axes.GetPointA(101));
            Assert.Same(replaced, Axes.Get(102));
            Assert.Equal(7, Axes.GetPointB(102));
            Assert.Equal(3, Axes.GetPointC(102));
            Assert.Null(Axes.Get(199));
            Assert.Equal(0, Axes.GetPointA(199));
        }
    }

    public class ControlUtilTests
    {
        [Fact]
        public void FitsSizesInsideTheLimit()
        {
            // The scale is the smaller of the width and height ratios. 1000/2000 = 0.5 and
            // 400/1000 = 0.4 give 0.4, so 2000x1000 becomes 800x400. The tall case mirrors this,
            // and a size already inside the limit keeps scale 1.
            Assert.Equal(new Size(800, 400), ControlUtil.GetControlSize(new Size(2000, 1000), new Size(1000, 400), out double wide));
            Assert.Equal(0.4, wide);
            Assert.Equal(new Size(400, 800), ControlUtil.GetControlSize(new Size(1000, 2000), new Size(400, 1000), out double tall));
            Assert.Equal(0.4, tall);
            Assert.Equal(new Size(300, 200), ControlUtil.GetControlSize(new Size(300, 200), new Size(400, 1000), out double none));
            Assert.Equal(1, none);
        }
    }
}
