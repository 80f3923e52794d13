/*
 * Integration tests of the static SyvotorControler against a separate drive process reached over a
 * pseudo-terminal serial line. One ServoFixture is shared by every test in the class: it starts
 * the drive, opens the port, registers axes 1 to 4 with microstep 16 and lead 5, and closes the
 * port and kills the drive at the end. The tests share that drive and the static axis registry, so
 * positions and register values left by one test remain for the next.
 */
using System;
using System.Diagnostics;
using DORVITRO.Common;
using DORVITRO.MotionControl;
using DORVITRO.MotionControl.Model;
using DORVITRO.MotionControl.Syvotor;
using Xunit;

namespace DORVITRO.Tests
{
    /// <summary>
    /// Starts the drive stand-in (stubs/ServoDrive) on a pseudo-terminal and connects to it once:
    /// SyvotorControler is static, over one ModbusBase. The serial port needs the stubs/serialshim
    /// preload (LD_PRELOAD) in the test process.
    /// </summary>
    public class ServoFixture : IDisposable
    {
        public readonly Process Drive;
        public readonly bool NoDriveOpened, Opened;
        public string NoDriveError;

        public ServoFixture()
        {
            // The drive runs under mono from its own assembly, and the first line it writes to
            // standard output is read as the serial line to open.
            Drive = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(ServoDrive.Program).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string port = Drive.StandardOutput.ReadLine();
            // A line with nothing on it: a pseudo-terminal whose other end nobody answers.
            ServoDrive.Program.OpenPty(out string silentLine);
            // The error hook is set before the open on the silent line, so that open's message is
            // captured for the test to check.
            SyvotorControler.Instance.Value.ErrorMsg = msg => NoDriveError = msg;
            // The failed open comes first and the real one second; both results are kept for
            // ConnectFindsTheFourAxesAndReportsALineWithoutDrive.
            NoDriveOpened = SyvotorControler.OpenPort(silentLine, 1);
            Opened = SyvotorControler.OpenPort(port, 1);
            SyvotorControler.InitPort();
            for (int i = 1; i <= 4; i++)
            {
                // Microstep 16 and lead 5 match the values the tests pass to
                // UnitConverter.MMtoPulse when computing expected positions.
                Axes.AddOrUpdate(new Axis { AxisNO = i, Mince = 16, Lead = 5 });
            }
        }

        public void Dispose()
        {
            SyvotorControler.ClosePort();
            Drive.Kill();
            Drive.Dispose();
        }
    }

    public class ServoTests : IClassFixture<ServoFixture>
    {
        private readonly ServoFixture fixture;

        public ServoTests(ServoFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ConnectFindsTheFourAxesAndReportsALineWithoutDrive()
        {
            // The open on the line with no drive must have failed with the Chinese
            // open-port-failure text, and the later open to the drive must have succeeded.
            Assert.False(fixture.NoDriveOpened);
            Assert.Contains("打开端口失败", fixture.NoDriveError);
            Assert.True(fixture.Opened);
            Assert.Equal(4, SyvotorControler.GetMaxAxis());
            // Mbs lists 101 to 104 for the four axes found.
            Assert.Equal(new ushort[] { 101, 102, 103, 104 }, SyvotorControler.Instance.Value.Mbs);
            // A later failed open leaves the open line in use.
            ServoDrive.Program.OpenPty(out string silentLine);
            Assert.False(SyvotorControler.OpenPort(silentLine, 1));
            Assert.NotNull(SyvotorControler.ReadState(1));
        }

        [Fact]
        public void MovesInMillimetresEndAtTheirPulses()
        {
            // Axis 1 goes to 5 mm, then back 2 mm to 3 mm, and each result is compared in pulses
            // at microstep 16 and lead 5.
            Assert.True(SyvotorControler.MoveAbs(1, 5.0, true, 1000));
            Assert.Equal(UnitConverter.MMtoPulse(5, 16, 5), SyvotorControler.ReadState(1).Position);
            Assert.True(SyvotorControler.MoveRel(1, -2.0, true, 5, 1000));
            Assert.Equal(UnitConverter.MMtoPulse(3, 16, 5), SyvotorControler.ReadState(1).Position);
            // Still relative: setting a position moves by it, and the wait ends there.
            Assert.True(SyvotorControler.SetPos(1, 1.0, true, 5, 1000));
            Assert.Equal(UnitConverter.MMtoPulse(4, 16, 5), SyvotorControler.ReadState(1).Position);
        }

        [Fact]
        public void ToOriginLeavesTheAxesOnZero()
        {
            // Moving axis 2 to 1000 first makes the homing below start from a position that is not
            // on zero.
            SyvotorControler.MoveAbs(2, 1000);
            Assert.False(SyvotorControler.ReadState(2).IsOnZero);
            Assert.True(SyvotorControler.ToOrigin(new[] { 2, 3 }, true, 5, 1000));
            var state = SyvotorControler.ReadState(2);
            Assert.True(state.IsOnZero && SyvotorControler.ReadState(3).IsOnZero);
            Assert.Equal(0, state.Position);
        }

        [Fact]
        public void EnableShowsInTheState()
        {
            SyvotorControler.SetEnable(3, true);
            Assert.True(SyvotorControler.ReadState(3).IsEnabled);
            SyvotorControler.SetEnable(3, false);
            Assert.False(SyvotorControler.ReadState(3).IsEnabled);
        }

        [Fact]
        public void PositionCheckGivesUpAfterItsTimeout()
        {
            var watch = Stopwatch.StartNew();
            // Position 123456 is never reached, so the check runs until its 100 ms limit. The 5000
            // ms bound only catches a wait that does not end.
            Assert.False(SyvotorControler.PositionCheck(4, 123456, 20, 100));
            Assert.InRange(watch.ElapsedMilliseconds, 100, 5000);
            // No drive answers on slave 9: each read fails, and the waits still end in false.
            Axes.AddOrUpdate(new Axis { AxisNO = 9, Mince = 16, Lead = 5 });
            Assert.False(SyvotorControler.PositionCheck(9, 100, 50, 50));
            Assert.False(SyvotorControler.PositionCheck(new[] { 9 }, new[] { 1.0 }, 50, 50));
            Assert.False(SyvotorControler.ToOrigin(new[] { 9 }, true, 50, 50));
        }

        [Fact]
        public void LightReadsBack()
        {
            SyvotorControler.LightSwitch(1, true);
            Assert.True(SyvotorControler.CheckLight(1));
            SyvotorControler.LightSwitch(1, false);
            Assert.False(SyvotorControler.CheckLight(1));
            // The board has no light 20: the read fails and the light counts as off.
            Assert.False(SyvotorControler.CheckLight(20));
        }

        [Fact]
        public void CentrifugeWritesSpeedAndPwm()
        {
            // The drive's ratios are 1310720/128 = 10240 and 2500/250 = 10: 6000*10240/(10*60) = 102400.
            SyvotorControler.PPMode(6000, 70000);
            // Reading address 6 back must show what PPMode wrote: the speed 102400 at register
            // 1016 and 70000 at register 999, each in two registers.
            Assert.Equal(ByteConverter.Split2BigEndion(102400), SyvotorControler.ReadHoldingRegisters(6, 1016, 2));
            Assert.Equal(ByteConverter.Split2BigEndion(70000), SyvotorControler.ReadHoldingRegisters(6, 999, 2));
            SyvotorControler.PWMOuput(100000, 30, 2000, 70);
            // 100000 is 0x186A0, so the first two registers hold its low word 0x86A0 and then its
            // high word 1. The other values follow as written, with a 0 register after 2000.
            Assert.Equal(new ushort[] { 0x86A0, 1, 30, 2000, 0, 70 }, SyvotorControler.ReadHoldingRegisters(6, 582, 6));
        }

        [Fact]
        public void SetMinceWritesTheIndex()
        {
            // Microstep 8 is stored as index 3 in register 34, one below the index 4 that
            // UnitConverter gives for microstep 16.
            SyvotorControler.SetMince(1, 8);
            Assert.Equal(new ushort[] { 3 }, SyvotorControler.ReadHoldingRegisters(1, 34, 1));
        }
    }
}
