// The host's part for speedtest, as ScriptHookVDotNet and the game would play it: it puts the
// player in each car, creates the script, presses its keys and ticks it while the car drives.
// Usage: example <race type 0-4> <car> <acceleration in m/s²> [<car> <acceleration> ...]
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;

public static class Program
{
    public static void Main(string[] args)
    {
        int raceType = int.Parse(args[0]);
        speedtest script = null;
        // Car and acceleration come in pairs; a car without an acceleration is skipped.
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            var car = new Vehicle { DisplayName = args[i] };
            Game.Player.Character.CurrentVehicle = car;
            // One script for all cars, so its results table keeps every run.
            if (script == null)
            {
                script = new speedtest();
            }
            script.PressKey(Keys.U);
            script.RaiseTick();
            // Z only before the first run, since the race type stays set and Z also clears the
            // table.
            if (i == 1)
            {
                for (int z = 0; z < raceType; z++)
                {
                    script.PressKey(Keys.Z);
                }
            }
            Drive(script, car, float.Parse(args[i + 1], CultureInfo.InvariantCulture));
            foreach (var text in UI.Texts)
            {
                Console.WriteLine(text.Position.X + "," + text.Position.Y + "\t" + text.Caption);
            }
            Console.WriteLine();
        }
    }

    // Drives the car from standstill at a m/s² in real time, a frame about every 16 ms,
    // until the HUD shows the results or the abort.
    private static void Drive(speedtest script, Vehicle car, float a)
    {
        var clock = Stopwatch.StartNew();
        string state;
        do
        {
            Thread.Sleep(16);
            float t = (float)clock.Elapsed.TotalSeconds;
            // From rest: at 30 m/s² after 1 s, 30 m/s and 15 m.
            car.Speed = a * t;
            car.Position = new Vector3(a * t * t / 2, 0, 0);
            car.CurrentRPM = 0.3f + 0.6f * (t % 1);
            script.RaiseTick();
            state = UI.Texts[0].Caption;
        }
        while (state != "results: " && state != "race abort ");
    }
}
