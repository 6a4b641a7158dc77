/*
 * Checks how the window starts up. The first test prepares a COM5 entry in the bench folder and a
 * remembered port name in the current user's registry before Open. It then checks the tabs, the
 * port list and selection, the numeric option lists, the version label and the icon. The second
 * test opens with nothing prepared and expects one error message while the window is still shown.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Quick_Shifter_Settingtool.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_lists_the_Bluetooth_ports_and_fills_the_lists()
        {
            using (var bench = new Bench())
            {
                // Creates the COM5 entry that the port list is expected to offer as its only item.
                File.WriteAllText(Path.Combine(bench.Folder, "COM5"), "");
                Registry.CurrentUser.CreateSubKey(@"Software\AldeMex\sub").SetValue("port", "Bluetooth (COM5)");
                bench.Open();

                Assert.Empty(bench.Messages);
                Assert.Equal(new[] { "Info & Setting ", "Cut off MAP", "GEAR Setting", "Licence & etc " },
                    bench.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
                var port = bench.Get<ComboBox>("comboBox8");
                Assert.Equal(new object[] { "Bluetooth (COM5)" }, port.Items.Cast<object>());
                Assert.Equal("Bluetooth (COM5)", port.Text);
                // Summarises a list as its count, first two items and last item. For example,
                // "101: -250 -245 .. 250" is 101 items stepping by 5 from -250 to 250.
                string Span(string name)
                {
                    var items = bench.Get<ComboBox>(name).Items.Cast<string>().ToList();
                    return items.Count + ": " + items[0] + " " + items[1] + " .. " + items.Last();
                }
                Assert.Equal("101: -250 -245 .. 250", Span("Shift_Gain_comboBox"));
                // Here the items are Disable plus 25 numbers from 2000 to 8000 in steps of 250,
                // which gives 26.
                Assert.Equal("26: Disable 2000 .. 8000", Span("Pit_Limit_comboBox"));
                Assert.Equal("41: 0.5 1 .. 40", Span("Rev_Pals_Count_comboBox"));
                Assert.Equal("10: 10 20 .. 100", Span("Cut_interval_comboBox"));
                Assert.Equal("11: Disable 10 .. 100", Span("Shift_Delay_comboBox"));
                Assert.Equal("34: 2000 2250 .. 6000", Span("Shift_Limit_comboBox"));
                Assert.Equal("SettingTool ver : " + typeof(Form1).Assembly.GetName().Version, bench.Text("label_tool_ver"));
                Assert.NotNull(bench.Form.Icon);
            }
        }

        [Fact]
        public void Start_without_a_port_shows_the_message_then_the_window()
        {
            using (var bench = new Bench())
            {
                bench.Open();

                // With no port, the one error message comes first and the window still opens, with
                // an empty port list.
                Assert.Equal(new[] { "エラー: 利用可能なシリアルポートがありません" }, bench.Messages);
                Assert.True(bench.Form.Visible);
                Assert.Empty(bench.Get<ComboBox>("comboBox8").Items);
            }
        }
    }
}
