using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

// The game's state is static, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SpeedtestTests
{
    // The speed graph's base line: main_y + win_h.
    private const int GraphBottom = 185;

    /// <summary>
    /// The car is placed under the player before the script is created, so the script starts with
    /// the player already in it.
    /// </summary>
    private static speedtest Start(Vehicle car)
    {
        Game.Player.Character.CurrentVehicle = car;
        return new speedtest();
    }

    private static string Text(int index)
    {
        // Indexes the last frame's captions in draw order and throws if that frame drew fewer
        // texts.
        return UI.Texts[index].Caption;
    }

    private static bool Shows(string caption)
    {
        return UI.Texts.Any(t => t.Caption == caption);
    }

    // The caption in the results table's column under header, in row 1 to 10.
    private static string Cell(string header, int row)
    {
        // Single throws if the header is missing or drawn twice, so a duplicated table fails here.
        var top = UI.Texts.Single(t => t.Caption == header).Position;
        // Rows are 7 apart, one below the header, so with a header at y 50, row 2 is the text at y
        // 65 in the same column.
        return UI.Texts.Single(t => t.Position == new Point(top.X, top.Y + 1 + 7 * row)).Caption;
    }

    private static double Seconds(string caption)
    {
        // Takes the number before the first space, so "00.93 sec" gives 0.93, parsed invariantly
        // whatever the machine's culture.
        return double.Parse(caption.Split(' ')[0], CultureInfo.InvariantCulture);
    }

    // U with the car stopped, then one frame.
    private static void Arm(speedtest script, Vehicle car)
    {
        // The speed is zeroed first because U on a moving car shows "stop car ..." instead of
        // arming.
        car.Speed = 0;
        script.PressKey(Keys.U);
        script.RaiseTick();
    }

    // Drives the car from standstill at a m/s² in real time, a frame about every 16 ms,
    // until the HUD shows the results; frame runs after each tick.
    private static void Run(speedtest script, Vehicle car, float a, Action frame = null)
    {
        var clock = Stopwatch.StartNew();
        do
        {
            // The 20 second cap turns a run that never finishes into a failure instead of an
            // endless loop.
            Assert.True(clock.Elapsed.TotalSeconds < 20, "no results");
            Thread.Sleep(16);
            float t = (float)clock.Elapsed.TotalSeconds;
            car.Speed = a * t;
            // Constant acceleration from rest: at a = 30 and t = 1 the car does 30 m/s and is at x
            // = 15 m.
            car.Position = new Vector3(a * t * t / 2, 0, 0);
            car.CurrentRPM = 0.5f;
            script.RaiseTick();
            // The callback sees this frame's HUD before the next tick clears it.
            frame?.Invoke();
        }
        while (Text(0) != "results: ");
    }

    [Fact]
    public void U_arms_refuses_a_moving_car_and_cancels()
    {
        var car = new Vehicle { DisplayName = "Banshee" };
        var script = Start(car);

        // A second U at rest gives "error", and U while moving gives the stop message.
        Arm(script, car);
        Assert.Equal("ready to start", Text(0));

        script.PressKey(Keys.U);
        script.RaiseTick();
        Assert.Equal("error", Text(0));

        car.Speed = 5;
        script.PressKey(Keys.U);
        script.RaiseTick();
        Assert.Equal("stop car ...", Text(0));

        // on foot U does nothing
        Game.Player.Character.CurrentVehicle = null;
        script.PressKey(Keys.U);
        script.RaiseTick();
        Assert.Equal("stop car ...", Text(0));
    }

    [Fact]
    public void A_0_to_100_run_shows_its_hud_and_its_results()
    {
        var car = new Vehicle { DisplayName = "Banshee" };
        var script = Start(car);
        float speed = 0;
        string[] race = null;
        UIRectangle[] drawn = null;

        Arm(script, car);
        Run(script, car, 30, () =>
        {
            if (Text(0) == "... race ...")
            {
                speed = car.Speed;
                race = UI.Texts.Select(t => t.Caption).ToArray();
                drawn = UI.Rectangles.ToArray();
            }
        });

        // the last frame of the race: time, top and current speed, distance, g, rpm bar, graph
        Assert.True(Seconds(race[1]) > 0.5 && race[1].EndsWith(" sec"), race[1]);
        // The HUD shows m/s times 3.6, rounded, both as the top speed and as the current speed.
        string kmh = Math.Round(speed * 3.6).ToString();
        Assert.Equal("max: " + kmh, race[2]);
        Assert.Equal(kmh, race[7]);
        // 30 m/s² is about 3.06 g.
        Assert.InRange(double.Parse(race[4], CultureInfo.InvariantCulture), 2.7, 3.4);
        // The race's last frame comes just before 27.78 m/s, about 0.93 s in, near 12.9 m
        // travelled.
        Assert.InRange(double.Parse(race[5].Replace(" m", "")), 11, 13);
        Assert.Contains(drawn, r => r.Size == new Size(5, 21));
        Assert.Contains(drawn, r => r.Size.Height == 1 && r.Position.Y == GraphBottom - 5 && r.Color == Color.FromArgb(255, 255, 255));

        // 100 km/h is 27.78 m/s, so at 30 m/s² the run takes about 0.93 s, with 0.1 s allowed for
        // frame timing.
        Assert.InRange(Seconds(Text(1)), 27.78 / 30 - 0.1, 27.78 / 30 + 0.1);
        Assert.Equal(Seconds(Text(1)), Seconds(Cell("time", 1)), 3);
        Assert.Equal("100 km/h", Cell("v-max", 1));
        Assert.Equal("0 - 100", Cell("race", 1));
        Assert.InRange(Seconds(Cell("g-max", 1)), 2.7, 3.4);
        Assert.Equal("Banshee", Cell("Car", 1));
    }

    [Fact]
    public void A_quarter_mile_ends_at_402_m()
    {
        var car = new Vehicle { DisplayName = "Banshee" };
        var script = Start(car);
        Arm(script, car);
        // Two Z presses step the race type from 0 - 100 past 0 - 200 to 1/4 mile.
        script.PressKey(Keys.Z);
        script.PressKey(Keys.Z);
        Run(script, car, 100);

        Assert.Equal("402 m", Text(5));
        Assert.Equal("1/4 mile", Cell("race", 1));
        // At 100 m/s², 402 m takes the square root of 8.04, about 2.84 s.
        Assert.InRange(Seconds(Text(1)), 2.74, 2.94);
    }

    [Fact]
    public void Z_steps_the_race_type_and_clears_the_table_but_not_in_a_run()
    {
        var car = new Vehicle { DisplayName = "Banshee" };
        var script = Start(car);
        Arm(script, car);
        Run(script, car, 50, () =>
        {
            if (Text(0) == "... race ...")
            {
                // Z is pressed on every race frame, yet the result is still filed as 0 - 100.
                script.PressKey(Keys.Z);
            }
        });
        Assert.Equal("0 - 100", Cell("race", 1));

        // Five presses step through every race type and back to 0 - 100.
        foreach (var type in new[] { "0 - 200", "1/4 mile", "1/2 mile", "1 mile", "0 - 100" })
        {
            script.PressKey(Keys.Z);
            script.RaiseTick();
            Assert.Equal("  race type:   " + type, Text(10));
        }
        Assert.Equal("00.00 sec", Cell("time", 1));
        Assert.False(Shows("Banshee"));
    }

    [Fact]
    public void The_table_lists_runs_newest_first_and_the_best_run()
    {
        var banshee = new Vehicle { DisplayName = "Banshee" };
        var panto = new Vehicle { DisplayName = "Panto" };
        var script = Start(banshee);
        Arm(script, banshee);
        Run(script, banshee, 40);
        // Banshee at 40 m/s² should stay faster than Panto at 20 m/s², so it remains the best run.
        string best = Cell("time", 1) + " - Banshee";

        Game.Player.Character.CurrentVehicle = panto;
        bool lastRunDrawn = false;
        Arm(script, panto);
        Run(script, panto, 20, () =>
        {
            // A grey line at the graph's height marks the previous run's graph during Panto's run.
            lastRunDrawn |= UI.Rectangles.Any(r => r.Size.Height == 1 && r.Position.Y == GraphBottom - 5 && r.Color == Color.FromArgb(120, 120, 120));
        });
        Assert.True(lastRunDrawn, "the last run's graph");
        Assert.Equal("Panto", Cell("Car", 1));
        Assert.Equal("Banshee", Cell("Car", 2));

        Arm(script, panto);
        Assert.Equal(best, Text(9));
    }

    [Fact]
    public void Each_finished_run_appends_a_line_to_its_results_file()
    {
        string path = Application.StartupPath + "\\scripts\\speedtests\\speedtest 0 - 100.txt";
        // The file can outlive a test run, so only the one new line is counted.
        int before = File.Exists(path) ? File.ReadAllLines(path).Length : 0;
        var car = new Vehicle { DisplayName = "Banshee" };
        var script = Start(car);

        Arm(script, car);
        Run(script, car, 50);

        var lines = File.ReadAllLines(path);
        Assert.Equal(before + 1, lines.Length);
        Assert.EndsWith("\n", File.ReadAllText(path));
        var fields = lines.Last().Split('\t');
        // The line holds five tab-separated fields that match the HUD's time, top speed and g-max
        // and the car's name.
        Assert.Equal(5, fields.Length);
        Assert.Equal(Text(1), fields[0] + " sec");
        Assert.Equal(Text(2), "max: " + fields[1]);
        Assert.InRange(int.Parse(fields[2]), 5, 10);
        Assert.Equal(Cell("g-max", 1), fields[3] + " g");
        Assert.Equal("Banshee", fields[4]);
    }
}
