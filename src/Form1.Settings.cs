/*
 * Configures a quick shifter device over a serial port from a Windows Forms window. On load, the
 * form fills its option lists and tooltips and restores the saved port name from the registry.
 * While a hardware type is shown, timer1 polls the device and counts ticks in SendCNT, closing the
 * port once the count passes 20. DATA_Write stops that timer, writes the settings as a series of
 * framed byte arrays, then restarts the timer with the count cleared. The gear buttons average
 * readings from rpm_Speed_label into text boxes that DATA_Write later encodes into its gear frame.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading.Tasks;
using Microsoft.Win32;


namespace Quick_Shifter_Settingtool
{


    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills the combo boxes before restoring the saved port, because FindString only matches
        /// items already in comboBox8. Any exception in the block skips the rest of the setup and
        /// shows the no-serial-port message. KeyPreview is set after the try, so the form receives
        /// key presses in either case.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {

            try
            {
                // comboBox8 is cleared first, so each load rebuilds the port list from
                // GetDeviceNames instead of appending to it.
                string[] deviceNames = GetDeviceNames();
                this.comboBox8.Items.Clear();
                foreach (string text in deviceNames)
                {
                    this.comboBox8.Items.Add(text);
                }
                // The range -250 to 250 in steps of 5 gives 101 entries. DATA_Write adds 512 to
                // the chosen value, so the device receives values from 262 to 762.
                for (int i = -250; i <= 250; i += 5)
                {
                    this.Shift_Gain_comboBox.Items.Add(i.ToString());
                }
                // Only 1 to 40 are listed, but DATA_Write also accepts the text "0.5" here and
                // sends it as 0.
                for (int i = 1; i <= 40; i++)
                {
                    this.Rev_Pals_Count_comboBox.Items.Add(i.ToString());
                }
                for (int i = 10; i <= 100; i += 10)
                {
                    this.Cut_interval_comboBox.Items.Add(i.ToString());
                }
                // The range 2000 to 8000 in steps of 250 gives 25 entries. DATA_Write also treats
                // the text "Disable" as two zero bytes.
                for (int i = 2000; i <= 8000; i += 250)
                {
                    this.Pit_Limit_comboBox.Items.Add(i.ToString());
                }
                // The range 2000 to 6000 in steps of 250 gives 17 entries, each of which fits the
                // Int16 conversion in DATA_Write.
                for (int i = 2000; i <= 6000; i += 250)
                {
                    this.Shift_Limit_comboBox.Items.Add(i.ToString());
                }
                // DATA_Write sends the text "Disable" in this box as 0. Every listed value fits in
                // one byte.
                for (int i = 10; i <= 100; i += 10)
                {
                    this.Shift_Delay_comboBox.Items.Add(i.ToString());
                }
                // The version is appended to the label's existing text rather than replacing it.
                var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                this.label_tool_ver.Text += ver.Version.ToString();
                // FindString matches an item that begins with the saved text. If no item matches,
                // comboBox8 keeps its current selection.
                string port = (string)this.regkey.GetValue("port");
                if (this.comboBox8.FindString(port) != -1)
                {
                    this.comboBox8.Text = port;
                }
                this.toolTip1.SetToolTip(this.Connect_button, "接続・切断");
                this.toolTip1.SetToolTip(this.Send_button, "データ送信");
                this.toolTip1.SetToolTip(this.ReLoad_button, "データ再読込");
                this.toolTip1.SetToolTip(this.comboBox8, "接続ポート");
                this.toolTip1.SetToolTip(this.Send_button, "データ送信");
                this.toolTip1.SetToolTip(this.MAP_label, "クリックでマップモードの選択\n電源をOFFにしても終了時のマップが読み込まれます(ハンドルスイッチMAP切り替え優先)");
                this.toolTip1.SetToolTip(this.Shift_Gain_comboBox, "ロッドセンサー感度、(Rod_Sensor)画面の数値を参考に設定してください");
                this.toolTip1.SetToolTip(this.Shift_Limit_comboBox, "シフター動作下限値 \n設定回転数以下ではシフターは動作しません");
                this.toolTip1.SetToolTip(this.Shift_Delay_comboBox, "カット遅延設定 \nロッドセンサーが反応してからカット動作までの遅延設定\nギア抜けが発生する場合は有効");
                this.toolTip1.SetToolTip(this.Pit_Limit_comboBox, "ピットリミッター作動回転数\n Disable = ピットリミッター無効");
                this.toolTip1.SetToolTip(this.Cut_interval_comboBox, "ピットリミッター点火カット間隔");
                this.toolTip1.SetToolTip(this.Rev_Pals_Count_comboBox, "回転数パルス数の設定\n回転数がタコメーターと合致するよう設定してください");
                this.toolTip1.SetToolTip(this.Neutral_comboBox, "点火カット中にニュートラル信号を感知すると設定値がカットタイムに加算されます");
                this.toolTip1.SetToolTip(this.Limit_ComboBox, "SMOOTH shift上限回転数 \n設定値以上ではSMOOTH shiftは動作しません");
                this.toolTip1.SetToolTip(this.Delay_Mode_comboBox, "SMOOTH shiftモード設定 \n\n <MAP値基準>\n SHORT - MAP x 0.25\n MIDDLE - MAP x 0.5\n LONG - MAP x 1.0\n\n<エンジン回転基準>\n 1-rev - クランク1回転 \n 1.5-rev - クランク1.5回転\n 2-rev - クランク2回転\n.\n");
                this.toolTip1.SetToolTip(this.LED_enabled_Check, "インジゲータLEDのON・OFF");
                this.toolTip1.SetToolTip(this.Map_Change_SW_Check, "スイッチの動作モード選択\nマップ切り替えをハンドルスイッチに割り当てます\n> SW-OFF MAP1\n> SW-ON MAP2");
                this.toolTip1.SetToolTip(this.PIT_LC_Check, "スイッチの動作モード選択\nピットリミッター・ローンチコントロールをハンドルスイッチに割り当てます");
                this.toolTip1.SetToolTip(this.Rev_Check, "マップ動作モード選択\n回転数ごとにカットタイムを設定");
                this.toolTip1.SetToolTip(this.Gear_Check, "マップ動作モード選択\nギアごとにカットタイムを設定  \n※要ギアレシオ設定");
                this.toolTip1.SetToolTip(this.Active_reignition_Check, "リミッター動作時に強制的に点火を再開します。\nリミッター動作時にエンジンがストップする場合はチェック");
                this.toolTip1.SetToolTip(this.Gear_ratio_SETUP_button, "スピード・ギアレシオのセットアップ");
                this.toolTip1.SetToolTip(this.LAUNCH_ComboBox, "ローンチコントロール時のリミッター回転数");
                this.toolTip1.SetToolTip(this.LC_Cancel_ComboBox, "ローンチコントロール解除スピード");
                this.toolTip1.SetToolTip(this.Speed_Check, "スピード信号を接続している場合チェック");
                this.toolTip1.SetToolTip(this.Neutral_Check, "ニュートラル信号を接続している場合はチェック");
                this.toolTip1.SetToolTip(this.Option_Check, "オプションギアハーネスを接続している場合はチェック");
                this.toolTip1.SetToolTip(this.Top_Gear_checkBox, "6速認識中はクイックシフト動作をキャンセルします");
                this.toolTip1.SetToolTip(this.Speed_label, "クリックするとスピードレート編集ウインドウを開きます");
            }
            catch
            {
                MessageBox.Show("利用可能なシリアルポートがありません", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            KeyPreview = true;
        }

        /// <summary>
        /// The buttons stay disabled until the write sequence has ended and for one second after,
        /// so that a second press cannot start a sequence while the first still runs.
        /// </summary>
        private async void button2_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.serialPort1.IsOpen)
                {
                    Send_button.Enabled = false;
                    ReLoad_button.Enabled = false;
                    // DATA_Write stops timer1 on entry and restarts it on exit, so polling resumes
                    // before the one-second pause below.
                    await this.DATA_Write('W');
                    // The counter is cleared here as well, so the watchdog counts from the end of
                    // the write.
                    SendCNT = 0;
                    await Task.Delay(1000);
                    Send_button.Enabled = true;
                    ReLoad_button.Enabled = true;

                    // Ticks that fire during the one-second pause increment SendCNT, so clearing
                    // it again here stops them from counting toward the disconnect limit.
                    SendCNT = 0;
                }
            }

            catch
            {

            }
        }

        /// <summary>
        /// Polls only while label_type differs from its reset text "Hardware type :", which acts as
        /// the disconnected marker. DATA_SEND("AR") runs on a thread-pool task stored in task2 and
        /// is not awaited, so the tick returns at once. SendCNT counts ticks since it was last
        /// cleared. Within this file, DATA_Write and button2_Click clear it.
        /// </summary>
        private async void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this.label_type.Text != "Hardware type :")
                {
                    this.task2 = Task.Run(delegate
                    {
                        this.DATA_SEND("AR");
                    });
                    this.SendCNT++;
                    // Starting from 0, the teardown begins on the 21st consecutive tick. The
                    // elapsed time depends on timer1's Interval.
                    if (this.SendCNT > 20)
                    {
                        // The timer is stopped before any await so no further ticks start during
                        // teardown. Resetting label_type also makes the guard above false until
                        // the text changes again.
                        this.task = null;
                        this.task2 = null;
                        this.timer1.Stop();
                        this.timer1.Enabled = false;
                        this.Connect_button.Text = "Please wait...";
                        this.label_type.Text = "Hardware type :";
                        await Task.Delay(1000);
                        // Both buffers are emptied before and after the one-second pause, so bytes
                        // arriving in that window are dropped before Close. comboBox8 is
                        // re-enabled so another port can be picked.
                        this.serialPort1.DiscardOutBuffer();
                        this.serialPort1.DiscardInBuffer();
                        Send_button.Enabled = false;
                        ReLoad_button.Enabled = false;
                        this.comboBox8.Enabled = true;
                        this.serialPort1.DiscardOutBuffer();
                        this.serialPort1.DiscardInBuffer();
                        this.serialPort1.Close();
                        await Task.Delay(100);
                        // Connect_button shows "Please wait..." from the start of teardown until
                        // the port is closed and 100 ms have passed.
                        this.Connect_button.Text = "Connect";
                    }
                }
            }
            catch
            {
                // Any exception from polling or teardown runs a shorter teardown with no
                // one-second pause. It resets the same controls and closes the port.
                this.Connect_button.Text = "Please wait...";
                this.label_type.Text = "Hardware type :";
                Send_button.Enabled = false;
                ReLoad_button.Enabled = false;
                this.comboBox8.Enabled = true;
                this.serialPort1.DiscardOutBuffer();
                this.serialPort1.DiscardInBuffer();
                await Task.Delay(100);
                this.timer1.Enabled = false;
                this.timer1.Stop();
                this.serialPort1.Close();
                this.Connect_button.Text = "Connect";
            }
        }

        /// <summary>
        /// Stops polling, then writes seven two-character request strings with pauses of 20 or 100
        /// ms between them. It then discards any bytes still unread in the input buffer and
        /// restarts timer1. Stopping the timer first keeps "AR" polls from being interleaved with
        /// these requests.
        /// </summary>
        private async void button3_Click(object sender, EventArgs e)
        {
            this.timer1.Stop();
            this.timer1.Enabled = false;

            await Task.Delay(20);
            this.serialPort1.Write("VR");
            await Task.Delay(20);
            this.serialPort1.Write("MR");
            await Task.Delay(20);
            this.serialPort1.Write("CR");
            await Task.Delay(20);
            this.serialPort1.Write("OR");
            await Task.Delay(100);
            this.serialPort1.Write("TR");
            await Task.Delay(100);
            this.serialPort1.Write("LR");
            await Task.Delay(20);
            this.serialPort1.Write("GR");
            await Task.Delay(100);
            this.serialPort1.DiscardInBuffer();
            this.timer1.Start();
            this.timer1.Enabled = true;

        }


        /// <summary>
        /// With 'W' it sends six frames in order (T, C, L, M, G, O), pausing 200 to 500 ms between
        /// them. With 'S' it sends one four-byte frame, and any other character sends nothing.
        /// Every frame begins with two fixed bytes, carries its own total length in byte 2 and ends
        /// with the byte 4. timer1 is stopped and SendCNT cleared at entry so no poll starts during
        /// the write.
        /// </summary>
        public async Task DATA_Write(char hed)
        {

            this.timer1.Stop();
            this.timer1.Enabled = false;
            await Task.Delay(100);
            this.SendCNT = 0;



            //パラメータ書き込みルーチン
            if (hed == 'W')
            {
                byte[] bytes;
                try
                {
                    // Tframe byte 3 is the only variable byte: it is 1 when Map_Change_SW_Check is
                    // checked, otherwise 0.
                    await Task.Delay(300);
                    byte[] Tframe = new byte[5];
                    Tframe[0] = 84;
                    Tframe[1] = 87;
                    Tframe[2] = 5;
                    Tframe[3] = 0;
                    Tframe[4] = 4;
                    if (Map_Change_SW_Check.Checked)
                    {
                        Tframe[3] = 1;
                    }
                    // This writes the same value, 5, that was placed in byte 2 above.
                    Tframe[2] = (byte)Tframe.Length;
                    this.serialPort1.Write(Tframe, 0, Tframe.Length);
                    // The empty loop spins until the output buffer drains, so the delay that
                    // follows counts from when the bytes left the buffer.
                    while (this.serialPort1.BytesToWrite != 0)
                    {
                    }
                    await Task.Delay(300);
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "Speedの値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                // Each Cframe field is parsed in its own try. A bad value shows a message box and
                // leaves that byte at 0, but the frame is still sent. Bytes 11 and 12 are never
                // assigned and go out as 0.
                byte[] Cframe = new byte[19];
                Cframe[0] = 67;
                Cframe[1] = 87;
                Cframe[2] = (byte)Cframe.Length;
                try
                {
                    // Convert.ToByte throws for text that is not a number or is outside 0 to 255.
                    Cframe[3] = System.Convert.ToByte(this.Cut_interval_comboBox.Text);
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "cutintervalの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    // "0.5" cannot be converted to a byte, so it is tested first and sent as 0.
                    if (this.Rev_Pals_Count_comboBox.Text != "0.5")
                    {
                        Cframe[4] = System.Convert.ToByte(this.Rev_Pals_Count_comboBox.Text);
                    }
                    else
                    {
                        Cframe[4] = 0;
                    }
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "Palscountの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    // The text "Disable" is sent as 0 delay, and any listed number is sent as-is.
                    if (this.Shift_Delay_comboBox.Text != "Disable")
                    {
                        Cframe[5] = System.Convert.ToByte(this.Shift_Delay_comboBox.Text);
                    }
                    else
                    {
                        Cframe[5] = 0;
                    }
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "ShiftOffsetの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    // Example: a gain of -250 plus 512 is 262 (0x0106), so Cframe[6] is 1 and
                    // Cframe[7] is 6. A gain of 250 gives 762, sent as 2 and 250. BitConverter
                    // returns little-endian bytes on the usual platforms, so bytes[1] is the high
                    // byte and the pair goes out high byte first.
                    bytes = BitConverter.GetBytes(System.Convert.ToInt16(this.Shift_Gain_comboBox.Text) + 512);
                    Cframe[6] = bytes[1];
                    Cframe[7] = bytes[0];
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "ShiftGainの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    Cframe[8] = System.Convert.ToByte(this.Neutral_comboBox.Text);
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "Neutralの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    // Maps the mode text to a code from 0 to 5. Any text not matched here,
                    // including a blank box, falls through to 6.
                    if (this.Delay_Mode_comboBox.Text == "Disable")
                    {
                        Cframe[9] = 0;
                    }
                    else if (this.Delay_Mode_comboBox.Text == "SHORT")
                    {
                        Cframe[9] = 1;
                    }
                    else if (this.Delay_Mode_comboBox.Text == "MIDDLE")
                    {
                        Cframe[9] = 2;
                    }
                    else if (this.Delay_Mode_comboBox.Text == "LONG")
                    {
                        Cframe[9] = 3;
                    }
                    else if (this.Delay_Mode_comboBox.Text == "1-rev")
                    {
                        Cframe[9] = 4;
                    }
                    else if (this.Delay_Mode_comboBox.Text == "2-rev")
                    {
                        Cframe[9] = 5;
                    }
                    else
                    {
                        Cframe[9] = 6;
                    }
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "CoilDelayの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    // Integer division drops the remainder, and only the low byte of the quotient
                    // is sent. Example: 12050 / 100 gives 120, sent as 120.
                    bytes = BitConverter.GetBytes(System.Convert.ToInt16(this.Limit_ComboBox.Text) / 100);
                    Cframe[10] = bytes[0];
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "SMOOTH_Shift_Delayの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    // Sent high byte first. Example: 4000 is 0x0FA0, so Cframe[13] is 15 and
                    // Cframe[14] is 160.
                    bytes = BitConverter.GetBytes(System.Convert.ToInt16(this.Shift_Limit_comboBox.Text));
                    Cframe[13] = bytes[1];
                    Cframe[14] = bytes[0];
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "ShiftLimitの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    // "Disable" is sent as two zero bytes. Any other value is encoded like
                    // Shift_Limit, high byte first.
                    if (this.Pit_Limit_comboBox.Text == "Disable")
                    {
                        Cframe[15] = 0;
                        Cframe[16] = 0;
                    }
                    else
                    {
                        bytes = BitConverter.GetBytes(System.Convert.ToInt16(this.Pit_Limit_comboBox.Text));
                        Cframe[15] = bytes[1];
                        Cframe[16] = bytes[0];
                    }
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "PITLimitの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                // Cframe[17] packs the checkboxes as bits: 32 reignition, 16 LED, 8 top gear, 4
                // speed, 2 neutral, 1 option. The option bit is set only when Neutral_Check is
                // unchecked. Example: LED, speed and neutral checked gives 16 | 4 | 2 = 22.
                if (this.LED_enabled_Check.Checked)
                {
                    Cframe[17] |= 16;
                }
                if (this.Speed_Check.Checked)
                {
                    Cframe[17] |= 4;
                }
                if (this.Neutral_Check.Checked)
                {
                    Cframe[17] |= 2;
                }
                else
                {
                    if (this.Option_Check.Checked)
                    {
                        Cframe[17] |= 1;
                    }
                }
                if (this.Top_Gear_checkBox.Checked)
                {
                    Cframe[17] |= 8;
                }
                if (this.Active_reignition_Check.Checked)
                {
                    Cframe[17] |= 32;
                }
                Cframe[18] = 4;

                // This write is not inside any try, so a port exception here leaves DATA_Write
                // before the later frames and before timer1 is restarted.
                this.serialPort1.Write(Cframe, 0, Cframe.Length);
                while (this.serialPort1.BytesToWrite != 0)
                {
                }
                await Task.Delay(500);
                // The L, M, G and O frames each sit inside a single try, so any conversion failure
                // skips sending that whole frame.
                try
                {
                    byte[] Lframe = new byte[7];
                    Lframe[0] = 76;
                    Lframe[1] = 87;
                    Lframe[2] = (byte)Lframe.Length;
                    // The launch-cancel value must convert to a byte from 0 to 255. The launch rpm
                    // is encoded as two bytes high first, or as two zeros for "Disable".
                    Lframe[3] = System.Convert.ToByte(this.LC_Cancel_ComboBox.Text);
                    if (this.LAUNCH_ComboBox.Text == "Disable")
                    {
                        Lframe[4] = 0;
                        Lframe[5] = 0;
                    }
                    else
                    {
                        bytes = BitConverter.GetBytes(System.Convert.ToInt16(this.LAUNCH_ComboBox.Text));
                        Lframe[4] = bytes[1];
                        Lframe[5] = bytes[0];
                    }
                    Lframe[6] = 4;
                    this.serialPort1.Write(Lframe, 0, Lframe.Length);
                    while (this.serialPort1.BytesToWrite != 0)
                    {
                    }
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "Launchの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                await Task.Delay(200);
                try
                {
                    byte[] Mframe = new byte[10];
                    Mframe[0] = 77;
                    Mframe[1] = 87;
                    Mframe[2] = (byte)Mframe.Length;
                    // Bytes 3 to 7 carry the five trackbar values, which the scroll handlers
                    // display in milliseconds.
                    Mframe[3] = (byte)this.trackBar_1.Value;
                    Mframe[4] = (byte)this.trackBar_2.Value;
                    Mframe[5] = (byte)this.trackBar_3.Value;
                    Mframe[6] = (byte)this.trackBar_4.Value;
                    Mframe[7] = (byte)this.trackBar_5.Value;
                    Mframe[8] = 0;
                    Mframe[9] = 4;
                    // Byte 8 selects the map mode: 1 when Rev_Check is checked, otherwise 0.
                    if (this.Rev_Check.Checked)
                    {
                        Mframe[8] = 1;
                    }
                    this.serialPort1.Write(Mframe, 0, Mframe.Length);
                    while (this.serialPort1.BytesToWrite != 0)
                    {
                    }
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "Mapの設定値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                await Task.Delay(200);
                try
                {
                    byte[] Gframe = new byte[16];
                    Gframe[0] = 71;
                    Gframe[1] = 87;
                    Gframe[2] = 0;
                    // Each ratio text is multiplied by 100, truncated to int and sent as two bytes
                    // high first. Example: "4.5" becomes 450 (0x01C2), sent as 1 and 194.
                    // float.Parse uses the current culture's decimal separator.
                    bytes = BitConverter.GetBytes((int)(float.Parse(this.textBox_1st.Text) * 100f));
                    Gframe[3] = bytes[1];
                    Gframe[4] = bytes[0];
                    bytes = BitConverter.GetBytes((int)(float.Parse(this.textBox_2nd.Text) * 100f));
                    Gframe[5] = bytes[1];
                    Gframe[6] = bytes[0];
                    bytes = BitConverter.GetBytes((int)(float.Parse(this.textBox_3rd.Text) * 100f));
                    Gframe[7] = bytes[1];
                    Gframe[8] = bytes[0];
                    bytes = BitConverter.GetBytes((int)(float.Parse(this.textBox_4th.Text) * 100f));
                    Gframe[9] = bytes[1];
                    Gframe[10] = bytes[0];
                    bytes = BitConverter.GetBytes((int)(float.Parse(this.textBox_5th.Text) * 100f));
                    Gframe[11] = bytes[1];
                    Gframe[12] = bytes[0];
                    bytes = BitConverter.GetBytes((int)(float.Parse(this.textBox_6th.Text) * 100f));
                    Gframe[13] = bytes[1];
                    Gframe[14] = bytes[0];
                    Gframe[15] = 4;
                    Gframe[2] = (byte)Gframe.Length;
                    this.serialPort1.Write(Gframe, 0, Gframe.Length);
                    while (this.serialPort1.BytesToWrite != 0)
                    {
                    }
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "GEARの値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                try
                {
                    await Task.Delay(300);
                    byte[] Oframe = new byte[6];
                    // Sends the first two bytes GetBytes returns in swapped order, so on a
                    // little-endian machine the low 16 bits of OneKmhz go out high byte first.
                    bytes = BitConverter.GetBytes(OneKmhz);
                    Oframe[0] = 79;
                    Oframe[1] = 87;
                    Oframe[2] = 0;
                    Oframe[3] = bytes[1];
                    Oframe[4] = bytes[0];
                    Oframe[5] = 4;
                    Oframe[2] = (byte)Oframe.Length;
                    this.serialPort1.Write(Oframe, 0, Oframe.Length);
                    while (this.serialPort1.BytesToWrite != 0)
                    {
                    }
                    await Task.Delay(300);
                }
                catch
                {
                    MessageBox.Show("送信数値エラー", "SPEED_Hzの値を確認してください", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            // The 'S' frame has no payload: two header bytes, the length 4, and the terminator 4.
            if (hed == 'S')
            {
                byte[] Sframe = new byte[4];
                Sframe[0] = 83;
                Sframe[1] = 87;
                Sframe[2] = 0;
                Sframe[3] = 4;
                Sframe[2] = (byte)Sframe.Length;
                this.serialPort1.Write(Sframe, 0, Sframe.Length);
                while (this.serialPort1.BytesToWrite != 0)
                {
                }
                await Task.Delay(300);
            }
            // This runs even when frames were skipped by failed conversions, so polling always
            // resumes unless an exception escaped earlier.
            this.SendCNT = 0;
            this.timer1.Start();
            this.timer1.Enabled = true;

        }

        private void button4_Click(object sender, EventArgs e)
        {
            // Writes the single request directly, with no timer stop and no buffer handling.
            this.serialPort1.Write("TR");
        }

        /// <summary>
        /// Keeps PIT_LC_Check and Map_Change_SW_Check opposite. Checking the first unchecks the
        /// second and enables both launch-control combos; unchecking it checks the map switch and
        /// disables them. DATA_Write reads Map_Change_SW_Check for Tframe and the launch combos for
        /// Lframe.
        /// </summary>
        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            if (this.PIT_LC_Check.Checked)
            {
                this.Map_Change_SW_Check.Checked = false;
                this.LAUNCH_ComboBox.Enabled = true;
                this.LC_Cancel_ComboBox.Enabled = true;
                return;
            }
            this.Map_Change_SW_Check.Checked = true;
            this.LAUNCH_ComboBox.Enabled = false;
            this.LC_Cancel_ComboBox.Enabled = false;
        }


        /// <summary>
        /// Each scroll handler shows one trackbar's value in milliseconds on its matching label.
        /// These are the values DATA_Write sends in Mframe bytes 3 to 7.
        /// </summary>
        private void trackBar5_Scroll(object sender, EventArgs e)
        {
            base.SuspendLayout();
            this.trackBar_1_label.Text = this.trackBar_1.Value.ToString() + "ms";
            base.ResumeLayout();
        }

        private void trackBar6_Scroll(object sender, EventArgs e)
        {
            base.SuspendLayout();
            this.trackBar_2_label.Text = this.trackBar_2.Value.ToString() + "ms";
            base.ResumeLayout();
        }

        private void trackBar7_Scroll(object sender, EventArgs e)
        {
            base.SuspendLayout();
            this.trackBar_3_label.Text = this.trackBar_3.Value.ToString() + "ms";
            base.ResumeLayout();
        }

        private void trackBar8_Scroll(object sender, EventArgs e)
        {
            base.SuspendLayout();
            this.trackBar_4_label.Text = this.trackBar_4.Value.ToString() + "ms";
            base.ResumeLayout();
        }

        private void trackBar9_Scroll(object sender, EventArgs e)
        {
            base.SuspendLayout();
            this.trackBar_5_label.Text = this.trackBar_5.Value.ToString() + "ms";
            base.ResumeLayout();
        }

        /// <summary>
        /// Measures the first-gear figure. It prompts, waits three seconds, then reads
        /// rpm_Speed_label 20 times, 300 ms apart (about six seconds), and writes the mean to
        /// textBox_1st. Example: readings summing to 90 give 4.5, which DATA_Write sends as 450.
        /// The handler awaits between samples, so the UI stays responsive while it runs.
        /// </summary>
        private async void button8_Click(object sender, EventArgs e)
        {
            float[] avrbuf = new float[20];
            float sum = 0f;
            float value = 0f;
            this.Message_label.Text = "1速・4000rpmにしてくだい";
            await Task.Delay(3000);
            this.Message_label.Text = "1速・測定中";
            for (int i = 0; i < 20; i++)
            {
                // Reads the displayed text, so each sample is whatever the label held at that
                // moment.
                avrbuf[i] = float.Parse(this.rpm_Speed_label.Text);
                await Task.Delay(300);
            }
            for (int j = 0; j < 20; j++)
            {
                sum += avrbuf[j];
            }
            value = sum / 20f;
            this.textBox_1st.Text = value.ToString();
            this.Message_label.Text = "1速測定・完了";
            await Task.Delay(2000);
            this.Message_label.Text = "";
        }

        /// <summary>
        /// Same steps as button8_Click, for second gear, writing the mean into textBox_2nd.
        /// </summary>
        private async void button9_Click(object sender, EventArgs e)
        {
            float[] avrbuf = new float[20];
            float sum = 0f;
            float value = 0f;
            this.Message_label.Text = "2速・4000rpmにしてくだい";
            await Task.Delay(3000);
            this.Message_label.Text = "2速・測定中";
            for (int i = 0; i < 20; i++)
            {
                avrbuf[i] = float.Parse(this.rpm_Speed_label.Text);
                await Task.Delay(300);
            }
            for (int j = 0; j < 20; j++)
            {
                sum += avrbuf[j];
            }
            value = sum / 20f;
            this.textBox_2nd.Text = value.ToString();
            this.Message_label.Text = "2速測定・完了";
            await Task.Delay(2000);
            this.Message_label.Text = "";
        }

        /// <summary>
        /// Same steps as button8_Click, for third gear, writing the mean into textBox_3rd.
        /// </summary>
        private async void button10_Click(object sender, EventArgs e)
        {
            float[] avrbuf = new float[20];
            float sum = 0f;
            float value = 0f;
            this.Message_label.Text = "3速・4000rpmにしてくだい";
            await Task.Delay(3000);
            this.Message_label.Text = "3速・測定中";
            for (int i = 0; i < 20; i++)
            {
                avrbuf[i] = float.Parse(this.rpm_Speed_label.Text);
                await Task.Delay(300);
            }
            for (int j = 0; j < 20; j++)
            {
                sum += avrbuf[j];
            }
            value = sum / 20f;
            this.textBox_3rd.Text = value.ToString();
            this.Message_label.Text = "3速測定・完了";
            await Task.Delay(2000);
            this.Message_label.Text = "";
        }

        /// <summary>
        /// Same steps as button8_Click, for fourth gear, writing the mean into textBox_4th.
        /// </summary>
        private async void button11_Click(object sender, EventArgs e)
        {
            float[] avrbuf = new float[20];
            float sum = 0f;
            float value = 0f;
            this.Message_label.Text = "4速・4000rpmにしてくだい";
            await Task.Delay(3000);
            this.Message_label.Text = "4速・測定中";
            for (int i = 0; i < 20; i++)
            {
                avrbuf[i] = float.Parse(this.rpm_Speed_label.Text);
                await Task.Delay(300);
            }
            for (int j = 0; j < 20; j++)
            {
                sum += avrbuf[j];
            }
            value = sum / 20f;
            this.textBox_4th.Text = value.ToString();
            this.Message_label.Text = "4速測定・完了";
            await Task.Delay(2000);
            this.Message_label.Text = "";
        }

        /// <summary>
        /// Same steps as button8_Click, for fifth gear, writing the mean into textBox_5th.
        /// </summary>
        private async void button12_Click(object sender, EventArgs e)
        {
            float[] avrbuf = new float[20];
            float sum = 0f;
            float value = 0f;
            this.Message_label.Text = "5速・4000rpmにしてくだい";
            await Task.Delay(3000);
            this.Message_label.Text = "5速・測定中";
            for (int i = 0; i < 20; i++)
            {
                avrbuf[i] = float.Parse(this.rpm_Speed_label.Text);
                await Task.Delay(300);
            }
            for (int j = 0; j < 20; j++)
            {
                sum += avrbuf[j];
            }
            value = sum / 20f;
            this.textBox_5th.Text = value.ToString();
            this.Message_label.Text = "5速測定・完了";
            await Task.Delay(2000);
            this.Message_label.Text = "";
        }

        /// <summary>
        /// Same steps as button8_Click, for sixth gear, writing the mean into textBox_6th.
        /// </summary>
        private async void button13_Click(object sender, EventArgs e)
        {
            float[] avrbuf = new float[20];
            float sum = 0f;
            float value = 0f;
            this.Message_label.Text = "6速・4000rpmにしてくだい";
            await Task.Delay(3000);
            this.Message_label.Text = "6速・測定中";
            for (int i = 0; i < 20; i++)
            {
                avrbuf[i] = float.Parse(this.rpm_Speed_label.Text);
                await Task.Delay(300);
            }
            for (int j = 0; j < 20; j++)
            {
                sum += avrbuf[j];
            }
            value = sum / 20f;
            // value.ToString() uses the current culture, matching the float.Parse that DATA_Write
            // applies to this box.
            this.textBox_6th.Text = value.ToString();
            this.Message_label.Text = "6速測定・完了";
            await Task.Delay(2000);
            this.Message_label.Text = "";
        }
    }
}
