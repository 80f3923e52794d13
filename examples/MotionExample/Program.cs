/*
 * Opens the drive port given as the only argument, registers axes 1 to 4 under the names the
 * controller reports, enables axis 1, moves it to 5 mm and then by -2 mm, prints each reported
 * axis state in pulses and millimetres, switches light 1 on and closes the port; exit code 2 means
 * no port was given, 1 that it failed to open.
 */
using System;
using DORVITRO.Common;
using DORVITRO.MotionControl;
using DORVITRO.MotionControl.Model;
using DORVITRO.MotionControl.Syvotor;

namespace DORVITRO.Examples
{
    /// <summary>
    /// Drives the servo axes and a light over the serial line: MotionExample PORT (the drives' COM
    /// port; here the drive stand-in's pseudo-terminal).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: MotionExample PORT");
                return 2;
            }
            // Set ahead of OpenPort, so anything passed to ErrorMsg from then on reaches the
            // console.
            SyvotorControler.Instance.Value.ErrorMsg = msg => Console.WriteLine("error: " + msg);
            if (!SyvotorControler.OpenPort(args[0], 1))
            {
                return 1;
            }
            SyvotorControler.InitPort();
            Console.WriteLine($"{SyvotorControler.GetMaxAxis()} axes, models {string.Join(", ", SyvotorControler.Instance.Value.Mbs)}");
            for (byte i = 1; i <= 4; i++)
            {
                // Mince and Lead are what PulseToMM uses below to turn an axis's pulse count into
                // millimetres.
                Axes.AddOrUpdate(new Axis { AxisNO = i, AxisName = SyvotorControler.GetAxisName(i), Mince = 16, Lead = 5 });
            }

            SyvotorControler.SetEnable(1, true);
            Console.WriteLine("axis 1 to 5 mm: " + SyvotorControler.MoveAbs(1, 5.0, true));
            Console.WriteLine("axis 1 by -2 mm: " + SyvotorControler.MoveRel(1, -2.0, true));
            // A null result from ReadAllStates prints no states instead of throwing.
            foreach (var state in SyvotorControler.ReadAllStates() ?? new MotorState[0])
            {
                var axis = Axes.Get(state.AxisId);
                Console.WriteLine($"axis {axis.AxisName}: {state.Position} pulses ({UnitConverter.PulseToMM(state.Position, axis.Mince, axis.Lead)} mm), enabled {state.IsEnabled}, moving {state.IsMoving}, on zero {state.IsOnZero}, error {state.IsError}");
            }

            SyvotorControler.LightSwitch(1, true);
            Console.WriteLine("light 1 on: " + SyvotorControler.CheckLight(1));
            SyvotorControler.ClosePort();
            return 0;
        }
    }
}
