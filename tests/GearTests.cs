using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quick_Shifter_Settingtool.Tests
{
    public class GearTests
    {
        /// <summary>
        /// These are the buttons that setup disables while it runs and enables again at the end.
        /// </summary>
        static readonly string[] Buttons = { "Connect_button", "Send_button", "ReLoad_button", "Gear_ratio_SETUP_button",
            "button_1st", "button_2nd", "button_3rd", "button_4th", "button_5th", "button_6th" };

        /// <summary>Shows the GEAR Setting tab, where the read and setup buttons are.</summary>
        static Bench OnGearTab(Bench bench)
        {
            // tabPage5 holds the gear read and setup buttons.
            bench.Get<TabControl>("tabControl1").SelectedTab = bench.Get<TabPage>("tabPage5");
            return bench;
        }

        [Fact]
        public void Gear_read_averages_rpm_per_speed_into_its_box()
        {
            using (var bench = OnGearTab(Bench.Connected(4000, 50)))
            {
                // Waiting for 80 (4000 / 50) makes sure status is arriving before the read starts.
                bench.Until(() => bench.Text("rpm_Speed_label") == "80", 3);
                var shown = new List<string>();
                bench.Click("button_3rd");
                // Only changes of Message_label are kept, so the list gives the order of states: a
                // prompt to hold 3rd at 4000 rpm, measuring, done, then cleared.
                bench.Until(() =>
                {
                    string text = bench.Text("Message_label");
                    if (shown.LastOrDefault() != text) shown.Add(text);
                    return shown.Count == 4;
                }, 15);

                Assert.Equal(new[] { "3速・4000rpmにしてくだい", "3速・測定中", "3速測定・完了", "" }, shown);
                Assert.Equal("80", bench.Text("textBox_3rd"));
                Assert.Equal("75", bench.Text("textBox_4th"));
            }
        }

        [Fact]
        public void Setup_measures_the_speed_rate_then_gears_1_to_6()
        {
            using (var bench = OnGearTab(Bench.Connected(4000, 50)))
            {
                // These answer Yes to both confirmation boxes, and the third message is the
                // completion notice.
                bench.Answers.Enqueue("Yes");
                bench.Answers.Enqueue("Yes");
                var clock = Stopwatch.StartNew();
                bench.Click("Gear_ratio_SETUP_button");
                // The buttons are already disabled when the click returns, before any measuring.
                Assert.All(Buttons, n => Assert.False(bench.Get<Button>(n).Enabled, n));
                double speedRateSent = 0;
                bench.Until(() =>
                {
                    // 'SW 4 4' is an S write whose only frame byte is the end byte 4, and its
                    // arrival time is recorded once.
                    if (speedRateSent == 0 && bench.UnitFrames.Contains("SW 4 4")) speedRateSent = clock.Elapsed.TotalSeconds;
                    return bench.Messages.Count == 3;
                }, 100);

                // The speed rate must be sent 9 to 12 seconds after setup starts.
                Assert.InRange(speedRateSent, 9, 12);
                // Setup writes nothing else: the measured ratios reach the unit only on Send, as
                // the completion message says.
                Assert.Equal(new[] { "SW 4 4" }, bench.UnitFrames);
                Assert.Equal("Calibration: ギアレートセットアップが完了しました、Sendを押すまで設定は反映されません。", bench.Messages[2]);
                Assert.All(new[] { "1st", "2nd", "3rd", "4th", "5th", "6th" }, g => Assert.Equal("80", bench.Text("textBox_" + g)));
                // The buttons come back after the last message, so a short pump is needed before
                // checking them.
                bench.Pump(0.2);
                Assert.All(Buttons, n => Assert.True(bench.Get<Button>(n).Enabled, n));
            }
        }

        [Fact]
        public void Setup_without_the_speed_rate_and_with_no_number_to_read_ends_in_an_error()
        {
            using (var bench = OnGearTab(Bench.Connected(4000, 50)))
            {
                // Send writes the settings with Speed_Check off, and Reconnect then loads them
                // from the unit into a fresh Form1.
                bench.Get<CheckBox>("Speed_Check").Checked = false;
                bench.Click("Send_button");
                bench.Until(() => bench.UnitFrames.Any(f => f.StartsWith("OW")), 10);
                bench.Reconnect();
                OnGearTab(bench);

                bench.Answers.Enqueue("Yes");
                // The first box gets Yes and the second gets No, which leads setup to the
                // number-reading error.
                bench.Answers.Enqueue("No");
                bench.Click("Gear_ratio_SETUP_button");
                bench.Until(() => bench.Messages.Count == 3, 15);

                Assert.Equal("Calibration: 数値読み取りエラー", bench.Messages[2]);
                // No S write may be sent when setup fails.
                Assert.DoesNotContain(bench.UnitFrames, f => f.StartsWith("SW"));
                Assert.All(Buttons, n => Assert.True(bench.Get<Button>(n).Enabled, n));
            }
        }

        [Fact]
        public void Speed_rate_dialog_edits_OneKmhz_which_Send_carries()
        {
            using (var bench = OnGearTab(Bench.Connected(4000, 50)))
            {
                var shown = new List<string>();
                // Each dialog is answered in turn: 1234 with OK, then 99 with Cancel.
                var typed = new Queue<string>(new[] { "1234", "99" });
                var pressed = new Queue<string>(new[] { "OK_button", "Cancel_button" });
                var user = new Timer { Interval = 50 };
                user.Tick += (s, e) =>
                {
                    // Only a visible Form2 counts, and pressing its button closes it, so each
                    // dialog is handled once.
                    var dialog = Application.OpenForms.OfType<Form2>().FirstOrDefault(f => f.Visible);
                    if (dialog == null) return;
                    var box = dialog.Controls.Find("KMhz_textBox", true)[0];
                    shown.Add(box.Text);
                    box.Text = typed.Dequeue();
                    ((Button)dialog.Controls.Find(pressed.Dequeue(), true)[0]).PerformClick();
                };
                user.Start();

                bench.Raise("Speed_label", "OnClick");
                // The raised OnClick returns only after the modal dialog closes, so OneKmhz
                // already holds the value accepted with OK.
                Assert.Equal(1234, bench.Form.OneKmhz);
                bench.Raise("Speed_label", "OnClick");
                // Cancel leaves 1234 in place and drops the 99 that was typed.
                Assert.Equal(1234, bench.Form.OneKmhz);
                // The dialog opens filled with the current value: 0 at first, then 1234.
                Assert.Equal(new[] { "0", "1234" }, shown);

                bench.Click("Send_button");
                bench.Until(() => bench.UnitFrames.Any(f => f.StartsWith("OW")), 10);
                // 1234 is 0x04D2, so the O frame carries 4 and 210 between its length 6 and its
                // end byte 4.
                Assert.Equal("OW 6 4 210 4", bench.UnitFrames.Last());

                bench.Click("Connect_button");
                // Once disconnected, clicking the label must open no dialog, so shown stays at two
                // entries.
                bench.Raise("Speed_label", "OnClick");
                bench.Pump(0.3);
                user.Dispose();
                Assert.Equal(2, shown.Count);
            }
        }
    }
}
