using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quick_Shifter_Settingtool.Tests
{
    /// <summary>
    /// One Form1 in a folder of its own, as a user starts the tool there: COM links made by socat with
    /// the unit stand-in behind them, the message loop pumped while handlers await, and every message
    /// box read and answered.
    /// </summary>
    sealed class Bench : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "shifter-" + Guid.NewGuid().ToString("N"));
        public Form1 Form;
        /// <summary>Each message box shown, as "caption: text".</summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>Button texts to press on the next message boxes; OK when empty.</summary>
        public readonly Queue<string> Answers = new Queue<string>();
        readonly List<string> unitLog = new List<string>();
        readonly List<Process> units = new List<Process>();
        readonly System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 50 };

        public Bench()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            dialogs.Tick += AnswerDialogs;
            dialogs.Start();
        }

        /// <summary>The write frames the unit took, as it logged them: "CW 19 50 2 ...".</summary>
        public string[] UnitFrames
        {
            get { lock (unitLog) return unitLog.ToArray(); }
        }

        /// <summary>Starts the unit stand-in behind a new link named port in the folder.</summary>
        public Process StartUnit(string port, int rpm, int rod, int gear, int speed, int option, int version, int type)
        {
            string unit = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShifterUnit.exe");
            var socat = Process.Start(new ProcessStartInfo("socat",
                $"PTY,link={port},raw,echo=0 \"EXEC:mono {unit} {rpm} {rod} {gear} {speed} {option} {version} {type}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = Folder,
            });
            socat.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (unitLog) unitLog.Add(e.Data); };
            socat.BeginErrorReadLine();
            units.Add(socat);
            Until(() => Directory.GetFileSystemEntries(Folder, port).Any(), 10);
            return socat;
        }

        /// <summary>A Form1 connected on COM5 to a unit at rpm and speed, gear 3, rod sensor 600, firmware 2.3, TYPE-1.</summary>
        public static Bench Connected(int rpm = 5000, int speed = 61)
        {
            var bench = new Bench();
            bench.StartUnit("COM5", rpm, 600, 3, speed, 0, 23, 1);
            bench.Open();
            bench.Connect();
            return bench;
        }

        /// <summary>The first unit started, behind its socat.</summary>
        public Process Unit => units[0];

        /// <summary>Presses DisConnect, then connects a fresh Form1 to the same unit.</summary>
        public void Reconnect()
        {
            Click("Connect_button");
            Form.Dispose();
            Open();
            Connect();
        }

        /// <summary>Stops (SIGSTOP) or resumes (SIGCONT) the unit behind socat.</summary>
        public void Signal(Process socat, string signal)
        {
            Process.Start("pkill", $"-{signal} -P {socat.Id}").WaitForExit();
        }

        public Form1 Open()
        {
            Form = new Form1();
            Form.Show();
            Pump(0.2);
            return Form;
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true)[0];
        }

        public string Text(string name)
        {
            return Get<Control>(name).Text;
        }

        public void Click(string name)
        {
            Get<Button>(name).PerformClick();
        }

        /// <summary>Raises a control's event as the user's action does: a label's OnClick, a bar's OnScroll.</summary>
        public void Raise(string name, string onEvent)
        {
            var control = Get<Control>(name);
            control.GetType().GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null)
                .Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>Chooses the port's entry and presses Connect, then waits for DisConnect.</summary>
        public void Connect(string port = "COM5")
        {
            Get<ComboBox>("comboBox8").Text = "Bluetooth (" + port + ")";
            Click("Connect_button");
            Until(() => Text("Connect_button") == "DisConnect", 10);
            Pump(0.5);
        }

        public void Until(Func<bool> done, double seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException("not reached within " + seconds + " s");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Pump(double seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            Until(() => DateTime.Now > end, seconds + 1);
        }

        void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
            {
                if (box.GetType().Name != "MessageBoxForm" || !box.Visible) continue;
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                Messages.Add(box.Text + ": " + text);
                string answer = Answers.Count > 0 ? Answers.Dequeue() : "OK";
                box.Controls.OfType<Button>().First(b => b.Text == answer).PerformClick();
            }
        }

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed)
            {
                if (Text("Connect_button") == "DisConnect")
                {
                    Click("Connect_button");
                    Pump(0.3);
                }
                Form.Dispose();
            }
            dialogs.Dispose();
            foreach (var socat in units)
            {
                if (socat.HasExited) continue;
                Signal(socat, "CONT");
                socat.Kill();
                socat.WaitForExit();
            }
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Folder, true);
        }
    }
}
