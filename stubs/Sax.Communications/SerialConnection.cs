// Stand-in for the Sax.Communications serial library, which no package registry serves. It has
// only the members that DORTEVIK.Engr.Serial.SerialComm calls, and drives the tty itself through
// libc (Mono's SerialPort cannot open a pseudo-terminal): the port is opened raw and
// non-blocking, a background thread polls it for bytes, keeps them until Read, and raises
// DataAvailable on that thread.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Sax.Communications
{
	public enum Parity { None, Odd, Even, Mark, Space }

	public enum CommStopBits { One, OnePointFive, Two }

	public enum TransferProtocol { None, XModem }

	public class SerialOptions
	{
		private string portName;
		private int baudRate;
		private bool flowDsrDtr;

		public SerialOptions(string PortName, int BaudRate, Parity Parity, int DataBits, CommStopBits StopBits,
			bool FlowControlDsrDtr, bool FlowControlCtsRts, bool FlowControlXonXoff, bool ParityCheck,
			bool DtrEnable, bool RtsEnable)
		{
			portName = PortName;
			baudRate = BaudRate;
			flowDsrDtr = FlowControlDsrDtr;
		}

		public string PortName { get { return portName; } }
		public int BaudRate { get { return baudRate; } }
		public bool FlowControlDsrDtr { get { return flowDsrDtr; } }
	}

	public class SerialConnection
	{
		public delegate void DataAvailableEventHandler(object sender, EventArgs e);
		public event DataAvailableEventHandler DataAvailable;

		private const int O_RDWR = 2;
		private const int O_NOCTTY = 0x100;
		private const int O_NONBLOCK = 0x800;
		private const int TCSANOW = 0;

		[DllImport("libc", SetLastError = true)]
		private static extern int open(string path, int flags);
		[DllImport("libc", SetLastError = true)]
		private static extern int close(int fd);
		[DllImport("libc", SetLastError = true)]
		private static extern int read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		private static extern int write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		private static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc", SetLastError = true)]
		private static extern int tcsetattr(int fd, int action, byte[] termios);
		[DllImport("libc")]
		private static extern void cfmakeraw(byte[] termios);
		[DllImport("libc", SetLastError = true)]
		private static extern int cfsetspeed(byte[] termios, uint speed);
		[DllImport("libc")]
		private static extern IntPtr strerror(int errnum);

		private SerialOptions options;
		private int fd = -1;
		private Thread poller;
		private byte[] received = new byte[0];
		private object sync = new object();

		public bool Break;
		public string TransferPath;
		public TransferProtocol TransferProtocol;

		public SerialOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		public void SetOptions(SerialOptions value)
		{
			options = value;
			if (IsOpen)
				SetSpeed();
		}

		public bool IsOpen
		{
			get { return fd >= 0; }
		}

		public int Available
		{
			get { lock (sync) { return received.Length; } }
		}

		public void Open()
		{
			if (IsOpen)
				throw new InvalidOperationException("The port is already open.");
			int handle = open(options.PortName, O_RDWR | O_NOCTTY | O_NONBLOCK);
			if (handle < 0)
				throw new InvalidOperationException(Error());
			fd = handle;
			try
			{
				SetSpeed();
			}
			catch
			{
				close(fd);
				fd = -1;
				throw;
			}
			lock (sync) { received = new byte[0]; }
			poller = new Thread(new ThreadStart(Poll));
			poller.IsBackground = true;
			poller.Start();
		}

		public void Close()
		{
			int handle = fd;
			fd = -1;
			if (poller != null && poller != Thread.CurrentThread)
				poller.Join();
			poller = null;
			if (handle >= 0)
				close(handle);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			lock (sync)
			{
				int n = Math.Min(count, received.Length);
				Array.Copy(received, 0, buffer, offset, n);
				byte[] rest = new byte[received.Length - n];
				Array.Copy(received, n, rest, 0, rest.Length);
				received = rest;
				return n;
			}
		}

		public int Write(byte[] buffer, int offset, int count)
		{
			if (!IsOpen)
				throw new InvalidOperationException("The port is closed.");
			int done = 0;
			while (done < count)
			{
				byte[] part = new byte[count - done];
				Array.Copy(buffer, offset + done, part, 0, part.Length);
				int n = write(fd, part, (IntPtr)part.Length);
				if (n < 0)
				{
					int err = Marshal.GetLastWin32Error();
					if (err != 11)	// EAGAIN: the tty is full for now
						throw new InvalidOperationException(Marshal.PtrToStringAnsi(strerror(err)));
					Thread.Sleep(1);
				}
				else
					done += n;
			}
			return done;
		}

		private void SetSpeed()
		{
			byte[] termios = new byte[256];
			if (tcgetattr(fd, termios) != 0)
				throw new InvalidOperationException(Error());
			cfmakeraw(termios);
			cfsetspeed(termios, (uint)options.BaudRate);
			if (tcsetattr(fd, TCSANOW, termios) != 0)
				throw new InvalidOperationException(Error());
		}

		private static string Error()
		{
			return Marshal.PtrToStringAnsi(strerror(Marshal.GetLastWin32Error()));
		}

		private void Poll()
		{
			byte[] buf = new byte[4096];
			while (true)
			{
				int handle = fd;
				if (handle < 0)
					return;
				int n = read(handle, buf, (IntPtr)buf.Length);
				if (n > 0)
				{
					lock (sync)
					{
						byte[] all = new byte[received.Length + n];
						Array.Copy(received, all, received.Length);
						Array.Copy(buf, 0, all, received.Length, n);
						received = all;
					}
					if (DataAvailable != null)
						DataAvailable(this, EventArgs.Empty);
				}
				else
					Thread.Sleep(10);
			}
		}
	}
}
