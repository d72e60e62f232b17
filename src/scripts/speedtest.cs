/*
 * Times standing-start runs for the player's vehicle and draws the results as an on-screen panel.
 * Releasing U arms a run once the car is stopped, or cancels a run that is armed or timing. The
 * tick handler starts timing when speed passes a small threshold, adds up the distance driven each
 * tick, tracks top speed and a g-force sampled about every 100 ms, and ends the run at a target
 * speed or distance set by the race type. Releasing Z while the panel is showing and no run is
 * timing clears all results and steps to the next race type. Each finished run is pushed into
 * ten-row history columns, the best time is recomputed, and one tab-separated line is appended to
 * a text file for that race type.
 */
using GTA;
using GTA.Math;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// All state is held in instance fields shared by the key handler and the tick handler: run flags,
/// the live readouts, the ten-row history columns and the segments of the speed-over-time graph.
/// </summary>
public class speedtest : Script
{
    /// <summary>
    /// punkt_a holds the vehicle position from the previous timing tick; each tick adds the
    /// straight-line gap to punkt_b and then moves punkt_a forward, so the run distance is a sum of
    /// short chords.
    /// </summary>
    private Vector3 punkt_a;
    private Vector3 punkt_b;
    /// <summary>
    /// run_start is the moment speed first passed tmp_spd_p; all elapsed time is measured from it.
    /// </summary>
    private DateTime run_start;
    /// <summary>
    /// g_time is when the next g sample is due, g_time_s when the last one was taken, and g_v_1 the
    /// speed in m/s at that last sample.
    /// </summary>
    private DateTime g_time;
    private DateTime g_time_s;
    private float g_v_1;
    /// <summary>
    /// run_ms and run_s are the millisecond and second components of the elapsed TimeSpan, not
    /// totals, and they keep their last values after a run ends.
    /// </summary>
    private float run_ms;
    private float run_s;

    /// <summary>
    /// Read when the script is created and read again on each U press; the tick handler reads
    /// speed, position and RPM through the vehicle field.
    /// </summary>
    private Ped ped = Game.Player.Character;
    private Vehicle vehicle = Game.Player.Character.CurrentVehicle;

    /// <summary>
    /// Race type from 0 to 4, stepped by Z: 0-100 km/h, 0-200 km/h, quarter mile, half mile and one
    /// mile.
    /// </summary>
    private int option = 0;

    /// <summary>
    /// inc_r means armed and waiting for the car to move; is_r means timing. U sets inc_r, the
    /// start check in onTick swaps it for is_r, and a finish, an abort or a second U clears them.
    /// </summary>
    private bool inc_r = false;
    private bool is_r = false;

    private float tmp_spd = 0;
    /// <summary>
    /// Start threshold in m/s: a run begins on the first tick after arming in which the speed is
    /// above this value.
    /// </summary>
    private float tmp_spd_p = 0.02f;

    /// <summary>
    /// The panel is drawn while txt_time lies in the future, and also while a run is armed or
    /// timing; the handlers push it ahead by 1.5 s, 2.5 s, 60 s or 10 minutes depending on the
    /// message shown.
    /// </summary>
    private DateTime txt_time;
    /// <summary>
    /// Metres driven in the current run, summed tick by tick.
    /// </summary>
    private double dist_r = 0;
    private string best_run = "0.00 sec";
    /// <summary>
    /// best_run_f is set back to 1000 before each search, so any stored time above zero and below
    /// 1000 seconds can become the best.
    /// </summary>
    private float best_run_f = 1000;

    /// <summary>
    /// tmp_v is the top speed of the run in km/h, tmp_g the latest g sample cut to three decimals,
    /// and g_max the highest sample since the run was armed.
    /// </summary>
    private float tmp_v = 0;
    private float tmp_g = 0;
    private float g_max = 0;

    /// <summary>
    /// Live readouts: status line, elapsed time, distance and current speed; the_txt05 shows the
    /// best run.
    /// </summary>
    private string the_txt01 = "";
    private string the_txt02 = "";
    private string the_txt03 = "";
    private string the_txt04 = "";
    private string the_txt05 = "";
    /// <summary>
    /// Label shown in the race type box above the window; the_txt07 shows the top speed of the run.
    /// </summary>
    private string the_txt06 = "  race type:   0 - 100";
    private string the_txt07 = "0.00 max";

    /// <summary>
    /// Time column of the history table, row 1 newest; each finish shifts every row down by one and
    /// drops row 10.
    /// </summary>
    private string the_txt10 = "00.00 sec";
    private string the_txt11 = "00.00 sec";
    private string the_txt12 = "00.00 sec";
    private string the_txt13 = "00.00 sec";
    private string the_txt14 = "00.00 sec";
    private string the_txt15 = "00.00 sec";
    private string the_txt16 = "00.00 sec";
    private string the_txt17 = "00.00 sec";
    private string the_txt18 = "00.00 sec";
    private string the_txt19 = "00.00 sec";

    /// <summary>
    /// Top speed column, shifted the same way.
    /// </summary>
    private string the_txt20 = "000 km/h";
    private string the_txt21 = "000 km/h";
    private string the_txt22 = "000 km/h";
    private string the_txt23 = "000 km/h";
    private string the_txt24 = "000 km/h";
    private string the_txt25 = "000 km/h";
    private string the_txt26 = "000 km/h";
    private string the_txt27 = "000 km/h";
    private string the_txt28 = "000 km/h";
    private string the_txt29 = "000 km/h";

    /// <summary>
    /// Race type column, shifted the same way.
    /// </summary>
    private string the_txt30 = ".....";
    private string the_txt31 = ".....";
    private string the_txt32 = ".....";
    private string the_txt33 = ".....";
    private string the_txt34 = ".....";
    private string the_txt35 = ".....";
    private string the_txt36 = ".....";
    private string the_txt37 = ".....";
    private string the_txt38 = ".....";
    private string the_txt39 = ".....";

    /// <summary>
    /// Car name column, shifted the same way.
    /// </summary>
    private string the_txt40 = "..............";
    private string the_txt41 = "..............";
    private string the_txt42 = "..............";
    private string the_txt43 = "..............";
    private string the_txt44 = "..............";
    private string the_txt45 = "..............";
    private string the_txt46 = "..............";
    private string the_txt47 = "..............";
    private string the_txt48 = "..............";
    private string the_txt49 = "..............";

    /// <summary>
    /// Latest g sample as text, shown beside the "g:" label.
    /// </summary>
    private string the_txt50 = "0";

    /// <summary>
    /// g-max column, shifted the same way.
    /// </summary>
    private string the_txt60 = "0.0";
    private string the_txt61 = "0.0";
    private string the_txt62 = "0.0";
    private string the_txt63 = "0.0";
    private string the_txt64 = "0.0";
    private string the_txt65 = "0.0";
    private string the_txt66 = "0.0";
    private string the_txt67 = "0.0";
    private string the_txt68 = "0.0";
    private string the_txt69 = "0.0";

    /// <summary>
    /// Speed graph as horizontal segments: dots holds the height in pixels (km/h divided by 10,
    /// floored), dots_w the width and dots_w_p the x offset, both in tenths of a second. The _a
    /// arrays hold the previous run, drawn in grey behind the current one.
    /// </summary>
    private int[] dots = new int[310];
    private int[] dots_a = new int[310];
    private int[] dots_w = new int[310];
    private int[] dots_a_w = new int[310];
    private int[] dots_w_p = new int[310];
    private int[] dots_a_w_p = new int[310];

    /// <summary>
    /// Index of the last segment written in the current run.
    /// </summary>
    private int p_d = 0;

    /// <summary>
    /// Number of current segments drawn; starting at 1 means the zeroed entry 0 is drawn, and each
    /// appended segment raises the count so indexes 0 to p_d are covered.
    /// </summary>
    private int p_d_l = 1;

    /// <summary>
    /// Number of segments drawn for the previous run.
    /// </summary>
    private int p_d_a_l = 1;

    /// <summary>
    /// Ten-slot histories with index 0 newest: times in seconds, car display names, g maxima and
    /// top speeds.
    /// </summary>
    private float[] zeiten = new float[10];
    private string[] auto = new string[10] { "", "", "", "", "", "", "", "", "", "" };

    private float[] g = new float[10];
    private float[] v_max_a = new float[10];

    /// <summary>
    /// Subscribes the handlers; Tick drives timing and drawing, KeyUp drives arming, cancelling and
    /// resetting.
    /// </summary>
    public speedtest()
    {
        Tick += onTick;
        KeyUp += onKeyUp;
        KeyDown += onKeyDown;
    }

    private void onKeyDown(object sender, KeyEventArgs e)
    {
    }

    private void onKeyUp(object sender, KeyEventArgs e)
    {
        // U acts on key release and only while the player is in a vehicle; ped and vehicle are
        // read again so a car entered since the last press is the one used.
        if (e.KeyCode == Keys.U && Game.Player.Character.IsInVehicle())
        {
            ped = Game.Player.Character;
            vehicle = Game.Player.Character.CurrentVehicle;

            // Since the Z handler keeps option between 0 and 4, pressing U while armed or timing
            // always cancels the run, shows "error" for 2.5 s and clears the speed and g readouts.
            if ((is_r || inc_r) && option < 5)
            {
                is_r = false;
                inc_r = false;
                the_txt01 = "error";
                the_txt02 = "-.--";
                the_txt03 = "-.--";
                txt_time = DateTime.Now + TimeSpan.FromMilliseconds(2500);
                tmp_v = 0;
                tmp_g = 0;
                g_max = 0;
            }
            else
            {
                // Arming needs the car below 0.1 m/s; otherwise the player is told to stop and the
                // best run is shown for 1.5 s.
                if (vehicle.Speed > 0.1f)
                {
                    tmp_v = 0;
                    tmp_g = 0;
                    the_txt01 = "stop car ...";
                    the_txt05 = best_run;
                    txt_time = DateTime.Now + TimeSpan.FromMilliseconds(1500);
                }
                else
                {
                    // Arms a run: distance and g maximum are zeroed and the car's speed is set to
                    // 0 so the start check begins from rest.
                    if (option < 5)
                    {
                        dist_r = 0;
                        g_max = 0;
                        vehicle.Speed = 0;
                        tmp_v = 0;
                        tmp_g = 0;
                        inc_r = true;

                        ped = Game.Player.Character;
                        vehicle = Game.Player.Character.CurrentVehicle;

                        the_txt05 = best_run;

                        // The current trace is copied into the previous-run arrays before being
                        // cleared, so the last run stays visible in grey while the new one is
                        // drawn.
                        int i = 0;
                        while (i < dots.Length)
                        {
                            dots_a[i] = dots[i];
                            dots[i] = 0;
                            dots_a_w[i] = dots_w[i];
                            dots_w[i] = 0;
                            dots_a_w_p[i] = dots_w_p[i];
                            dots_w_p[i] = 0;
                            i++;
                        }

                        // The previous-run count takes the old segment count; p_d_l restarts at 1
                        // so only the zeroed entry 0 is drawn until the first segment is appended.
                        p_d_a_l = p_d_l;
                        p_d = 0;
                        p_d_l = 1;
                    }
                }
            }
        }

        // Z acts only when no run is timing and the panel is on screen; a run that is only armed
        // is not disarmed here.
        if (e.KeyCode == Keys.Z && !is_r && txt_time > DateTime.Now)
        {
            g_max = 0;
            vehicle.Speed = 0;
            tmp_v = 0;
            tmp_g = 0;

            // Sets every readout and history cell back to its starting text.
            best_run = "0.00 sec";
            the_txt02 = "0.00 sec";
            the_txt03 = "0 m";
            the_txt05 = "0.00 sec";
            the_txt07 = "0.00 max";

            the_txt10 = "00.00 sec";
            the_txt11 = "00.00 sec";
            the_txt12 = "00.00 sec";
            the_txt13 = "00.00 sec";
            the_txt14 = "00.00 sec";
            the_txt15 = "00.00 sec";
            the_txt16 = "00.00 sec";
            the_txt17 = "00.00 sec";
            the_txt18 = "00.00 sec";
            the_txt19 = "00.00 sec";

            the_txt20 = "000 km/h";
            the_txt21 = "000 km/h";
            the_txt22 = "000 km/h";
            the_txt23 = "000 km/h";
            the_txt24 = "000 km/h";
            the_txt25 = "000 km/h";
            the_txt26 = "000 km/h";
            the_txt27 = "000 km/h";
            the_txt28 = "000 km/h";
            the_txt29 = "000 km/h";

            the_txt30 = ".....";
            the_txt31 = ".....";
            the_txt32 = ".....";
            the_txt33 = ".....";
            the_txt34 = ".....";
            the_txt35 = ".....";
            the_txt36 = ".....";
            the_txt37 = ".....";
            the_txt38 = ".....";
            the_txt39 = ".....";

            the_txt40 = "..............";
            the_txt41 = "..............";
            the_txt42 = "..............";
            the_txt43 = "..............";
            the_txt44 = "..............";
            the_txt45 = "..............";
            the_txt46 = "..............";
            the_txt47 = "..............";
            the_txt48 = "..............";
            the_txt49 = "..............";

            the_txt60 = "0.0";
            the_txt61 = "0.0";
            the_txt62 = "0.0";
            the_txt63 = "0.0";
            the_txt64 = "0.0";
            the_txt65 = "0.0";
            the_txt66 = "0.0";
            the_txt67 = "0.0";
            the_txt68 = "0.0";
            the_txt69 = "0.0";

            the_txt50 = "0";

            dist_r = 0;

            // Fresh arrays empty both graphs.
            dots = new int[310];
            dots_a = new int[310];
            dots_w = new int[310];
            dots_a_w = new int[310];
            dots_w_p = new int[310];
            dots_a_w_p = new int[310];

            // With both counts at 0 no segment is drawn until the next arming sets p_d_l to 1.
            p_d = 0;
            p_d_l = 0;
            p_d_a_l = 0;

            // Emptied histories leave no time above zero, so the best-run search finds nothing
            // until the next finish.
            zeiten = new float[10];
            auto = new string[10] { "", "", "", "", "", "", "", "", "", "" };
            v_max_a = new float[10];
            g = new float[10];

            // Steps the race type and wraps: 4 goes to 5 and back to 0.
            option++;

            if (option > 4) { option = 0; }

            // Each branch sets the box label for the new race type.
            if (option == 0)
            {
                the_txt06 = "  race type:   0 - 100";
                p_d_l = 0;
                p_d_a_l = 0;
            }
            if (option == 1)
            {
                the_txt06 = "  race type:   0 - 200";
                p_d_l = 0;
                p_d_a_l = 0;
            }
            if (option == 2)
            {
                the_txt06 = "  race type:   1/4 mile";
                p_d_l = 0;
                p_d_a_l = 0;
            }
            if (option == 3)
            {
                the_txt06 = "  race type:   1/2 mile";
                p_d_l = 0;
                p_d_a_l = 0;
            }
            if (option == 4)
            {
                the_txt06 = "  race type:   1 mile";
                p_d_l = 0;
                p_d_a_l = 0;
            }
        }
    }

    /// <summary>
    /// Runs every frame in a fixed order: armed display, start check, per-tick distance and time, g
    /// sampling, finish checks, recording of results, then the panel. The finish checks read dist_r
    /// and run_s as updated earlier in the same tick.
    /// </summary>
    public void onTick(object sender, EventArgs e)
    {
        // While armed, the display deadline is pushed 60 s ahead on every tick, so the panel stays
        // up for as long as the player waits.
        if (ped.IsInVehicle() && inc_r && !is_r)
        {
            txt_time = DateTime.Now + TimeSpan.FromMilliseconds(60000);
            tmp_spd = vehicle.Speed;
            the_txt01 = "ready to start";
            the_txt02 = "0.00 sec";
            the_txt03 = "0 m";
        }

        // Start: the flags switch from armed to timing, and the start time and start position are
        // taken on this tick.
        if (inc_r && tmp_spd_p < vehicle.Speed && ped.IsInVehicle())
        {
            inc_r = false;
            is_r = true;
            dist_r = 0;
            run_start = DateTime.Now;
            punkt_a = vehicle.Position;

            // The g sampler is seeded here so the first sample of the run covers its first 100 ms.
            g_v_1 = Game.Player.Character.CurrentVehicle.Speed;
            g_time = DateTime.Now + TimeSpan.FromMilliseconds(100);
            g_time_s = DateTime.Now;
        }

        if (is_r && ped.IsInVehicle())
        {
            double m;
            double n;
            double o;
            double p;
            double q;
            double r;

            // The max/min pairs below give the absolute difference on each axis; k is the
            // horizontal distance and l the full 3D distance. Example: from (0,0,0) to (3,4,12)
            // gives f=3, i=4, k=5, j=12 and l=13 m.
            punkt_b = Game.Player.Character.CurrentVehicle.Position;

            if (punkt_a.X > punkt_b.X)
            {
                m = punkt_a.X;
                n = punkt_b.X;
            }
            else
            {
                m = punkt_b.X;
                n = punkt_a.X;
            }

            if (punkt_a.Y > punkt_b.Y)
            {
                o = punkt_a.Y;
                p = punkt_b.Y;
            }
            else
            {
                o = punkt_b.Y;
                p = punkt_a.Y;
            }

            if (punkt_a.Z > punkt_b.Z)
            {
                q = punkt_a.Z;
                r = punkt_b.Z;
            }
            else
            {
                q = punkt_b.Z;
                r = punkt_a.Z;
            }

            double f = m - n;
            double i = o - p;
            double k = Math.Sqrt(f * f + i * i);
            double j = q - r;
            double l = Math.Sqrt(k * k + j * j);

            // Moving the reference point forward makes the next tick measure only its own stretch.
            punkt_a = vehicle.Position;

            dist_r += l;

            var t = DateTime.Now.Subtract(run_start);

            // Example: 12.345 s elapsed gives run_s 12 and run_ms 345, shown as "12.345 sec"; the
            // "000" format pads 7 ms to "007". Whole minutes are not part of either value.
            run_ms = t.Milliseconds;
            run_s = t.Seconds;

            the_txt01 = "... race ...";
            the_txt02 = run_s + "." + run_ms.ToString("000") + " sec";
            the_txt03 = Math.Floor(dist_r) + " m";

            // Speed is in m/s; multiplying by 3.6 gives km/h, so 25 m/s reads as 90 km/h.
            if (tmp_v < vehicle.Speed * 3.6f)
            {
                tmp_v = vehicle.Speed * 3.6f;
            }

            the_txt07 = "max: " + Math.Round(tmp_v);

            // Slot 0 follows the live top speed during the run; on finish it is shifted down and
            // written again.
            v_max_a[0] = tmp_v;

            // Graph data is kept for the first 41 s only; x is in tenths of a second and the
            // window is 410 px wide, so 41 s fills it. Example: 12.345 s gives 120 + 3.45 =
            // 123.45, floored to x = 123.
            if (run_s < 41 && option >= 2)
            {
                int the_time = (int)Math.Floor(run_s * 10 + run_ms / 100);

                // The current bucket is compared with the entry at p_d - 1. If they match, the
                // width of entry p_d becomes the time since entry p_d - 1 began; otherwise a new 1
                // px wide entry is appended at the current time. Example: 87 km/h gives bucket 8,
                // drawn 8 px above the window bottom.
                if (p_d > 0 && dots[p_d - 1] == (int)Math.Floor(vehicle.Speed * 3.6f / 10))
                {
                    dots_w[p_d] = the_time - dots_w_p[p_d - 1];
                }
                else
                {
                    p_d++;
                    dots[p_d] = (int)Math.Floor(vehicle.Speed * 3.6f / 10);
                    dots_w[p_d] = 1;
                    dots_w_p[p_d] = the_time;
                    p_d_l++;
                }
            }

            // Same recording for the two speed targets, but x is rounded instead of floored: 12.36
            // s gives 123.6, which becomes 124 here and 123 above.
            if (run_s < 41 && option < 2)
            {
                int the_time = (int)Math.Round(run_s * 10 + run_ms / 100);

                if (p_d > 0 && dots[p_d - 1] == (int)Math.Floor(vehicle.Speed * 3.6f / 10))
                {
                    dots_w[p_d] = the_time - dots_w_p[p_d - 1];
                }
                else
                {
                    p_d++;
                    dots[p_d] = (int)Math.Floor(vehicle.Speed * 3.6f / 10);
                    dots_w[p_d] = 1;
                    dots_w_p[p_d] = the_time;
                    p_d_l++;
                }
            }
        }

        // Sampling runs whenever the player is in a vehicle, raced or not. The gap uses only the
        // Milliseconds part of the elapsed time. Example: 10 to 12 m/s in 0.1 s gives 20 m/s²,
        // 2.0387 g, 2038 after the int cast, and 2.038 shown.
        if (g_time < DateTime.Now && ped.IsInVehicle())
        {
            float t = Game.Player.Character.CurrentVehicle.Speed - g_v_1;
            float w = (DateTime.Now - g_time_s).Milliseconds / 1000.0f;
            float z = t / w;

            tmp_g = (int)(z / 9.81f * 1000);
            tmp_g = tmp_g / 1000f;

            if (g_max < tmp_g) { g_max = tmp_g; }

            the_txt50 = tmp_g.ToString();

            // Resets the sampler so the next sample measures the next 100 ms.
            g_v_1 = Game.Player.Character.CurrentVehicle.Speed;
            g_time = DateTime.Now + TimeSpan.FromMilliseconds(100);
            g_time_s = DateTime.Now;
        }

        // Set by at most one of the target checks below and consumed in the same tick.
        bool finished = false;

        // Aborts at 59 s. Since run_s keeps its last value, this also runs on later ticks and
        // rewrites the status text until the first timing tick of the next run sets run_s again.
        if (run_s >= 59)
        {
            is_r = false;
            the_txt01 = "race abort ";
        }

        // Speed targets compare km/h against 100 and 200; the distance targets below are a
        // quarter, half and full mile in metres.
        if (is_r && vehicle.Speed * 3.6f >= 100 && option == 0 && ped.IsInVehicle())
        {
            is_r = false;
            finished = true;
        }

        if (is_r && vehicle.Speed * 3.6f >= 200 && option == 1 && ped.IsInVehicle())
        {
            is_r = false;
            finished = true;
        }

        // On a distance finish the shown distance is set to the whole-metre value, so every run of
        // a type shows the same figure.
        if (is_r && dist_r >= 402.336f && option == 2 && ped.IsInVehicle())
        {
            is_r = false;
            finished = true;
            dist_r = 402;
            the_txt03 = Math.Floor(dist_r) + " m";
        }

        if (is_r && dist_r >= 804.672f && option == 3 && ped.IsInVehicle())
        {
            is_r = false;
            finished = true;
            dist_r = 805;
            the_txt03 = Math.Floor(dist_r) + " m";
        }

        if (is_r && dist_r >= 1609.344f && option == 4 && ped.IsInVehicle())
        {
            is_r = false;
            finished = true;
            dist_r = 1609;
            the_txt03 = Math.Floor(dist_r) + " m";
        }

        // Records the result: the panel stays up for 10 minutes and every history shifts down one
        // slot, with slot 0 taking this run.
        if (finished && ped.IsInVehicle())
        {
            finished = false;
            txt_time = DateTime.Now + TimeSpan.FromMilliseconds(600000);
            the_txt01 = "results: ";

            for (int i = 9; i > 0; i--)
            {
                v_max_a[i] = v_max_a[i - 1];
            }
            v_max_a[0] = tmp_v;

            for (int i = 9; i > 0; i--)
            {
                auto[i] = auto[i - 1];
            }
            // The vehicle display name goes into the history and the car column.
            auto[0] = vehicle.DisplayName;

            the_txt49 = the_txt48;
            the_txt48 = the_txt47;
            the_txt47 = the_txt46;
            the_txt46 = the_txt45;
            the_txt45 = the_txt44;
            the_txt44 = the_txt43;
            the_txt43 = the_txt42;
            the_txt42 = the_txt41;
            the_txt41 = the_txt40;
            the_txt40 = auto[0];

            for (int i = 9; i > 0; i--)
            {
                zeiten[i] = zeiten[i - 1];
            }
            // Built from the same "s.mmm" text that is shown and parsed with the invariant
            // culture, so '.' is read as the decimal point: "12.345" becomes 12.345.
            zeiten[0] = float.Parse(run_s + "." + run_ms.ToString("000"), System.Globalization.CultureInfo.InvariantCulture);

            for (int i = 9; i > 0; i--)
            {
                g[i] = g[i - 1];
            }
            // The stored g maximum includes every sample since arming.
            g[0] = g_max;

            the_txt69 = the_txt68;
            the_txt68 = the_txt67;
            the_txt67 = the_txt66;
            the_txt66 = the_txt65;
            the_txt65 = the_txt64;
            the_txt64 = the_txt63;
            the_txt63 = the_txt62;
            the_txt62 = the_txt61;
            the_txt61 = the_txt60;
            the_txt60 = g_max + " g";

            // Best run is the smallest time above zero; the strict less-than keeps the lower index
            // on ties, which is the newer run. Empty slots hold 0 and are skipped.
            best_run_f = 1000;
            for (int i = 0; i < zeiten.Length; i++)
            {
                if (zeiten[i] > 0)
                {
                    if (zeiten[i] < best_run_f)
                    {
                        best_run_f = zeiten[i];
                        best_run = zeiten[i] + " sec - " + auto[i];
                    }
                }
            }

            // Race, top speed and time columns shift down here; the_txt30 is filled below from the
            // race type.
            the_txt39 = the_txt38;
            the_txt38 = the_txt37;
            the_txt37 = the_txt36;
            the_txt36 = the_txt35;
            the_txt35 = the_txt34;
            the_txt34 = the_txt33;
            the_txt33 = the_txt32;
            the_txt32 = the_txt31;
            the_txt31 = the_txt30;

            the_txt29 = the_txt28;
            the_txt28 = the_txt27;
            the_txt27 = the_txt26;
            the_txt26 = the_txt25;
            the_txt25 = the_txt24;
            the_txt24 = the_txt23;
            the_txt23 = the_txt22;
            the_txt22 = the_txt21;
            the_txt21 = the_txt20;
            // For the two speed targets this cell is replaced below with the target speed instead
            // of the measured top speed.
            the_txt20 = Math.Round(tmp_v) + " km/h";

            the_txt19 = the_txt18;
            the_txt18 = the_txt17;
            the_txt17 = the_txt16;
            the_txt16 = the_txt15;
            the_txt15 = the_txt14;
            the_txt14 = the_txt13;
            the_txt13 = the_txt12;
            the_txt12 = the_txt11;
            the_txt11 = the_txt10;
            the_txt10 = zeiten[0] + " sec";

            // Results go to a file under the game's startup folder in scripts\speedtests, one file
            // per race type.
            var string_path = Application.StartupPath + "\\scripts\\speedtests\\speedtest ";

            if (option == 0)
            {
                the_txt30 = "0 - 100";
                the_txt20 = "100 km/h";
                string_path += "0 - 100.txt";
            }
            if (option == 1)
            {
                the_txt30 = "0 - 200";
                the_txt20 = "200 km/h";
                string_path += "0 - 200.txt";
            }
            if (option == 2)
            {
                the_txt30 = "1/4 mile";
                string_path += "quarter mile.txt";
            }
            if (option == 3)
            {
                the_txt30 = "1/2 mile";
                string_path += "half mile.txt";
            }
            if (option == 4)
            {
                the_txt30 = "1 mile";
                string_path += "1 mile.txt";
            }
            if (option == 5)
            {
                the_txt30 = "Reset: Press U";
            }

            // One line per run: time, rounded top speed, floored distance, g maximum and car name,
            // separated by tabs, e.g. 12.345, 143, 402 and 0.512 followed by the name.
            string the_output = run_s + "." + run_ms.ToString("000") + "\t" + Math.Round(tmp_v) + "\t" + Math.Floor(dist_r) + "\t" + g_max + "\t" + auto[0];

            // The folder is created if it does not exist; the writer opens in append mode, so each
            // run adds a line and the file is created on first use.
            Directory.CreateDirectory(Path.GetDirectoryName(string_path));
            using (StreamWriter writer = new StreamWriter(string_path, true))
            {
                writer.WriteLine(the_output);
            }
        }

        // Drawing stops once the display deadline has passed and no run is armed or timing.
        if (txt_time <= DateTime.Now && !is_r && !inc_r)
            return;

        // Current speed in whole km/h for the large readout.
        the_txt04 = Math.Round(vehicle.Speed * 3.6).ToString();

        // Base text scales that are scaled by n1 below.
        float t1_x = 0.41f;
        float t2_x = 0.47f;
        float t7_x = 0.2f;
        float t50_x = 0.30f;
        float t50_y = 0.58f;
        float t3_x = 0.27f;
        float t4_x = 0.97f;
        float t5_x = 0.17f;
        float t60_x = 0.5f;

        int add_x = 50;
        int add_y = 5;
        int s = 155;
        int win_h = 150;
        float c_with = 2f;
        float c_with_1 = 1.7f;
        float c_with_3 = 1.4f;
        float c_with_4 = 1.1f;
        float c_with_5 = 0.9f;
        float c_with_6 = 0.7f;

        // n1 works as a percentage: t1_x becomes 0.41 × 70 / 100 = 0.287, and t5_x becomes 0.17 ×
        // 85 / 100 = 0.1445.
        float n1 = 70;

        t1_x = t1_x * n1 / 100;
        t2_x = t2_x * (n1 - 6) / 100;
        t7_x = t2_x;
        t50_x = t50_x * n1 / 100;
        t50_y = t50_y * n1 / 100;
        t3_x = t3_x * (n1 + 25) / 100;
        t4_x = t4_x * (n1 + 8) / 100;
        t5_x = t5_x * (n1 + 15) / 100;

        // The window is 2 × (155 + 50) = 410 px wide and centred on the UI width; main_z is its
        // bottom edge, the baseline of the graph.
        int main_x = GTA.UI.WIDTH / 2 - (s + add_x);
        int main_y = 35;
        int main_w = s + add_x;
        int main_z = main_y + win_h;

        Color c2 = Color.FromArgb(120, 120, 120);
        Color c3 = Color.FromArgb(255, 255, 255);

        // main window
        new GTA.UIRectangle(new Point(main_x - 1, main_y - 1), new Size(main_w * 2 + 2, 152), Color.AliceBlue).Draw();
        // The black fill is drawn after the border rectangle, which is 1 px larger on every side
        // (152 = win_h + 2), leaving a thin frame.
        new GTA.UIRectangle(new Point(main_x, main_y), new Size(main_w * 2, win_h), Color.Black).Draw();

        // text 1st side
        new GTA.UIText(the_txt01, new Point(main_x + 5, main_y + 2), t1_x, Color.WhiteSmoke).Draw();
        new GTA.UIText(the_txt02, new Point(main_x + 5, main_y + 20), t2_x, Color.WhiteSmoke).Draw();
        new GTA.UIText(the_txt07, new Point(main_x + 6, main_y + 40), t7_x, Color.WhiteSmoke).Draw();
        // add_x / 2 / 2 is integer division, so these labels shift by 12 px.
        new GTA.UIText("g:", new Point(main_x + 6 + 66 + add_x / 2 / 2, main_y + 20 + add_y / 2), t50_x, Color.WhiteSmoke).Draw();
        new GTA.UIText(the_txt50, new Point(main_x + 6 + 77 + add_x / 2 / 2, main_y + 10 + add_y), t50_y, Color.WhiteSmoke).Draw();
        new GTA.UIText(the_txt03, new Point(main_x + 5, main_y + 62), t60_x, Color.WhiteSmoke).Draw();
        new GTA.UIText("km/h : ", new Point(main_x + 5 + 66 + add_x / 2 / 2, main_y + 43), t3_x, Color.WhiteSmoke).Draw();
        new GTA.UIText(the_txt04, new Point(main_x + 5 + 67 + add_x / 2 / 2, main_y + 53), t4_x, Color.WhiteSmoke).Draw();
        new GTA.UIText("best run : ", new Point(main_x + 144 + 4 + add_x / 2, main_y + 82), t3_x, Color.WhiteSmoke).Draw();
        new GTA.UIText(the_txt05, new Point(main_x + 150 + 4 + 65 + add_x / 2, main_y + 82), t3_x, Color.WhiteSmoke).Draw();

        // select
        new GTA.UIRectangle(new Point(main_x + 99 + add_x / 2, main_y - 23), new Size(112 + add_x, 22), Color.WhiteSmoke).Draw();
        // The race type box sits just above the window, again as a filled border drawn first with
        // a black inner rectangle on top.
        new GTA.UIRectangle(new Point(main_x + 100 + add_x / 2, main_y - 22), new Size(110 + add_x, 20), Color.Black).Draw();
        new GTA.UIText(the_txt06, new Point(main_x + 10 + 100 + add_x / 2, main_y - 19), t3_x, Color.White).Draw();

        // lines
        new GTA.UIRectangle(new Point(main_x - 1 + 140 + add_x / 2, main_y - 1), new Size(1, 100), Color.AliceBlue).Draw();

        // rpm
        int c1_x;

        if (vehicle.CurrentRPM > 0)
        {
            // Bar height is floor(rpm × 70 − 14): 0.5 gives 21 px and 1.0 gives 56 px, growing
            // upward from main_y + 90.
            int rpm_h = (int)Math.Floor(vehicle.CurrentRPM * 70 - 14);
            new GTA.UIRectangle(new Point(main_x + 130 + add_x / 2, main_y + 90 - rpm_h), new Size(5, rpm_h), Color.AliceBlue).Draw();
        }

        // Row pitch of 7 px: headers sit at main_y + 1 and data row n at main_y + 2 + 7n.
        c1_x = 7;

        // text 2nd of side
        new GTA.UIText("last", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 1 + c1_x * 0), t5_x, Color.White).Draw();
        // Column x offsets use add_x divided by a factor and truncated: 50 / 2 = 25 puts this
        // column at main_x + 171. The others land at 196 (50 / 1.7 → 29), 235 (→ 35), 275 (→ 45),
        // 311 (→ 55) and 348 (→ 71).
        new GTA.UIText(" 1 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 1), t5_x, Color.White).Draw();
        new GTA.UIText(" 2 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 2), t5_x, Color.White).Draw();
        new GTA.UIText(" 3 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 3), t5_x, Color.White).Draw();
        new GTA.UIText(" 4 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 4), t5_x, Color.White).Draw();
        new GTA.UIText(" 5 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 5), t5_x, Color.White).Draw();
        new GTA.UIText(" 6 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 6), t5_x, Color.White).Draw();
        new GTA.UIText(" 7 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 7), t5_x, Color.White).Draw();
        new GTA.UIText(" 8 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 8), t5_x, Color.White).Draw();
        new GTA.UIText(" 9 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 9), t5_x, Color.White).Draw();
        new GTA.UIText(" 10 :", new Point(main_x + 144 + 2 + (int)(add_x / c_with), main_y + 2 + c1_x * 10), t5_x, Color.White).Draw();

        // text 3rd of side
        new GTA.UIText("time", new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 1 + c1_x * 0), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt10, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 1), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt11, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 2), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt12, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 3), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt13, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 4), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt14, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 5), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt15, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 6), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt16, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 7), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt17, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 8), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt18, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 9), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt19, new Point(main_x + 144 + 2 + 21 + (int)(add_x / c_with_1), main_y + 2 + c1_x * 10), t5_x, Color.White).Draw();

        // text 4th of side
        new GTA.UIText("v-max", new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 1 + c1_x * 0), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt20, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 1), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt21, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 2), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt22, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 3), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt23, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 4), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt24, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 5), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt25, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 6), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt26, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 7), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt27, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 8), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt28, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 9), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt29, new Point(main_x + 144 + 2 + 54 + (int)(add_x / c_with_3), main_y + 2 + c1_x * 10), t5_x, Color.White).Draw();

        // text 5th of side
        new GTA.UIText("race", new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 1 + c1_x * 0), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt30, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 1), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt31, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 2), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt32, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 3), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt33, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 4), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt34, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 5), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt35, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 6), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt36, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 7), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt37, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 8), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt38, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 9), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt39, new Point(main_x + 144 + 2 + 84 + (int)(add_x / c_with_4), main_y + 2 + c1_x * 10), t5_x, Color.White).Draw();

        // text 6th of side
        new GTA.UIText("g-max", new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 1 + c1_x * 0), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt60, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 1), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt61, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 2), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt62, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 3), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt63, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 4), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt64, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 5), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt65, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 6), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt66, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 7), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt67, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 8), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt68, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 9), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt69, new Point(main_x + 144 + 2 + 110 + (int)(add_x / c_with_5), main_y + 2 + c1_x * 10), t5_x, Color.White).Draw();

        // text 7th of side
        new GTA.UIText("Car", new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 1 + c1_x * 0), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt40, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 1), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt41, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 2), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt42, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 3), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt43, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 4), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt44, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 5), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt45, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 6), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt46, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 7), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt47, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 8), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt48, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 9), t5_x, Color.White).Draw();
        new GTA.UIText(the_txt49, new Point(main_x + 144 + 2 + 131 + (int)(add_x / c_with_6), main_y + 2 + c1_x * 10), t5_x, Color.White).Draw();

        // speed line
        new GTA.UIRectangle(new Point(main_x - 1, main_y + 100 - 1), new Size(main_w * 2, 1), Color.AliceBlue).Draw();
        // The rule at main_y + 99 separates the table from the graph strip, which runs 50 px down
        // to main_z.
        new GTA.UIText("km/h", new Point(main_x + 1, main_y + 100), t5_x, Color.Gray).Draw();
        new GTA.UIText("Time", new Point(main_x + main_w * 2 - 18, main_y + 140), t5_x, Color.Gray).Draw();

        // dots
        if (p_d_l + p_d_a_l <= 300)
        {
            // Both graphs are drawn only while their combined segment count is at most 300; the
            // grey previous run goes first so the white current run overlays it.
            for (int i = 0; i < p_d_a_l; i++)
            {
                new GTA.UIRectangle(new Point(main_x + dots_a_w_p[i], main_z - dots_a[i]), new Size(dots_a_w[i], 1), c2).Draw();
            }

            for (int i = 0; i < p_d_l; i++)
            {
                // y is main_z minus the bucket height, so a higher speed draws higher; x and width
                // come straight from the tenth-of-second values.
                new GTA.UIRectangle(new Point(main_x + dots_w_p[i], main_z - dots[i]), new Size(dots_w[i], 1), c3).Draw();
            }
        }
    }
}
