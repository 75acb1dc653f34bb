// Stand-in for System.IO.Ports.SerialPort, for Mono on Linux: there the real class never raises
// DataReceived and its Open refuses a pseudo-terminal. src/SW_Updater.csproj compiles it into the
// program only where the OS is not Windows, so on Windows the real class stays. It has only the
// members the form uses. Open opens the file named PortName in the working folder ("COM3" is
// ./COM3), as Mono's own class does; a background thread reads what arrives into a buffer and
// raises DataReceived on that thread, as Windows does. A pseudo-terminal has no modem lines, so
// DtrEnable and RtsEnable are only kept as set.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace System.IO.Ports
{
	public class SerialDataReceivedEventArgs : EventArgs
	{
	}

	public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

	public class SerialPort : Component
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		private const short POLLIN = 1;

		[DllImport("libc")]
		private static extern int poll(ref PollFd fds, uint nfds, int timeout);

		private readonly Queue<byte> received = new Queue<byte>();
		private FileStream input;
		private FileStream output;
		private Thread reader;

		public SerialPort(IContainer container)
		{
			container.Add(this);
			PortName = "COM1";
			BaudRate = 9600;
		}

		public event SerialDataReceivedEventHandler DataReceived;

		public string PortName { get; set; }
		public int BaudRate { get; set; }
		public bool DtrEnable { get; set; }
		public bool RtsEnable { get; set; }

		public bool IsOpen
		{
			get { return input != null; }
		}

		public int BytesToRead
		{
			get { lock (received) return received.Count; }
		}

		/// <summary>
		/// Throws IOException (FileNotFoundException and the like) when the file can't be opened.
		/// </summary>
		public void Open()
		{
			if (IsOpen)
				throw new InvalidOperationException("The port is already open.");
			FileStream line = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
			output = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
			input = line;
			reader = new Thread(ReadLine);
			reader.IsBackground = true;
			reader.Start(line);
		}

		public void Close()
		{
			FileStream line = input;
			if (line == null)
				return;
			input = null;
			if (reader != Thread.CurrentThread)
				reader.Join(500);
			line.Dispose();
			output.Dispose();
			lock (received)
				received.Clear();
		}

		public void Write(string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			Write(bytes, 0, bytes.Length);
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			if (!IsOpen)
				throw new InvalidOperationException("The port is closed.");
			// The UI thread and the reading thread both write; one at a time, so that neither flushes
			// the other's bytes from the stream's buffer twice.
			lock (output)
			{
				output.Write(buffer, offset, count);
				output.Flush();
			}
		}

		/// <summary>
		/// Takes the next byte from the buffer, or waits on the line when the buffer is empty.
		/// </summary>
		public int ReadByte()
		{
			lock (received)
			{
				if (received.Count > 0)
					return received.Dequeue();
			}
			byte[] one = new byte[1];
			if (Wait(input, one) == 0)
				throw new InvalidOperationException("The port is closed.");
			return one[0];
		}

		public int ReadChar()
		{
			return ReadByte();
		}

		private void ReadLine(object stream)
		{
			FileStream line = (FileStream)stream;
			byte[] buffer = new byte[256];
			int count;
			while ((count = Wait(line, buffer)) > 0)
			{
				lock (received)
				{
					for (int i = 0; i < count; i++)
						received.Enqueue(buffer[i]);
				}
				SerialDataReceivedEventHandler handler = DataReceived;
				if (handler != null)
					handler(this, new SerialDataReceivedEventArgs());
			}
		}

		/// <summary>
		/// Reads what the line has, once it has something. Returns 0 when the port is closed or the
		/// line has ended.
		/// </summary>
		private int Wait(FileStream line, byte[] buffer)
		{
			try
			{
				PollFd fd = new PollFd();
				fd.fd = line.SafeFileHandle.DangerousGetHandle().ToInt32();
				fd.events = POLLIN;
				while (line == input)
				{
					if (poll(ref fd, 1, 100) > 0)
						return line.Read(buffer, 0, buffer.Length);
				}
			}
			catch (Exception)
			{
			}
			return 0;
		}
	}
}
