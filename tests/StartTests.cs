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
                File.WriteAllText(Path.Combine(bench.Folder, "COM5"), "");
                Registry.CurrentUser.CreateSubKey(@"Software\AldeMex\sub").SetValue("port", "Bluetooth (COM5)");
                bench.Open();

                Assert.Empty(bench.Messages);
                Assert.Equal(new[] { "Info & Setting ", "Cut off MAP", "GEAR Setting", "Licence & etc " },
                    bench.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
                var port = bench.Get<ComboBox>("comboBox8");
                Assert.Equal(new object[] { "Bluetooth (COM5)" }, port.Items.Cast<object>());
                Assert.Equal("Bluetooth (COM5)", port.Text);
                var gain = bench.Get<ComboBox>("Shift_Gain_comboBox").Items.Cast<string>().ToList();
                Assert.Equal(101, gain.Count);
                Assert.Equal(new[] { "-250", "-245", "245", "250" }, new[] { gain[0], gain[1], gain[99], gain[100] });
                var pit = bench.Get<ComboBox>("Pit_Limit_comboBox").Items.Cast<string>().ToList();
                Assert.Equal(new[] { "Disable", "2000", "2250", "8000" }, new[] { pit[0], pit[1], pit[2], pit.Last() });
                Assert.Equal(26, pit.Count);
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

                Assert.Equal(new[] { "エラー: 利用可能なシリアルポートがありません" }, bench.Messages);
                Assert.True(bench.Form.Visible);
                Assert.Empty(bench.Get<ComboBox>("comboBox8").Items);
            }
        }
    }
}
