/*
 * Runs the settings form's gear-ratio calibration and keeps its mode checkboxes and combo boxes
 * consistent with each other. The calibration handler disables the form's buttons, optionally
 * sends an 'S' command through DATA_Write, then reads the rpm label twenty times for each of six
 * gears and writes the mean into that gear's text box. The checkbox handlers change each other's
 * Checked and Enabled states, so setting one box can raise another box's CheckedChanged event. The
 * serial writes run only while Connect_button reads "DisConnect". Calibrated values go into the
 * text boxes and are sent only when Send is pressed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Ports;

namespace Quick_Shifter_Settingtool
{
    public partial class Form1 : Form
    {
        private async void button6_Click(object sender, EventArgs e)
        {
            DialogResult setupResult = MessageBox.Show("ギアレートセットアップを開始しますか？",
                                 "Calibration",
                                  MessageBoxButtons.YesNo);
            if (setupResult == DialogResult.Yes) {
                // Every button that could start another serial exchange or a second calibration is
                // disabled for the whole run, because the awaits below return control to the UI
                // thread and clicks would otherwise be handled mid-calibration.
                Connect_button.Enabled = false;
                Send_button.Enabled = false;
                ReLoad_button.Enabled = false;
                Gear_ratio_SETUP_button.Enabled = false;
                button_1st.Enabled = false;
                button_2nd.Enabled = false;
                button_3rd.Enabled = false;
                button_4th.Enabled = false;
                button_5th.Enabled = false;
                button_6th.Enabled = false;
                DialogResult speedResult = MessageBox.Show("スピードレートを設定しますか？",
                                 "Calibration",
                                  MessageBoxButtons.YesNo);

                // The speed question is asked after the buttons are disabled, so answering No
                // still leaves them locked until the gear loop ends.
                await Task.Delay(1000);

                try
                {
                    if (speedResult == DialogResult.Yes) {
                        Message_label.Text = "50km/hでタイヤを空転させてください";
                        // The 8 second wait gives time to reach the prompted 50 km/h before the
                        // 'S' command is sent; any exception from DATA_Write is caught below like
                        // a parse error.
                        await Task.Delay(8000);
                        await DATA_Write('S');
                        Message_label.Text = "スピード測定・完了";
                        await Task.Delay(2000);
                    }
                    // One buffer is reused for all six gears; each sampling loop overwrites all 20
                    // slots, so no old samples are left in it.
                    float[] avrArray = new float[20];//設定配列、呼び出し
                    float v = 0;
                    float sum = 0;

                    textBox_1st.Focus(); //1速にフォーカス
                    Message_label.Text = "1速・3000rpm以上にしてくだい"; //説明書き
                    // Each gear takes about 11 seconds: 3 s to settle, 20 samples at 300 ms (6 s),
                    // then 2 s showing the result.
                    await Task.Delay(3000);//3000ms待ち合わせ
                    Message_label.Text = "1速・測定中";//説明書き
                    //20回rpm読み込み値を配列に記録
                    for (int i = 0; i < 20; i++)
                    {
                        // The value comes from the label's current text, not from the port, so the
                        // reading is only as fresh as the last update of that label. float.Parse
                        // uses the current culture and throws on empty or non-numeric text, which
                        // aborts the remaining gears with earlier gears' boxes already filled.
                        avrArray[i] = float.Parse(rpm_Speed_label.Text);//rpm配列の要素に格納
                        await Task.Delay(300);//300ms待ち合わせ
                    }
                    //20個配列を足し合わせる
                    for (int i = 0; i < 20; i++)
                    {
                        sum = sum + avrArray[i];//配列平均加算
                    }
                    // Mean of the twenty samples, e.g. readings summing to 70000 give 3500. This
                    // relies on sum having been reset to 0 after the previous gear; without the
                    // reset the sums would accumulate across gears.
                    v = sum / 20;//20個で割る
                    // The mean is written with default float formatting, e.g. 3512.5, and is not
                    // sent to the device here.
                    textBox_1st.Text = v.ToString();
                    Message_label.Text = "1速測定・完了";
                    await Task.Delay(2000);//2000ms待ち合わせ
                    sum = 0;//平均感数リセット

                    //2速
                    textBox_2nd.Focus(); //2速にフォーカス
                    Message_label.Text = "2速・3000rpm以上にしてくだい"; //説明書き
                    await Task.Delay(3000);//3000ms待ち合わせ
                    Message_label.Text = "2速・測定中";//説明書き
                                                //20回rpm読み込み値を配列に記録
                    for (int i = 0; i < 20; i++)
                    {
                        avrArray[i] = float.Parse(rpm_Speed_label.Text);//rpm配列の要素に格納
                        await Task.Delay(300);//300ms待ち合わせ
                    }
                    //20個配列を足し合わせる
                    for (int i = 0; i < 20; i++)
                    {
                        sum = sum + avrArray[i];//配列平均加算
                    }
                    v = sum / 20;//20個で割る
                    textBox_2nd.Text = v.ToString();
                    Message_label.Text = "2速測定・完了";
                    await Task.Delay(2000);//2000ms待ち合わせ
                    // Each gear repeats the same sample, sum, divide and reset sequence; the reset
                    // must stay after the result is shown and before the next gear's sum.
                    sum = 0;//平均感数リセット
                    //3速
                    textBox_3rd.Focus(); //3速にフォーカス
                    Message_label.Text = "3速・3000rpm以上にしてくだい"; //説明書き
                    await Task.Delay(3000);//3000ms待ち合わせ
                    Message_label.Text = "3速・測定中";//説明書き
                                                //20回rpm読み込み値を配列に記録
                    for (int i = 0; i < 20; i++)
                    {
                        avrArray[i] = float.Parse(rpm_Speed_label.Text);//rpm配列の要素に格納
                        await Task.Delay(300);//300ms待ち合わせ
                    }
                    //20個配列を足し合わせる
                    for (int i = 0; i < 20; i++)
                    {
                        sum = sum + avrArray[i];//配列平均加算
                    }
                    v = sum / 20;//20個で割る
                    textBox_3rd.Text = v.ToString();
                    Message_label.Text = "3速測定・完了";
                    await Task.Delay(2000);//2000ms待ち合わせ
                    sum = 0;//平均感数リセット

                    //4速
                    textBox_4th.Focus(); //4速にフォーカス
                    Message_label.Text = "4速・3000rpm以上にしてくだい"; //説明書き
                    await Task.Delay(3000);//3000ms待ち合わせ
                    Message_label.Text = "4速・測定中";//説明書き
                                                //20回rpm読み込み値を配列に記録
                    for (int i = 0; i < 20; i++)
                    {
                        avrArray[i] = float.Parse(rpm_Speed_label.Text);//rpm配列の要素に格納
                        await Task.Delay(300);//300ms待ち合わせ
                    }
                    //20個配列を足し合わせる
                    for (int i = 0; i < 20; i++)
                    {
                        sum = sum + avrArray[i];//配列平均加算
                    }
                    v = sum / 20;//20個で割る
                    textBox_4th.Text = v.ToString();
                    Message_label.Text = "4速測定・完了";
                    await Task.Delay(2000);//2000ms待ち合わせ
                    sum = 0;//平均感数リセット

                    //5速
                    textBox_5th.Focus(); //5速にフォーカス
                    Message_label.Text = "5速・3000rpm以上にしてくだい"; //説明書き
                    await Task.Delay(3000);//3000ms待ち合わせ
                    Message_label.Text = "5速・測定中";//説明書き
                                                //20回rpm読み込み値を配列に記録
                    for (int i = 0; i < 20; i++)
                    {
                        avrArray[i] = float.Parse(rpm_Speed_label.Text);//rpm配列の要素に格納
                        await Task.Delay(300);//300ms待ち合わせ
                    }
                    //20個配列を足し合わせる
                    for (int i = 0; i < 20; i++)
                    {
                        sum = sum + avrArray[i];//配列平均加算
                    }
                    v = sum / 20;//20個で割る
                    textBox_5th.Text = v.ToString();
                    Message_label.Text = "5速測定・完了";
                    await Task.Delay(2000);//2000ms待ち合わせ
                    sum = 0;//平均感数リセット

                    //6速
                    textBox_6th.Focus(); //6速にフォーカス
                    Message_label.Text = "6速・3000rpm以上にしてくだい"; //説明書き
                    await Task.Delay(3000);//3000ms待ち合わせ
                    Message_label.Text = "6速・測定中";//説明書き
                                                //20回rpm読み込み値を配列に記録
                    for (int i = 0; i < 20; i++)
                    {
                        avrArray[i] = float.Parse(rpm_Speed_label.Text);//rpm配列の要素に格納
                        await Task.Delay(300);//300ms待ち合わせ
                    }
                    //20個配列を足し合わせる
                    for (int i = 0; i < 20; i++)
                    {
                        sum = sum + avrArray[i];//配列平均加算
                    }
                    v = sum / 20;//20個で割る
                    textBox_6th.Text = v.ToString();
                    Message_label.Text = "6速測定・完了";
                    // The sixth gear does not reset sum because the method ends after it; a
                    // seventh gear added below would need the reset.
                    await Task.Delay(3000);//3000ms待ち合わせ
                    Message_label.Text = "";

                    Send_button.Focus(); //ボタンにフォーカス
                    MessageBox.Show("ギアレートセットアップが完了しました、Sendを押すまで設定は反映されません。",
                                    "Calibration",
                                    MessageBoxButtons.OK);
                }
                catch
                {
                    // Any exception in the try block lands here, whether from parsing or the speed
                    // command, and calibration stops at the gear that failed.
                    MessageBox.Show("数値読み取りエラー",
                                    "Calibration",
                                    MessageBoxButtons.OK);
                }

                // Re-enabling runs after both success and failure, so the form is never left
                // locked; the code does not check whether a connection is open when it re-enables
                // Send and ReLoad.
                Connect_button.Enabled = true;
                Send_button.Enabled = true;
                ReLoad_button.Enabled = true;
                Gear_ratio_SETUP_button.Enabled = true;
                button_1st.Enabled = true;
                button_2nd.Enabled = true;
                button_3rd.Enabled = true;
                button_4th.Enabled = true;
                button_5th.Enabled = true;
                button_6th.Enabled = true;
                Send_button.Focus();
            }
        }

        private void checkBox5_CheckedChanged(object sender, EventArgs e)
        {
            // Rev mode relabels the five threshold labels as engine speeds. The neutral combo is
            // enabled only when Neutral is also checked, matching checkBox6_CheckedChanged.
            if (Rev_Check.Checked) {
                label25.Text = "2000rpm";
                label26.Text = "4000rpm";
                label27.Text = "6000rpm";
                label28.Text = "8000rpm";
                label29.Text = "10000rpm";
                if (Neutral_Check.Checked)
                    Neutral_comboBox.Enabled = true;
                // Unchecking Gear_Check raises its CheckedChanged event when the value actually
                // changes, which keeps rev and gear mode exclusive.
                Gear_Check.Checked = false;
            }
        }

        private void checkBox7_CheckedChanged(object sender, EventArgs e)
        {
            // Gear mode relabels the thresholds as shift pairs and disables the neutral combo,
            // which is only enabled in rev mode.
            if (Gear_Check.Checked)
            {
                Rev_Check.Checked = false;
                label25.Text = "1-2";
                label26.Text = "2-3";
                label27.Text = "3-4";
                label28.Text = "4-5";
                label29.Text = "5-6";
                Gear_Check.Checked = true;
                Neutral_comboBox.Enabled = false;
            }
            else
            {
                // Unchecking gear mode re-checks rev mode, so one of the two modes is always
                // selected through this handler.
                Rev_Check.Checked = true;
            }
        }

        private void label47_TextChanged(object sender, EventArgs e)
        {
            // Whenever the label text changes, bytes already received are dropped so the next read
            // starts on fresh data; DiscardInBuffer requires the port to be open, and SerialPort
            // throws InvalidOperationException otherwise.
            serialPort1.DiscardInBuffer();//古いデータを破棄
        }

        private void label43_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Turning speed mode off forces rev mode and locks out gear mode, top gear and the launch
        /// settings. When the option mode is on, gear mode stays enabled and rev mode is not
        /// forced, because the option mode requires gear mode.
        /// </summary>
        private void checkBox8_CheckedChanged(object sender, EventArgs e)
        {
            if (Speed_Check.Checked)
            {
                // With speed mode on, gear mode and the launch settings are available again;
                // LC_Cancel is enabled here even if LAUNCH reads "Disable".
                Gear_Check.Enabled = true;
                Top_Gear_checkBox.Enabled = true;
                LAUNCH_ComboBox.Enabled = true;
                LC_Cancel_ComboBox.Enabled = true;
            }
            else
            {
                if (!Option_Check.Checked)
                {
                    Neutral_Check.Enabled = true;
                }
                if (!Option_Check.Checked)
                {
                    Gear_Check.Enabled = false;
                    Rev_Check.Checked = true;
                }
                Top_Gear_checkBox.Enabled = false;
                LAUNCH_ComboBox.Enabled = false;
                LC_Cancel_ComboBox.Enabled = false;
            }
        }

        private void checkBox6_CheckedChanged(object sender, EventArgs e)
        {
            // Neutral and Option exclude each other: checking Neutral disables Option, and
            // checkBox9_CheckedChanged disables Neutral when Option is checked.
            if (Neutral_Check.Checked)
            {
                // The neutral combo only applies in rev mode, so in gear mode Neutral can be
                // checked while its combo stays disabled.
                if (Rev_Check.Checked)
                    Neutral_comboBox.Enabled = true;
                Option_Check.Enabled = false;
            }
            else
            {
                Neutral_comboBox.Enabled = false;
                Option_Check.Enabled = true;
            }
        }

        private void checkBox9_CheckedChanged(object sender, EventArgs e)
        {
            // The option mode reuses the rpm/Speed group for option data and disables gear-ratio
            // calibration and the per-gear buttons. It also forces gear mode, which in turn
            // unchecks rev mode through the Gear_Check event.
            if (Option_Check.Checked)
            {
                groupBox_rpm_Speed.Text = "Option_data";
                Neutral_Check.Enabled = false;
                Gear_ratio_SETUP_button.Enabled = false;
                button_1st.Enabled = false;
                button_2nd.Enabled = false;
                button_3rd.Enabled = false;
                button_4th.Enabled = false;
                button_5th.Enabled = false;
                button_6th.Enabled = false;
                Gear_Check.Checked = true;
            }
            else
            {
                groupBox_rpm_Speed.Text = "rpm/Speed";
                Neutral_Check.Enabled = true;
                Gear_ratio_SETUP_button.Enabled = true;
                button_1st.Enabled = true;
                button_2nd.Enabled = true;
                button_3rd.Enabled = true;
                button_4th.Enabled = true;
                button_5th.Enabled = true;
                button_6th.Enabled = true;
                // Leaving option mode drops gear mode only when speed mode is off, because
                // checkBox8_CheckedChanged makes gear mode unavailable without speed mode.
                if (!Speed_Check.Checked)
                {
                    Gear_Check.Checked = false;
                }
            }
        }

        private void LAUNCH_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The comparison is exact and case-sensitive, so any text other than "Disable",
            // including an empty selection, enables the cancel combo.
            if (LAUNCH_ComboBox.Text != "Disable") {
                LC_Cancel_ComboBox.Enabled = true;
            } else {
                LC_Cancel_ComboBox.Enabled = false;
            }
        }

        private void label42_Click(object sender, EventArgs e)
        {
            // The button text doubles as the connection state, so the dialog opens only while
            // connected.
            if (Connect_button.Text == "DisConnect")
            {
                // Form2 starts from the current OneKmhz, and the field changes only when the
                // dialog returns OK; Cancel or closing leaves it as it was.
                Form2 frm2 = new Form2(OneKmhz);
                frm2.StartPosition = FormStartPosition.CenterParent;
                //フォーム2を表示したときOKが押されたら、OneKmhzを更新する
                if (frm2.ShowDialog(this) == DialogResult.OK)
                {
                    // This throws if the dialog's value is not an integer.
                    OneKmhz = Convert.ToInt32(frm2.KMhz_form2);
                }
            }
        }

        private void label47_Click(object sender, EventArgs e)
        {
            if (Connect_button.Text == "DisConnect") {
                // "PR" is written as raw text with no terminator, and only while the button text
                // reports a connection.
                serialPort1.Write("PR");
            }
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            // The map-change switch and pit launch control exclude each other: turning the switch
            // on clears PIT_LC and locks both launch combos, and turning it off re-checks PIT_LC
            // and unlocks them.
            if (Map_Change_SW_Check.Checked) {
                PIT_LC_Check.Checked = false;
                LAUNCH_ComboBox.Enabled = false;
                LC_Cancel_ComboBox.Enabled = false;
            } else {
                PIT_LC_Check.Checked = true;
                LAUNCH_ComboBox.Enabled = true;
                LC_Cancel_ComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Like label47_Click, this writes only while connected, because writing to a closed
        /// SerialPort throws.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            if (Connect_button.Text == "DisConnect") {
                serialPort1.Write("PR");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // disposing is true only on an explicit Dispose call, so the designer's components
            // container is released then and not from the finalizer path; base.Dispose still runs
            // in both cases.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
