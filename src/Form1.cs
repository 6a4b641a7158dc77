/*
 * Configures and monitors a device on a serial port. The connect handler opens the chosen port at
 * 19200 baud, 8N1, and probes it with a version request. It then repeats request commands until a
 * version reply arrives. Most replies arrive on the port's worker thread as frames: a one-letter
 * tag byte, a length byte, then length minus two more bytes, the last of which must be 0x04. Each
 * tag fills its own int array, and a UI-thread handler decodes that array into controls;
 * multi-byte values come high byte first, and several are offset or scaled before display. The
 * arrays, the version fields and MAP_sw are shared between the worker thread and the UI handlers,
 * and only the status frame is copied before hand-off.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Text;

namespace Quick_Shifter_Settingtool {
	public partial class Form1 : Form {
		/// <summary>
		/// Firmware version scaled by ten; Verdata divides it by ten, so 12 shows as 1.2.
		/// </summary>
		int Vdata;
		/// <summary>
		/// Hardware type code from the version reply: 0 to 2 show as TYPE-n and 3 as RevShifter;
		/// any other value leaves the type label unchanged.
		/// </summary>
		int Tdata;
		/// <summary>
		/// Cleared on every reply the port delivers, and again right after a successful connect.
		/// </summary>
		int SendCNT;
		/// <summary>
		/// Switch mode from the MAP SW reply, written only after that frame's terminator has been
		/// checked.
		/// </summary>
		int MAP_sw;
		public int OneKmhz;
		/// <summary>
		/// Payload of the latest status frame; the reader overwrites it in place, which is why it
		/// is cloned before the UI reads it.
		/// </summary>
		int[] data = new int[20];
		/// <summary>
		/// Each reply array takes as many bytes as its size, so a length byte above 32 here, or
		/// above 22 for the 20-element arrays, throws IndexOutOfRangeException. A length below 3
		/// makes the terminator index negative and throws too; either way the reader's catch closes
		/// the port.
		/// </summary>
		int[] Rdata = new int[30];
		int[] Ldata = new int[20];
		int[] Mdata = new int[20];
		int[] Gdata = new int[20];
		/// <summary>
		/// Created at construction; a successful connect stores the chosen port text under the
		/// value "port".
		/// </summary>
		RegistryKey regkey = Registry.CurrentUser.CreateSubKey(@"Software\AldeMex\sub");
		/// <summary>
		/// Replaced by a new 100 ms timer on each successful connect and set to null on disconnect.
		/// </summary>
		System.Windows.Forms.Timer timer1;
		SerialPort serialPort1;
		Task task;
		Task task2;

		System.ComponentModel.IContainer components;
		Button Connect_button;
		Button Send_button;
		Button ReLoad_button;
		ComboBox comboBox8;
		ToolTip toolTip1;
		TabPage tabPage3;
		TableLayoutPanel tableLayoutPanel4;
		TableLayoutPanel tableLayoutPanel8;
		GroupBox groupBox16;
		Label label_type;
		Label label_tool_ver;
		Label label_FW_ver;
		TableLayoutPanel tableLayoutPanel5;
		TabPage tabPage5;
		TableLayoutPanel tableLayoutPanel13;
		GroupBox groupBox10;
		TableLayoutPanel tableLayoutPanel14;
		Button button_1st;
		Button button_2nd;
		Button button_3rd;
		Button button_4th;
		Button button_5th;
		Button button_6th;
		TextBox textBox_6th;
		TextBox textBox_5th;
		TextBox textBox_4th;
		TextBox textBox_3rd;
		TextBox textBox_2nd;
		Label label36;
		Label label37;
		Label label38;
		Label label39;
		Label label40;
		Label label41;
		TextBox textBox_1st;
		TableLayoutPanel tableLayoutPanel15;
		GroupBox groupBox14;
		Label Gear2_label;
		GroupBox groupBox11;
		Label Speed_label;
		GroupBox groupBox_rpm_Speed;
		Label rpm_Speed_label;
		TableLayoutPanel tableLayoutPanel16;
		GroupBox groupBox12;
		TableLayoutPanel tableLayoutPanel18;
		Label Message_label;
		GroupBox groupBox15;
		Button Gear_ratio_SETUP_button;
		TabPage tabPage4;
		TableLayoutPanel tableLayoutPanel10;
		TableLayoutPanel tableLayoutPanel12;
		TableLayoutPanel tableLayoutPanel17;
		GroupBox groupBox17;
		CheckBox Gear_Check;
		CheckBox Rev_Check;
		TabPage tabPage2;
		TableLayoutPanel tableLayoutPanel2;
		Panel panel1;
		TableLayoutPanel tableLayoutPanel3;
		GroupBox groupBox1;
		TableLayoutPanel tableLayoutPanel9;
		GroupBox groupBox8;
		GroupBox groupBox2;
		TableLayoutPanel tableLayoutPanel19;
		Label Gear_label;
		TabControl tabControl1;
		TableLayoutPanel tableLayoutPanel21;
		GroupBox groupBox18;
		public ComboBox Rev_Pals_Count_comboBox;
		Label label8;
		internal ComboBox Cut_interval_comboBox;
		Label label4;
		Label label5;
		internal ComboBox Pit_Limit_comboBox;
		internal ComboBox Shift_Limit_comboBox;
		internal ComboBox Shift_Gain_comboBox;
		public ComboBox Shift_Delay_comboBox;
		Label label7;
		Label label14;
		Label label15;
		GroupBox groupBox4;
		Label MAP_label;
		ComboBox Neutral_comboBox;
		TableLayoutPanel tableLayoutPanel11;
		TableLayoutPanel tableLayoutPanel22;
		Label trackBar_5_label;
		Label trackBar_4_label;
		Label trackBar_3_label;
		Label trackBar_2_label;
		Label trackBar_1_label;
		TrackBar trackBar_1;
		TrackBar trackBar_2;
		TrackBar trackBar_3;
		TrackBar trackBar_5;
		Label label25;
		Label label26;
		Label label27;
		Label label28;
		Label label29;
		TrackBar trackBar_4;
		TableLayoutPanel tableLayoutPanel23;
		GroupBox groupBox6;
		CheckBox Active_reignition_Check;
		CheckBox LED_enabled_Check;
		GroupBox groupBox3;
		CheckBox Neutral_Check;
		CheckBox Speed_Check;
		GroupBox groupBox7;
		Label label46;
		Label label45;
		internal ComboBox LC_Cancel_ComboBox;
		internal ComboBox LAUNCH_ComboBox;
		GroupBox groupBox5;
		CheckBox Map_Change_SW_Check;
		CheckBox PIT_LC_Check;
		TableLayoutPanel tableLayoutPanel1;
		CheckBox Option_Check;
		GroupBox groupBox9;
		Label label23;
		Label label24;
		ComboBox Limit_ComboBox;
		ComboBox Delay_Mode_comboBox;
		GroupBox groupBox13;
		CheckBox Top_Gear_checkBox;
		TableLayoutPanel tableLayoutPanel6;
		Label Rod_Sensor_label;
		Label label1;
		TableLayoutPanel tableLayoutPanel7;
		Label Rev_label;
		Label label2;
		PictureBox logo;

		public Form1() {
			InitializeComponent();
		}
		private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e) {
			try {
				if (serialPort1.IsOpen) {
					// The first byte is the ASCII tag that selects the frame type; for example, 77
					// is 'M' and 65 is 'A'.
					int r = serialPort1.ReadByte();
					/////////////////////
					///MAPデータ受信////
					/////////////////////
					if (r == 77) {
						// The length counts the tag and length bytes too. Length 9 means seven
						// more bytes: Mdata[0] to Mdata[5] as data and Mdata[6] as the 0x04
						// terminator.
						int Mdatalength = serialPort1.ReadByte();
						for (int i = 0; i < Mdatalength - 2; i++) {
							Mdata[i] = serialPort1.ReadByte();
						}
						// A frame whose last byte is not 0x04 is dropped without a UI update,
						// though its bytes have already overwritten the array.
						if (Mdata[Mdatalength - 3] == 0x04) {
							// MAPdata reads the shared Mdata array whenever the UI thread runs it;
							// it gets no copy.
							this.BeginInvoke(new EventHandler(this.MAPdata));
						}
					}
					/////////////////////
					//ギアレシオ受信/////
					/////////////////////
					else if (r == 71) {
						int Gdatalength = serialPort1.ReadByte();
						for (int i = 0; i < Gdatalength - 2; i++) {
							Gdata[i] = serialPort1.ReadByte();
						}
						if (Gdata[Gdatalength - 3] == 0x04) {
							this.BeginInvoke(new EventHandler(this.GEARdata));
						}
					}

					/////////////////////
					/////ステータス受信/////
					/////////////////////
					else if (r == 65) {
						int dataLength = serialPort1.ReadByte();
						for (int i = 0; i < dataLength - 2; i++) {
							data[i] = serialPort1.ReadByte();
						}
						// Drops any bytes queued behind the status frame, including the start of
						// other replies that arrived with it.
						serialPort1.DiscardInBuffer();
						if (data[dataLength - 3] == 0x04) {
							// DataReceived runs on a worker thread, so the controls must be
							// updated through BeginInvoke. The handler gets a copy of the frame,
							// so a newer frame cannot overwrite it before the UI reads it.
							this.BeginInvoke(new EventHandler(this.infoText), data.Clone(), EventArgs.Empty);// UIスレッドに制御を依存する場合は、Delegateを利用する
						}
					}
					/////////////////////
					/////SmoothShift受信/////
					/////////////////////
					else if (r == 67) {
						int Rdatalength = serialPort1.ReadByte();
						for (int i = 0; i < Rdatalength - 2; i++) {
							Rdata[i] = serialPort1.ReadByte();
						}
						if (Rdata[Rdatalength - 3] == 0x04) {
							this.BeginInvoke(new EventHandler(this.Revdata));
						}
					}

					/////////////////////
					/////ローンチ受信/////
					/////////////////////
					else if (r == 76) {
						int Ldatalength = serialPort1.ReadByte();
						for (int i = 0; i < Ldatalength - 2; i++) {
							Ldata[i] = serialPort1.ReadByte();
						}
						if (Ldata[Ldatalength - 3] == 0x04) {
							this.BeginInvoke(new EventHandler(this.LAUNdata));
						}
					}

					/////////////////
					////バージョン////
					/////////////////
					else if (r == 86) {
						// Version frames skip their length byte and always carry exactly three
						// bytes: version, type and terminator.
						serialPort1.ReadByte();
						Vdata = serialPort1.ReadByte();
						Tdata = serialPort1.ReadByte();

						if (serialPort1.ReadByte() == 0x04) {
							this.BeginInvoke(new EventHandler(this.Verdata));
						}
					}

					/////////////////
					/////MAP SW/////
					/////////////////
					else if (r == 84) {
						// MAP SW frames also skip the length byte and carry one switch byte before
						// the terminator.
						serialPort1.ReadByte();
						int sw = serialPort1.ReadByte();
						if (serialPort1.ReadByte() == 0x04) {
							// Stored before BeginInvoke, so MAPSW sees the value from this frame.
							MAP_sw = sw;
							this.BeginInvoke(new EventHandler(this.MAPSW));
						}
					}
					SendCNT = 0;	//応答信号送られて来たらカウンタクリア
				}
			} catch  {
				// Any read failure, including an out-of-range length byte, ends up here and ends
				// the connection.
				serialPort1.Close();
				// This runs on the port's worker thread, so the controls are reset on the UI thread.
				this.BeginInvoke(new Action(() => {
					timer1.Enabled = false;
					timer1.Stop();
					Connect_button.Text = "Connect";
					Send_button.Enabled = false;
					ReLoad_button.Enabled = false;
					comboBox8.Enabled = true;
					MessageBox.Show("通信エラー", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}));
			}
		}

		/// <summary>
		/// Maps the switch byte onto two mutually exclusive checkboxes: 0 checks PIT_LC_Check, and
		/// any other value checks Map_Change_SW_Check.
		/// </summary>
		private void MAPSW(object sender, EventArgs e) {
			if (MAP_sw == 0) {
				Map_Change_SW_Check.Checked = false;
				PIT_LC_Check.Checked = true;
			} else {
				PIT_LC_Check.Checked = false;
				Map_Change_SW_Check.Checked = true;
			}
		}
		private void Verdata(object sender, EventArgs e) {
			try {
				// Example: Vdata 20 gives 2, which prints as "2", so the next line appends ".0" to
				// show "2.0"; Vdata 12 prints "1.2" unchanged.
				double version = (double)Vdata / 10;
				label_FW_ver.Text = "Firmware ver : " + version.ToString();
				if ((int)version == version) label_FW_ver.Text += ".0";
				// Changing this label ends the polling loop in button1_Click, which repeats while
				// the text is still exactly "Hardware type :".
				if (Tdata <= 2) label_type.Text = "Hardware type : TYPE-" + Tdata.ToString();
				else if (Tdata == 3) label_type.Text = "Hardware type : RevShifter";
				// The settings controls are unlocked only once a version reply has been decoded.
				trackBar_1.Enabled = true;
				trackBar_2.Enabled = true;
				trackBar_3.Enabled = true;
				trackBar_4.Enabled = true;
				trackBar_5.Enabled = true;
				Limit_ComboBox.Enabled = true;
				Delay_Mode_comboBox.Enabled = true;
				textBox_1st.Enabled = true;
				textBox_2nd.Enabled = true;
				textBox_3rd.Enabled = true;
				textBox_4th.Enabled = true;
				textBox_5th.Enabled = true;
				textBox_6th.Enabled = true;
				Gear_ratio_SETUP_button.Enabled = true;
				button_1st.Enabled = true;
				button_2nd.Enabled = true;
				button_3rd.Enabled = true;
				button_4th.Enabled = true;
				button_5th.Enabled = true;
				button_6th.Enabled = true;
				Rev_Check.Enabled = true;
				Gear_Check.Enabled = true;
			} catch  {
				MessageBox.Show("バージョン数値エラー", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void MAPdata(object sender, EventArgs e) {
			try {
				// TrackBar.Value throws when a byte is outside the bar's Minimum to Maximum range;
				// that shows the MAP error below and leaves the later bars unset.
				trackBar_1.Value = Mdata[0];
				trackBar_2.Value = Mdata[1];
				trackBar_3.Value = Mdata[2];
				trackBar_4.Value = Mdata[3];
				trackBar_5.Value = Mdata[4];
				trackBar_1_label.Text = Mdata[0].ToString() + "ms";
				trackBar_2_label.Text = Mdata[1].ToString() + "ms";
				trackBar_3_label.Text = Mdata[2].ToString() + "ms";
				trackBar_4_label.Text = Mdata[3].ToString() + "ms";
				trackBar_5_label.Text = Mdata[4].ToString() + "ms";
				// Byte 5 picks the mode: 1 checks Rev_Check, and any other value checks
				// Gear_Check.
				if (Mdata[5] == 1) {
					Rev_Check.Checked = true;
					Gear_Check.Checked = false;
				} else {
					Rev_Check.Checked = false;
					Gear_Check.Checked = true;
				}
			} catch  {
				MessageBox.Show("MAP数値エラー", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void GEARdata(object sender, EventArgs e) {
			try {
				double tmp;
				// Shift binds tighter than & and |, so this is high byte times 256 plus low byte,
				// in hundredths: bytes 1 and 44 give 300, shown as 3.
				tmp = (Gdata[0] << 8 & 0xFFFF | Gdata[1] & 0xFF) * 0.01;
				textBox_1st.Text = tmp.ToString();
				tmp = (Gdata[2] << 8 & 0xFFFF | Gdata[3] & 0xFF) * 0.01;
				textBox_2nd.Text = tmp.ToString();
				tmp = (Gdata[4] << 8 & 0xFFFF | Gdata[5] & 0xFF) * 0.01;
				textBox_3rd.Text = tmp.ToString();
				tmp = (Gdata[6] << 8 & 0xFFFF | Gdata[7] & 0xFF) * 0.01;
				textBox_4th.Text = tmp.ToString();
				tmp = (Gdata[8] << 8 & 0xFFFF | Gdata[9] & 0xFF) * 0.01;
				textBox_5th.Text = tmp.ToString();
				tmp = (Gdata[10] << 8 & 0xFFFF | Gdata[11] & 0xFF) * 0.01;
				textBox_6th.Text = tmp.ToString();
			} catch  {
				MessageBox.Show("ギアデータ数値エラー", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void LAUNdata(object sender, EventArgs e) {
			int launch;
			try {
				// Byte 0 is shown directly; bytes 1 and 2 form a 16-bit value in which 0 means
				// disabled.
				LC_Cancel_ComboBox.Text = Ldata[0].ToString();
				launch = Ldata[1] << 8 & 0xFFFF | Ldata[2] & 0xFF;
				if (launch == 0) {
					LAUNCH_ComboBox.Text = "Disable";
				} else {
					LAUNCH_ComboBox.Text = launch.ToString();
				}
				// This depends on Speed_Check, which Revdata sets from its flag byte, so the
				// result follows the last smooth-shift reply decoded.
				if (Speed_Check.Checked == true) {
					LC_Cancel_ComboBox.Enabled = true;
					LAUNCH_ComboBox.Enabled = true;
				} else {
					LC_Cancel_ComboBox.Enabled = false;
					LAUNCH_ComboBox.Enabled = false;
				}
			} catch  {
				MessageBox.Show("ローンチ数値エラー", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void Revdata(object sender, EventArgs e) {
			int tmp;
			try {
				tmp = Rdata[0];
				Cut_interval_comboBox.Text = tmp.ToString();
				tmp = Rdata[1];
				// A raw 0 stands for a count of 0.5.
				if (tmp != 0)
					Rev_Pals_Count_comboBox.Text = tmp.ToString();
				else
					Rev_Pals_Count_comboBox.Text = "0.5";
				tmp = Rdata[2];
				if (Rdata[2] != 0x00)
					Shift_Delay_comboBox.Text = tmp.ToString();
				else
					Shift_Delay_comboBox.Text = "Disable";
				// Gain is sent offset by 512: bytes 0x02 and 0x0A give 522, shown as 10, and a raw
				// 500 would show as -12.
				tmp = Rdata[3] << 8 & 0xFFFF | Rdata[4] & 0xFF;
				tmp = tmp - 512;
				Shift_Gain_comboBox.Text = tmp.ToString();
				tmp = Rdata[5];
				Neutral_comboBox.Text = tmp.ToString();
				// Codes 0 to 5 name the delay modes; any code above 5 shows as 1.5-rev.
				if (Rdata[6] == 0x00) {
					Delay_Mode_comboBox.Text = "Disable";
				} else if (Rdata[6] == 0x01) {
					Delay_Mode_comboBox.Text = "SHORT";
				} else if (Rdata[6] == 0x02) {
					Delay_Mode_comboBox.Text = "MIDDLE";
				} else if (Rdata[6] == 0x03) {
					Delay_Mode_comboBox.Text = "LONG";
				} else if (Rdata[6] == 0x04) {
					Delay_Mode_comboBox.Text = "1-rev";
				} else if (Rdata[6] == 0x05) {
					Delay_Mode_comboBox.Text = "2-rev";
				} else {
					Delay_Mode_comboBox.Text = "1.5-rev";
				}

				// The limit is sent in hundreds, so 120 shows as 12000. Bytes 8 and 9 are not
				// read.
				tmp = Rdata[7] * 100;
				Limit_ComboBox.Text = tmp.ToString();
				tmp = Rdata[10] << 8 & 0xFFFF | Rdata[11] & 0xFF;
				Shift_Limit_comboBox.Text = tmp.ToString();
				tmp = Rdata[12] << 8 & 0xFFFF | Rdata[13] & 0xFF;
				if (tmp == 0) {
					Pit_Limit_comboBox.Text = "Disable";
				} else {
					Pit_Limit_comboBox.Text = tmp.ToString();
				}
				// Byte 14 is a bit field: 4 is speed input, 2 neutral, 1 option, 8 top gear, 16
				// LED and 32 active reignition. The speed bit also unlocks Gear_Check and
				// Top_Gear_checkBox.
				if ((Rdata[14] & 4) == 4) {
					Gear_Check.Enabled = true;
					Top_Gear_checkBox.Enabled = true;
					Speed_Check.Checked = true;
				} else {
					Gear_Check.Enabled = false;
					Top_Gear_checkBox.Enabled = false;
					Speed_Check.Checked = false;
				}

				if ((Rdata[14] & 2) == 2) {
					Neutral_comboBox.Enabled = true;
					Neutral_Check.Checked = true;
				} else {
					Neutral_comboBox.Enabled = false;
					Neutral_Check.Checked = false;
				}

				if ((Rdata[14] & 1) == 1) {
					Option_Check.Checked = true;
				} else {
					Option_Check.Checked = false;
				}
				if ((Rdata[14] & 8) == 8) {
					Top_Gear_checkBox.Checked = true;
				} else {
					Top_Gear_checkBox.Checked = false;
				}
				if ((Rdata[14] & 16) == 16) {
					LED_enabled_Check.Checked = true;
				} else {
					LED_enabled_Check.Checked = false;
				}
				if ((Rdata[14] & 32) == 32) {
					Active_reignition_Check.Checked = true;
				} else {
					Active_reignition_Check.Checked = false;
				}
			} catch  {
				MessageBox.Show("SmoothShift数値エラー", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void infoText(object sender, EventArgs e) {
			// The sender is the cloned status array passed by the reader, so later frames cannot
			// change these values partway through the update.
			int[] data = (int[])sender;	// the status frame as it arrived
			UInt16 value;
			UInt16 rpm;
			UInt16 speed;
			try {
				this.SuspendLayout();
				value = (UInt16)(data[0] << 8 & 0xFFFF | data[1] & 0xFF);
				rpm = value;
				Rev_label.Text = value.ToString();
				value = (UInt16)(data[2] << 8 & 0xFFFF | data[3] & 0xFF);
				{
					Rod_Sensor_label.ForeColor = Color.Black;
					// The rod sensor value is centred on 512, so a raw 512 shows as 0.
					Rod_Sensor_label.Text = (value - 512).ToString();
				}

				// Gear byte 0 means neutral. The gear number is shown only when speed or option
				// input is on; neutral-only mode shows "-" for any gear, and with none of the
				// three the labels stay as they were.
				if (Speed_Check.Checked == true || Option_Check.Checked == true) {
					if (data[4] == 0x00) {
						Gear_label.ForeColor = Color.Green;
						Gear_label.Text = "N";
						Gear2_label.ForeColor = Color.Green;
						Gear2_label.Text = "N";
					} else {
						Gear_label.ForeColor = Color.Black;
						Gear_label.Text = data[4].ToString();
						Gear2_label.ForeColor = Color.Black;
						Gear2_label.Text = data[4].ToString();
					}
				} else if (Neutral_Check.Checked == true) {
					if (data[4] == 0x00) {
						Gear_label.ForeColor = Color.Green;
						Gear_label.Text = "N";
						Gear2_label.ForeColor = Color.Green;
						Gear2_label.Text = "N";
					} else {
						Gear_label.ForeColor = Color.Black;
						Gear_label.Text = "-";
						Gear2_label.ForeColor = Color.Black;
						Gear2_label.Text = "-";

					}
				}
				if (Option_Check.Checked == true) {
					// With the option input on, bytes 5-6 are tenths, so 123 shows as 12.3, and
					// the speed branch is skipped.
					value = (UInt16)(data[5] << 8 & 0xFFFF | data[6] & 0xFF);
					float mps = (float)value / 10;
					rpm_Speed_label.Text = mps.ToString();
				} else if (Speed_Check.Checked == true) {
					value = (UInt16)(data[5] << 8 & 0xFFFF | data[6] & 0xFF);
					speed = value;
					Speed_label.Text = value.ToString();
					// rpm per unit of speed, truncated to two decimals: 6000 rpm at 45 gives
					// 133.333..., shown as 133.33. Speed 0 gives infinity or NaN rather than an
					// exception, because the division is done in double.
					double ratio = Math.Floor((double)rpm / speed * 100) / 100;
					rpm_Speed_label.Text = ratio.ToString();
				}
				// Byte 9 is zero-based, so 0 shows as MAP1.
				MAP_label.Text = "MAP" + (data[9] + 1).ToString();
				this.ResumeLayout();
			} catch {
				MessageBox.Show("ステータス数値エラー", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public async void button1_Click(object sender, EventArgs e) {
			bool taskflag;
			try {
				// The button's own text holds the connection state: "Connect" starts a connect,
				// and any other text takes the disconnect branch.
				if (Connect_button.Text == "Connect" && comboBox8.Text != "") {
					Connect_button.Text = "Loading...";
					await Task.Delay(500);
					string com = comboBox8.Text;
					// Keeps the text from the first capital C up to the first ")", so "Bluetooth
					// (COM5)" becomes "COM5". A capital C earlier in the name would be taken as
					// the start.
					com = com.Remove(0, com.IndexOf("C"));
					com = com.Remove(com.IndexOf(")"));
					taskflag = true;
					timer1 = null;
					task = null;
					task2 = null;
					serialPort1 = null;
					serialPort1 = new SerialPort(com);
					serialPort1.PortName = com;
					serialPort1.WriteBufferSize = 512;
					serialPort1.ReadBufferSize = 512;
					serialPort1.BaudRate = 19200;
					serialPort1.Parity = Parity.None;
					serialPort1.StopBits = StopBits.One;
					serialPort1.DataBits = 8;
					serialPort1.Handshake = Handshake.None;
					serialPort1.RtsEnable = false;
					// The handler is attached before Open, so replies that arrive right after
					// opening reach it.
					serialPort1.DataReceived += new SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
					serialPort1.Open();

					// A write that completes clears taskflag. One that throws, or is still blocked
					// after 50 ms, leaves it set, and the port is rejected.
					task = Task.Run(() => {DATA_SEND("VR"); taskflag = false; });

					await Task.Delay(50);
					if(taskflag){
						serialPort1.DiscardOutBuffer();
						serialPort1.DiscardInBuffer();
						serialPort1.Close();
						serialPort1 = null;
						task = null;
						comboBox8.Enabled = true;
						Connect_button.Text = "Connect";
						Send_button.Enabled = false;
						ReLoad_button.Enabled = false;
						MessageBox.Show("通信ポートが違います、Bluetooth(発信)ポートを選択し直しててください", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					int cnt = 0;
					// Each round asks for the version. While Shift_Gain_comboBox is still empty
					// (no smooth-shift reply decoded yet), it also sends the other six requests
					// 100 ms apart. The loop ends once Verdata changes label_type.
					do {
						serialPort1.Write("VR");
						await Task.Delay(100);
						if (Shift_Gain_comboBox.Text == "") {
							serialPort1.Write("CR");
							await Task.Delay(100);
							serialPort1.Write("MR");
							await Task.Delay(100);
							serialPort1.Write("TR");
							await Task.Delay(100);
							serialPort1.Write("LR");
							await Task.Delay(100);
							serialPort1.Write("GR");
							await Task.Delay(100);
							serialPort1.Write("OR");
						}
						cnt++;
						// After more than 30 rounds the loop gives up and closes the port.
						if (cnt > 30) {
							serialPort1.Close();
							serialPort1 = null;
							task = null;
							comboBox8.Enabled = true;
							Connect_button.Text = "Connect";
							Send_button.Enabled = false;
							ReLoad_button.Enabled = false;
							MessageBox.Show("シフターユニットからの応答がありませんでした。", "接続に失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
							break;
						}
					} while (label_type.Text == "Hardware type :");
					// True only when the loop ended through the label change; the give-up path
					// leaves cnt at 31.
					if (30 >= cnt) {
						Connect_button.Text = "DisConnect";
						Send_button.Enabled = true;
						ReLoad_button.Enabled = true;
						regkey.SetValue("port", comboBox8.Text);
						comboBox8.Enabled = false;
						await Task.Delay(100);
						SendCNT = 0;
						// The periodic timer starts only after the device has answered the version
						// request.
						timer1 = new System.Windows.Forms.Timer();
						timer1.Interval = 100;
						timer1.Enabled = true;
						timer1.Tick += new EventHandler(timer1_Tick);
					}


				} else if (Connect_button.Text == "Connect" && comboBox8.Text == "") {
					MessageBox.Show("通信ポートを選択してください", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else {
					timer1.Stop();
					timer1.Enabled = false;
					timer1 = null;
					task = null;
					serialPort1.DiscardOutBuffer();
					serialPort1.DiscardInBuffer();
					Connect_button.Text = "Connect";
					Send_button.Enabled = false;
					ReLoad_button.Enabled = false;
					serialPort1.Close();
					serialPort1 = null;
					comboBox8.Enabled = true;
				}
			}
			catch {
				serialPort1 = null;
				task = null;
				comboBox8.Enabled = true;
				Connect_button.Text = "Connect";
				Send_button.Enabled = false;
				ReLoad_button.Enabled = false;
				MessageBox.Show("通信エラー\n再接続してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// 送信
		/// </summary>
		/// <param name="data">送信データ</param>
		void DATA_SEND(string data) {
			// Rethrowing passes write failures to the caller; in the connect probe this leaves
			// taskflag set, which marks the port as wrong.
			try {
				serialPort1.Write( data );	//送信
			} catch {
				throw;
			}
		}

		private async void Form1_FormClosed(object sender, FormClosedEventArgs e) {
			try {
				// If no port was ever created, the process exits at once. Otherwise an open port
				// is stopped and closed after a 30 ms pause, and any exception during shutdown is
				// ignored.
				if (serialPort1 == null) {
					System.Environment.Exit(0);
				} else {
					if (serialPort1.IsOpen) {
						timer1.Stop();
						timer1.Enabled = false;
						serialPort1.DiscardOutBuffer();
						serialPort1.DiscardInBuffer();
						await Task.Delay(30);
						serialPort1.Close();
					}
				}
			} catch  {
			}
		}

		/// <summary>
		/// シリアルポート一覧のコンボボックスに Bluetooth シリアルポートのみ表示
		/// </summary>
		/// <returns>表示するポート名</returns>
		public static string[] GetDeviceNames() {
			ArrayList devices = new ArrayList();
			// Matches COM followed by one to three digits with no leading zero, anywhere in the
			// device name.
			Regex regex = new Regex("(COM[1-9][0-9]?[0-9]?)");
			ManagementClass mc = new ManagementClass("Win32_PnPEntity");
			foreach (ManagementObject mo in mc.GetInstances()) {
				object name = mo.GetPropertyValue("Name");
				if (name != null) {
					string name2 = name.ToString();
					if (regex.IsMatch(name2)) {
						// Only names containing "Bluetooth" are kept, so other COM ports are left
						// out of the list.
						if (name2.Contains("Bluetooth")) {
							devices.Add(name2);
						}
					}
				}
			}
			if (devices.Count > 0) {
				string[] deviceNames = new string[devices.Count];
				int i = 0;
				foreach (object device in devices) {
					// Strips a fixed prefix from each name; the COM name that button1_Click later
					// parses stays in the remaining text.
					deviceNames[i++] = device.ToString().Replace("リンク経由の標準シリアル ", "");
				}
				return deviceNames;
			}
			// Returns null, not an empty array, when no device matches, so callers have to check
			// for null.
			return null;
		}
	}


}
