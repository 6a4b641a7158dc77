using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Quick_Shifter_Settingtool.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Connect_shows_the_version_and_every_setting_the_unit_holds()
        {
            using (var bench = Bench.Connected())
            {

                Assert.True(bench.Get<Button>("Send_button").Enabled);
                Assert.True(bench.Get<Button>("ReLoad_button").Enabled);
                Assert.False(bench.Get<ComboBox>("comboBox8").Enabled);
                Assert.Equal("Firmware ver : 2.3", bench.Text("label_FW_ver"));
                Assert.Equal("Hardware type : TYPE-1", bench.Text("label_type"));
                Assert.Equal(new[] { "0", "3000", "30", "Disable", "50", "2", "10", "SHORT", "8000", "5000", "10" },
                    new[] { "Shift_Gain_comboBox", "Shift_Limit_comboBox", "Shift_Delay_comboBox", "Pit_Limit_comboBox",
                        "Cut_interval_comboBox", "Rev_Pals_Count_comboBox", "Neutral_comboBox", "Delay_Mode_comboBox",
                        "Limit_ComboBox", "LAUNCH_ComboBox", "LC_Cancel_ComboBox" }.Select(bench.Text));
                Assert.Equal(new[] { 80, 80, 80, 80, 80 },
                    Enumerable.Range(1, 5).Select(i => bench.Get<TrackBar>("trackBar_" + i).Value));
                Assert.Equal("80ms", bench.Text("trackBar_3_label"));
                Assert.True(bench.Get<CheckBox>("Rev_Check").Checked);
                Assert.False(bench.Get<CheckBox>("Gear_Check").Checked);
                Assert.Equal("2000rpm", bench.Text("label25"));
                // The G block's six big-endian pairs are 15000, 11000, 9000, 7500, 6500 and 5800,
                // a hundred times these texts.
                Assert.Equal(new[] { "150", "110", "90", "75", "65", "58" },
                    new[] { "1st", "2nd", "3rd", "4th", "5th", "6th" }.Select(g => bench.Text("textBox_" + g)));
                Assert.True(bench.Get<CheckBox>("PIT_LC_Check").Checked);
                Assert.False(bench.Get<CheckBox>("Map_Change_SW_Check").Checked);
                Assert.Equal(new[] { true, false, false, false, true, false },
                    new[] { "Speed_Check", "Neutral_Check", "Option_Check", "Top_Gear_checkBox", "LED_enabled_Check",
                        "Active_reignition_Check" }.Select(n => bench.Get<CheckBox>(n).Checked));
                // Connecting stores the chosen entry in the current user's registry, so the value
                // must equal the combo text that Connect set.
                Assert.Equal("Bluetooth (COM5)", Registry.CurrentUser.OpenSubKey(@"Software\AldeMex\sub").GetValue("port"));
                Assert.Empty(bench.Messages);
            }
        }

        [Fact]
        public void Connect_without_a_chosen_port_asks_for_one()
        {
            using (var bench = new Bench())
            {
                File.WriteAllText(Path.Combine(bench.Folder, "COM7"), "");
                bench.Open();
                bench.Click("Connect_button");
                bench.Until(() => bench.Messages.Count > 0, 5);

                // The caption is Error and the text asks for a communication port to be selected,
                // and the button stays at Connect.
                Assert.Equal(new[] { "エラー: 通信ポートを選択してください" }, bench.Messages);
                Assert.Equal("Connect", bench.Text("Connect_button"));
            }
        }

        [Fact]
        public void Connect_to_a_silent_unit_gives_up_and_frees_the_port()
        {
            using (var bench = new Bench())
            {
                var unit = bench.StartUnit("COM5", 5000, 600, 3, 61, 0, 23, 1);
                bench.Signal(unit, "STOP");
                bench.Open();
                bench.Get<ComboBox>("comboBox8").Text = "Bluetooth (COM5)";
                bench.Click("Connect_button");
                bench.Until(() => bench.Messages.Count > 0, 40);

                // Connection failed: there was no response from the shifter unit.
                Assert.Equal(new[] { "接続に失敗: シフターユニットからの応答がありませんでした。" }, bench.Messages);
                Assert.Equal("Connect", bench.Text("Connect_button"));
                Assert.True(bench.Get<ComboBox>("comboBox8").Enabled);

                bench.Signal(unit, "CONT");
                bench.Connect();
                Assert.Equal("Firmware ver : 2.3", bench.Text("label_FW_ver"));
                // Single shows that the second connect raised no message box of its own.
                Assert.Single(bench.Messages);
            }
        }

        [Fact]
        public void Live_status_shows_rpm_rod_sensor_gear_speed_and_map()
        {
            using (var bench = Bench.Connected())
            {
                bench.Until(() => bench.Text("Rev_label") != "", 3);

                Assert.Equal("5000", bench.Text("Rev_label"));
                // Rod sensor 600 is expected as 88 here, and 512 as 0 in the neutral test, which
                // is 512 below the raw value in both cases.
                Assert.Equal("88", bench.Text("Rod_Sensor_label"));
                Assert.Equal("3", bench.Text("Gear_label"));
                Assert.Equal("61", bench.Text("Speed_label"));
                // 5000 / 61 is 81.967..., and the expected text is 81.96, so the value is cut to
                // two decimals rather than rounded.
                Assert.Equal("81.96", bench.Text("rpm_Speed_label"));
                Assert.Equal("MAP1", bench.Text("MAP_label"));
            }
        }

        [Fact]
        public void Live_status_shows_neutral_as_a_green_N()
        {
            using (var bench = new Bench())
            {
                // Gear 0, rod sensor 512, version 20 and hardware type 3.
                bench.StartUnit("COM5", 1200, 512, 0, 0, 0, 20, 3);
                bench.Open();
                bench.Connect();
                bench.Until(() => bench.Text("Gear_label") != "", 3);

                Assert.Equal("N", bench.Text("Gear_label"));
                Assert.Equal(Color.Green, bench.Get<Label>("Gear_label").ForeColor);
                Assert.Equal("0", bench.Text("Rod_Sensor_label"));
                Assert.Equal("Firmware ver : 2.0", bench.Text("label_FW_ver"));
                // Type 3 is expected as RevShifter rather than as a TYPE-n name.
                Assert.Equal("Hardware type : RevShifter", bench.Text("label_type"));
            }
        }

        [Fact]
        public void Watchdog_goes_back_to_Connect_when_the_unit_stops_answering()
        {
            using (var bench = Bench.Connected())
            {
                // The link stays up but no reply arrives, so only Form1's watchdog can end the
                // connection.
                bench.Signal(bench.Unit, "STOP");
                var clock = Stopwatch.StartNew();
                bench.Until(() => bench.Text("Connect_button") == "Connect", 6);

                Assert.InRange(clock.Elapsed.TotalSeconds, 2, 4.5);
                Assert.False(bench.Get<Button>("Send_button").Enabled);
                Assert.True(bench.Get<ComboBox>("comboBox8").Enabled);
                Assert.Equal("Hardware type :", bench.Text("label_type"));
            }
        }

        [Fact]
        public void Losing_the_unit_shows_the_link_error_from_the_UI_thread_and_goes_back_to_Connect()
        {
            // With this static on, touching a control from the port's DataReceived thread throws,
            // so the checks below pass only if Form1 moves that work to the UI thread.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                using (var bench = Bench.Connected())
                {
                    // Killing socat ends the other side of the pty, so the link fails on Form1's
                    // next use of it.
                    bench.Unit.Kill();
                    bench.Until(() => bench.Messages.Count > 0, 5);
                    // The extra pump gives a second message box time to appear, and the exact list
                    // then rejects it.
                    bench.Pump(0.5);

                    Assert.Equal(new[] { "エラー: 通信エラー" }, bench.Messages);
                    Assert.Equal("Connect", bench.Text("Connect_button"));
                    Assert.False(bench.Get<Button>("Send_button").Enabled);
                    Assert.True(bench.Get<ComboBox>("comboBox8").Enabled);
                }
            }
            finally
            {
                // The flag is process-wide, so it is reset even when an assertion fails.
                Control.CheckForIllegalCrossThreadCalls = false;
            }
        }

        [Fact]
        public void Disconnect_brings_back_Connect_and_frees_the_port()
        {
            using (var bench = Bench.Connected())
            {
                // While the button reads DisConnect, the same button disconnects.
                bench.Click("Connect_button");
                bench.Pump(0.3);

                Assert.Equal("Connect", bench.Text("Connect_button"));
                Assert.True(bench.Get<ComboBox>("comboBox8").Enabled);
                Assert.False(bench.Get<Button>("Send_button").Enabled);
                Assert.False(bench.Get<Button>("ReLoad_button").Enabled);

                bench.Connect();
                Assert.Empty(bench.Messages);
            }
        }

        [Fact]
        public void Close_while_connected_closes_the_port_and_ends_the_program()
        {
            using (var bench = new Bench())
            {
                bench.StartUnit("COM5", 5000, 600, 3, 61, 0, 23, 1);
                // A Forms timer ticks on the UI thread inside the loop that Main runs, and acts as
                // the user.
                var user = new Timer { Interval = 100 };
                user.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<Form1>().FirstOrDefault();
                    if (form == null) return;
                    // The first tick that finds Form1 picks COM5 and presses Connect, and a later
                    // tick closes the form once the button shows DisConnect.
                    if (bench.Form == null)
                    {
                        bench.Form = form;
                        bench.Get<ComboBox>("comboBox8").Text = "Bluetooth (COM5)";
                        bench.Click("Connect_button");
                    }
                    else if (bench.Text("Connect_button") == "DisConnect")
                    {
                        user.Stop();
                        form.Close();
                    }
                };
                user.Start();
                // Invoking the entry point runs Program.Main, which returns only after Form1 has
                // closed.
                typeof(Form1).Assembly.EntryPoint.Invoke(null, null);

                // The timer set Bench.Form, so Dispose sees a disposed form and does not try to
                // disconnect it.
                Assert.True(bench.Form.IsDisposed);
                bench.Pump(0.5);
                // Connecting a new Form1 passes only if closing the connected form released the
                // port.
                bench.Open();
                bench.Connect();
                Assert.Equal("Firmware ver : 2.3", bench.Text("label_FW_ver"));
            }
        }
    }
}
