// Stand-in for System.IO.Ports.SerialPort, compiled into the tool only on a build that is not on Windows:
// Mono's SerialPort can't open a pseudo-terminal and never raises DataReceived on Linux. This one opens
// the device that PortName names (relative to the working directory, such as the COM5 link that socat
// makes), holds it for itself as Windows holds a COM port, and raises DataReceived from a thread of its
// own whenever bytes wait to be read. Only the members that Form1 uses are here.
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace System.IO.Ports {
	public class SerialPort {
		const int O_RDWR = 2, O_NOCTTY = 0x100, LOCK_EX = 2, LOCK_NB = 4, TCIFLUSH = 0, TCOFLUSH = 1, POLLIN = 1;
		const ulong TIOCOUTQ = 0x5411;

		[StructLayout(LayoutKind.Sequential)]
		struct PollFd {
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport("libc")] static extern int open(string path, int flags);
		[DllImport("libc")] static extern int close(int fd);
		[DllImport("libc")] static extern int flock(int fd, int operation);
		[DllImport("libc")] static extern int poll([In, Out] PollFd[] fds, ulong nfds, int timeout);
		[DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")] static extern int tcflush(int fd, int queue);
		[DllImport("libc")] static extern int ioctl(int fd, ulong request, out int value);

		int fd = -1;
		volatile bool isOpen;
		Thread watcher;

		public SerialPort(string portName) {
			PortName = portName;
		}

		public string PortName { get; set; }
		public int WriteBufferSize { get; set; }
		public int ReadBufferSize { get; set; }
		public int BaudRate { get; set; }
		public Parity Parity { get; set; }
		public StopBits StopBits { get; set; }
		public int DataBits { get; set; }
		public Handshake Handshake { get; set; }
		public bool RtsEnable { get; set; }
		public bool IsOpen { get { return isOpen; } }

		public event SerialDataReceivedEventHandler DataReceived;

		public void Open() {
			if (isOpen) throw new InvalidOperationException("The port is already open.");
			fd = open(PortName, O_RDWR | O_NOCTTY);
			if (fd < 0) throw new IOException("The port '" + PortName + "' does not exist.");
			if (flock(fd, LOCK_EX | LOCK_NB) != 0) {
				close(fd);
				throw new UnauthorizedAccessException("Access to the port '" + PortName + "' is denied.");
			}
			isOpen = true;
			watcher = new Thread(Watch) { IsBackground = true };
			watcher.Start();
		}

		public void Close() {
			if (!isOpen) return;
			isOpen = false;
			if (Thread.CurrentThread != watcher) watcher.Join();
			close(fd);
		}

		void Watch() {
			while (isOpen) {
				if (WaitForInput() && isOpen) {
					SerialDataReceivedEventHandler handler = DataReceived;
					if (handler != null) handler(this, null);
				}
			}
		}

		bool WaitForInput() {
			PollFd[] fds = { new PollFd { fd = fd, events = POLLIN } };
			return poll(fds, 1, 50) > 0;
		}

		public int ReadByte() {
			do {
				CheckOpen();
			} while (!WaitForInput());
			byte[] one = new byte[1];
			if ((long)read(fd, one, (IntPtr)1) != 1) throw new IOException("Read from '" + PortName + "' failed.");
			return one[0];
		}

		public void Write(string text) {
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			Write(bytes, 0, bytes.Length);
		}

		public void Write(byte[] buffer, int offset, int count) {
			CheckOpen();
			for (int done = 0; done < count;) {
				byte[] rest = new byte[count - done];
				Array.Copy(buffer, offset + done, rest, 0, rest.Length);
				long sent = (long)write(fd, rest, (IntPtr)rest.Length);
				if (sent <= 0) throw new IOException("Write to '" + PortName + "' failed.");
				done += (int)sent;
			}
		}

		public int BytesToWrite {
			get {
				CheckOpen();
				int waiting;
				return ioctl(fd, TIOCOUTQ, out waiting) == 0 ? waiting : 0;
			}
		}

		public void DiscardInBuffer() {
			CheckOpen();
			tcflush(fd, TCIFLUSH);
		}

		public void DiscardOutBuffer() {
			CheckOpen();
			tcflush(fd, TCOFLUSH);
		}

		void CheckOpen() {
			if (!isOpen) throw new InvalidOperationException("The port is closed.");
		}
	}
}
