/*
 * Drives the settings window through a Bench against a connected unit. Each test sets controls,
 * clicks buttons or raises events, then checks what the window shows, which frames the unit
 * received and which messages appeared. Change and Shown both read the NewTexts and Checks tables,
 * so editing a table changes both what is set and what is compared. The send tests wait for the OW
 * frame, which is last in the expected order, before they read UnitFrames.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quick_Shifter_Settingtool.Tests
{
    public class SettingsTests
    {
        /// <summary>A new value for each setting group: box texts, then checks and bars.</summary>
        static readonly Dictionary<string, string> NewTexts = new Dictionary<string, string>
        {
            { "Shift_Gain_comboBox", "-120" }, { "Shift_Limit_comboBox", "4500" }, { "Shift_Delay_comboBox", "Disable" },
            { "Pit_Limit_comboBox", "6000" }, { "Cut_interval_comboBox", "70" }, { "Rev_Pals_Count_comboBox", "0.5" },
            { "Neutral_comboBox", "25" }, { "Delay_Mode_comboBox", "1.5-rev" }, { "Limit_ComboBox", "6500" },
            { "LAUNCH_ComboBox", "7000" }, { "LC_Cancel_ComboBox", "30" },
            { "textBox_1st", "140.5" }, { "textBox_2nd", "101.25" }, { "textBox_3rd", "88" },
            { "textBox_4th", "72.75" }, { "textBox_5th", "63.5" }, { "textBox_6th", "57.25" },
        };
        /// <summary>
        /// Every check box the tests compare. Change sets only five of them; the others keep their
        /// loaded or side-effect state, and Rev_Check and Gear_Check are included so the mode
        /// choice is compared too.
        /// </summary>
        static readonly string[] Checks = { "Speed_Check", "Neutral_Check", "Option_Check", "Top_Gear_checkBox",
            "LED_enabled_Check", "Active_reignition_Check", "Map_Change_SW_Check", "PIT_LC_Check", "Rev_Check", "Gear_Check" };

        /// <summary>
        /// Writes every NewTexts entry through Control.Text, so combo boxes and text boxes take the
        /// same path. It then sets five checks and the five cut-off bars, whose values the send
        /// test expects to see in its frames.
        /// </summary>
        static void Change(Bench bench)
        {
            foreach (var entry in NewTexts) bench.Get<Control>(entry.Key).Text = entry.Value;
            bench.Get<CheckBox>("LED_enabled_Check").Checked = false;
            bench.Get<CheckBox>("Active_reignition_Check").Checked = true;
            // Checking Option also checks Gear_Check and disables Neutral_Check, as the Option
            // test shows, so Shown captures those side effects too.
            bench.Get<CheckBox>("Option_Check").Checked = true;
            bench.Get<CheckBox>("Top_Gear_checkBox").Checked = true;
            // Map mode clears PIT_LC and disables the launch and cancel boxes, so it is set after
            // their texts were written at the top.
            bench.Get<CheckBox>("Map_Change_SW_Check").Checked = true;
            int[] bars = { 50, 60, 70, 90, 140 };
            // Bar names run from trackBar_1 to trackBar_5, so array index i maps to the name
            // suffix i + 1.
            for (int i = 0; i < 5; i++) bench.Get<TrackBar>("trackBar_" + (i + 1)).Value = bars[i];
        }

        static string[] Shown(Bench bench)
        {
            // Flattens the visible state into one array in a fixed order: the box texts, then
            // "name=True" or "name=False" per check, then "value/label" per bar, such as
            // "50/50ms". Tests slice the array by the lengths of these groups.
            return NewTexts.Keys.Select(bench.Text)
                .Concat(Checks.Select(n => n + "=" + bench.Get<CheckBox>(n).Checked))
                .Concat(Enumerable.Range(1, 5).Select(i => bench.Get<TrackBar>("trackBar_" + i).Value + "/" + bench.Text("trackBar_" + i + "_label")))
                .ToArray();
        }

        [Fact]
        public void Send_writes_every_setting_and_a_fresh_Connect_shows_them_again()
        {
            using (var bench = Bench.Connected())
            {
                Change(bench);
                // The snapshot is taken before sending, so it can be compared with what the unit
                // loads back after the reconnect.
                var sent = Shown(bench);
                bench.Click("Send_button");
                bench.Until(() => bench.UnitFrames.Any(f => f.StartsWith("OW")), 10);

                // One frame per group, in send order. The MW frame visibly carries the five bar
                // values 50 60 70 90 140 set by Change.
                Assert.Equal(new[]
                {
                    "TW 5 1 4",
                    "CW 19 70 0 0 1 136 25 6 65 0 0 17 148 23 112 45 4",
                    "LW 7 30 27 88 4",
                    "MW 10 50 60 70 90 140 0 4",
                    "GW 16 54 226 39 141 34 96 28 107 24 206 22 93 4",
                    "OW 6 0 0 4",
                }, bench.UnitFrames);

                bench.Reconnect();
                // Only the texts and checks are compared with the snapshot.
                Assert.Equal(sent.Take(NewTexts.Count + Checks.Length), Shown(bench).Take(NewTexts.Count + Checks.Length));
                // The bar part is checked against literal strings instead, so after the reconnect
                // each label must read the loaded value followed by "ms".
                Assert.Equal(new[] { "50/50ms", "60/60ms", "70/70ms", "90/90ms", "140/140ms" }, Shown(bench).Skip(NewTexts.Count + Checks.Length));
                // Neither sending nor reconnecting may raise any message.
                Assert.Empty(bench.Messages);
            }
        }

        [Fact]
        public void Send_with_a_gear_ratio_that_is_no_number_warns_and_sends_the_rest()
        {
            using (var bench = Bench.Connected())
            {
                bench.Get<TextBox>("textBox_3rd").Text = "3rd";
                bench.Click("Send_button");
                bench.Until(() => bench.UnitFrames.Any(f => f.StartsWith("OW")), 10);

                // A third ratio that is not a number brings exactly one message, and only the GW
                // frame is left out; the other five still go out in order.
                Assert.Equal(new[] { "GEARの値を確認してください: 送信数値エラー" }, bench.Messages);
                Assert.Equal(new[] { "TW", "CW", "LW", "MW", "OW" }, bench.UnitFrames.Select(f => f.Substring(0, 2)));
            }
        }

        [Fact]
        public void ReLoad_brings_the_units_values_back()
        {
            using (var bench = Bench.Connected())
            {
                var held = Shown(bench);
                Change(bench);
                // This guards the test: if Change altered nothing, the reload comparison below
                // would pass without proving anything.
                Assert.NotEqual(held, Shown(bench));
                bench.Click("ReLoad_button");
                bench.Pump(1.5);

                Assert.Equal(held, Shown(bench));
                // ReLoad must restore the values without writing any frame to the unit.
                Assert.Empty(bench.UnitFrames);
            }
        }

        [Fact]
        public void Cut_off_map_bars_show_their_ms_and_the_modes_exclude_each_other()
        {
            using (var bench = Bench.Connected())
            {
                for (int i = 1; i <= 5; i++)
                {
                    // Bars get 101 to 105, and after OnScroll each label must read that value plus
                    // "ms", such as "101ms".
                    bench.Get<TrackBar>("trackBar_" + i).Value = 100 + i;
                    bench.Raise("trackBar_" + i, "OnScroll");
                    Assert.Equal((100 + i) + "ms", bench.Text("trackBar_" + i + "_label"));
                }
                // These five labels name the bar steps: gear shifts in gear mode, rpm points in
                // rev mode.
                string[] Labels() => new[] { "label25", "label26", "label27", "label28", "label29" }.Select(bench.Text).ToArray();
                var rev = bench.Get<CheckBox>("Rev_Check");
                var gear = bench.Get<CheckBox>("Gear_Check");

                gear.Checked = true;
                Assert.False(rev.Checked);
                Assert.Equal(new[] { "1-2", "2-3", "3-4", "4-5", "5-6" }, Labels());
                // Unchecking Gear turns Rev back on, so exactly one mode stays selected.
                gear.Checked = false;
                Assert.True(rev.Checked);
                Assert.Equal(new[] { "2000rpm", "4000rpm", "6000rpm", "8000rpm", "10000rpm" }, Labels());
                gear.Checked = true;
                // Checking Rev while Gear is on clears Gear, so the exclusion holds in both
                // directions.
                rev.Checked = true;
                Assert.False(gear.Checked);
            }
        }

        [Fact]
        public void Speed_off_forces_Rev_mode_and_locks_gear_mode_6th_cancel_and_launch()
        {
            using (var bench = Bench.Connected())
            {
                string[] locked = { "Gear_Check", "Top_Gear_checkBox", "LAUNCH_ComboBox", "LC_Cancel_ComboBox" };
                // Gear mode is turned on first, so the test shows that Speed off switches the mode
                // to Rev rather than just leaving Rev selected.
                bench.Get<CheckBox>("Gear_Check").Checked = true;
                bench.Get<CheckBox>("Speed_Check").Checked = false;

                Assert.True(bench.Get<CheckBox>("Rev_Check").Checked);
                Assert.All(locked, n => Assert.False(bench.Get<Control>(n).Enabled, n));
                bench.Get<CheckBox>("Speed_Check").Checked = true;
                Assert.All(locked, n => Assert.True(bench.Get<Control>(n).Enabled, n));
            }
        }

        [Fact]
        public void Neutral_and_Option_exclude_each_other_and_Option_takes_over_the_gear_setup()
        {
            using (var bench = Bench.Connected())
            {
                string[] calibration = { "Gear_ratio_SETUP_button", "button_1st", "button_2nd", "button_3rd", "button_4th", "button_5th", "button_6th" };
                var neutral = bench.Get<CheckBox>("Neutral_Check");
                var option = bench.Get<CheckBox>("Option_Check");

                neutral.Checked = true;
                Assert.False(option.Enabled);
                Assert.True(bench.Get<ComboBox>("Neutral_comboBox").Enabled);
                neutral.Checked = false;
                Assert.True(option.Enabled);

                option.Checked = true;
                Assert.False(neutral.Enabled);
                Assert.Equal("Option_data", bench.Text("groupBox_rpm_Speed"));
                Assert.All(calibration, n => Assert.False(bench.Get<Button>(n).Enabled, n));
                Assert.True(bench.Get<CheckBox>("Gear_Check").Checked);

                // Speed off disables Gear_Check in the Speed test, but while Option is on it stays
                // enabled.
                bench.Get<CheckBox>("Speed_Check").Checked = false;
                Assert.True(bench.Get<CheckBox>("Gear_Check").Enabled);
                // Unchecking Option undoes all of its effects: the group title, the calibration
                // buttons and the Gear mode it had turned on.
                option.Checked = false;
                Assert.True(neutral.Enabled);
                Assert.Equal("rpm/Speed", bench.Text("groupBox_rpm_Speed"));
                Assert.All(calibration, n => Assert.True(bench.Get<Button>(n).Enabled, n));
                Assert.False(bench.Get<CheckBox>("Gear_Check").Checked);
            }
        }

        [Fact]
        public void Switch_modes_exclude_each_other_and_drive_the_launch_boxes()
        {
            using (var bench = Bench.Connected())
            {
                var map = bench.Get<CheckBox>("Map_Change_SW_Check");
                var pit = bench.Get<CheckBox>("PIT_LC_Check");
                var launch = bench.Get<ComboBox>("LAUNCH_ComboBox");
                var cancel = bench.Get<ComboBox>("LC_Cancel_ComboBox");

                map.Checked = true;
                Assert.False(pit.Checked);
                Assert.False(launch.Enabled);
                Assert.False(cancel.Enabled);
                pit.Checked = true;
                Assert.False(map.Checked);
                Assert.True(launch.Enabled);
                Assert.True(cancel.Enabled);

                // Choosing Disable for launch turns the cancel box off, and any number turns it
                // back on.
                launch.SelectedItem = "Disable";
                Assert.False(cancel.Enabled);
                launch.SelectedItem = "5000";
                Assert.True(cancel.Enabled);
            }
        }

        [Fact]
        public void Clicking_MAP_switches_the_units_map_only_while_connected()
        {
            using (var bench = Bench.Connected())
            {
                // The waits let the label change some time after each click rather than at once;
                // every click toggles between MAP1 and MAP2.
                bench.Until(() => bench.Text("MAP_label") == "MAP1", 3);
                bench.Raise("MAP_label", "OnClick");
                bench.Until(() => bench.Text("MAP_label") == "MAP2", 3);
                bench.Raise("MAP_label", "OnClick");
                bench.Until(() => bench.Text("MAP_label") == "MAP1", 3);

                // This click on Connect_button ends the connection, so the next MAP click happens
                // while disconnected. After reconnecting, the label must still read MAP1, which
                // shows that the click did not switch the unit's map.
                bench.Click("Connect_button");
                bench.Raise("MAP_label", "OnClick");
                bench.Pump(0.3);
                bench.Connect();
                bench.Pump(0.5);
                Assert.Equal("MAP1", bench.Text("MAP_label"));
            }
        }
    }
}
