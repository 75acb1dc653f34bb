/*
 * Runs whole bootloader sessions against target.py, which runs in the test folder on COM3 and
 * writes what it receives into flash.bin and eeprom.bin there. Each test saves its settings,
 * starts the target, and only then starts the form. Reset drives one session, and the received
 * files, the target's printed lines and the recorded status texts are then compared with the hex
 * files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SW_Updater.Tests
{
	/// <summary>
	/// Bootloader sessions between the real form and stubs/target.py, on ./COM3 in the test's folder.
	/// </summary>
	public class SessionTests : FormTest
	{
		Process target;
		readonly List<string> printed = new List<string>();
		readonly List<string> statuses = new List<string>();

		/// <summary>
		/// Kills the target before the base class deletes the folder it works in.
		/// </summary>
		public override void Dispose()
		{
			if (target != null)
				target.Kill();
			base.Dispose();
		}

		void StartTarget(params string[] options)
		{
			// target.py must sit beside the test assembly; with the test folder as its working
			// folder, COM3 and the files it writes land there.
			string script = Path.Combine(Path.GetDirectoryName(typeof(SessionTests).Assembly.Location), "target.py");
			ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + script + "\" --port COM3 " + string.Join(" ", options));
			info.WorkingDirectory = Dir;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			target = Process.Start(info);
			// Lines arrive on another thread, hence the lock; a null Data marks the end of the
			// output and is dropped.
			target.OutputDataReceived += (sender, e) => { lock (printed) if (e.Data != null) printed.Add(e.Data); };
			target.BeginOutputReadLine();
			// Waiting for this line before saving CommPort means the port exists before the form
			// is started.
			WaitFor(() => Printed("COM3 ready"));
			Save("CommPort", 3);
		}

		bool Printed(string start)
		{
			lock (printed)
				return printed.Any(line => line.StartsWith(start));
		}

		void WaitFor(Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				// Twenty seconds without success fails the test with everything the target printed
				// so far.
				if (clock.Elapsed > TimeSpan.FromSeconds(20))
					lock (printed)
						Assert.Fail("timed out; the target printed: " + string.Join(" | ", printed));
				// DoEvents keeps the form's window messages flowing while the test waits on the UI
				// thread.
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>Presses Send Reset and waits until the target has had the lock bits.</summary>
		void Reset()
		{
			TextBox status = Find<TextBox>("status_T");
			// Every status text is recorded, so a test can check the states passed through as well
			// as the last one; each call adds one more handler.
			status.TextChanged += (sender, e) => statuses.Add(status.Text);
			Find<Button>("SendReset_B").PerformClick();
			// The lock bits are the session's last step, so the target having printed them and
			// this being the form's last message mark the end.
			WaitFor(() => Printed("lock:") && LastMessage() == "Sending LockBits");
		}

		static string[] Records(byte[] data)
		{
			// Splits data into 16-byte records at consecutive addresses: 300 bytes give (300 + 15)
			// / 16 = 19 records, the last holding 12 bytes.
			return Enumerable.Range(0, (data.Length + 15) / 16).Select(i => Record(i * 16, data.Skip(i * 16).Take(16).ToArray())).ToArray();
		}

		static byte[] Image(byte[] data, int size)
		{
			// Pads with 0xFF up to size; a size below data.Length makes Repeat throw.
			return data.Concat(Enumerable.Repeat((byte)0xFF, size - data.Length)).ToArray();
		}

		byte[] Received(string name)
		{
			return File.ReadAllBytes(Path.Combine(Dir, name));
		}

		/// <summary>
		/// Values wrap at 256 (i = 40 gives 281, stored as 25); 300 bytes span 3 pages of 128
		/// bytes, matching the target's "flash: 3 pages".
		/// </summary>
		static readonly byte[] Program = Enumerable.Range(0, 300).Select(i => (byte)(i * 7 + 1)).ToArray();

		[Fact]
		public void AWholeSessionSendsFlashEEpromAndLockBits()
		{
			Save("FlashFileName", HexFile("app.hex", Records(Program)));
			// Records of 2, 1 and 2 bytes make the 5 bytes the target reports; the rest of the
			// 1024-byte image stays 0xFF.
			Save("EEpromFileName", HexFile("data.hex", Record(0x0000, new byte[] { 1, 2 }), Record(0x0010, new byte[] { 3 }), Record(0x0100, new byte[] { 4, 5 })));
			Save("BLB01", true);
			Save("BLB11", true);
			StartTarget();
			Start();

			Reset();

			Assert.True(Printed("flash: 3 pages") && Printed("eeprom: 5 bytes") && Printed("lock: 14 EB ok"), string.Join(" | ", printed));
			Assert.Equal(Image(Program, 32 * 1024), Received("flash.bin"));
			byte[] eeprom = Image(new byte[0], 1024);
			eeprom[0] = 1; eeprom[1] = 2; eeprom[0x10] = 3; eeprom[0x100] = 4; eeprom[0x101] = 5;
			Assert.Equal(eeprom, Received("eeprom.bin"));
			Assert.Equal("Completed successfully, waiting for next target", statuses.Last());
			Assert.Equal("Mega 32", Find<Label>("Device").Text);
			Assert.Equal("128 Bytes", Find<Label>("PageSize").Text);
		}

		[Fact]
		public void GapsAbove128kAreSentAs0xFF()
		{
			// The type 04 record sets the upper address to 0x0002, so the next record at 0x0100
			// lands at 0x20100; its checksum is -(02+04+02) = F8.
			Save("FlashFileName", HexFile("app.hex", Record(0x0000, new byte[] { 1 }), ":020000040002F8", Record(0x0100, new byte[] { 2 })));
			StartTarget("--identity", "EVdq2");
			Start();

			Reset();

			// Everything from 0x00001 to 0x200FF is expected as 0xFF.
			byte[] flash = Image(new byte[] { 1 }, 256 * 1024);
			flash[0x20100] = 2;
			Assert.Equal(flash, Received("flash.bin"));
		}

		[Fact]
		public void AFlashFileWithAWrongChecksumSendsTheEndMarkerAndNoPage()
		{
			string file = HexFile("app.hex", Records(Program));
			Save("FlashFileName", file);
			StartTarget();
			Start();
			string bad = Record(0x0000, new byte[] { 1, 2, 3 });
			// The file is rewritten after Start, so the form starts with a good file; the last two
			// characters replace the checksum F7, -(03+01+02+03), with 00.
			File.WriteAllText(file, bad.Substring(0, bad.Length - 2) + "00");

			Reset();

			Assert.True(Printed("flash: 0 pages"), string.Join(" | ", printed));
			Assert.Equal(Image(new byte[0], 32 * 1024), Received("flash.bin"));
			Assert.Contains("No Flash file...  Open file first!", statuses);
		}

		[Fact]
		public void APageAskedForAgainIsResent()
		{
			Save("FlashFileName", HexFile("app.hex", Records(Program)));
			StartTarget("--resend", "1");
			Start();

			Reset();

			Assert.True(Printed("flash: 3 pages"), string.Join(" | ", printed));
			Assert.Equal(Image(Program, 32 * 1024), Received("flash.bin"));
			// A resent page must still end in success, with the retry named in the status and no
			// failure message.
			Assert.Contains("Completed successfully after retrying, waiting for next target", statuses);
			Assert.DoesNotContain("Programming failure", Find<ListBox>("messages_LB").Items.Cast<string>());
		}

		[Fact]
		public void MoreThanThreeResendsGiveUp()
		{
			Save("FlashFileName", HexFile("app.hex", Records(Program)));
			// Four requests for page 0, one more than the three resends the test's name allows.
			StartTarget("--resend", "0", "--resend", "0", "--resend", "0", "--resend", "0");
			Start();

			Reset();

			Assert.Contains("Programming failure", Find<ListBox>("messages_LB").Items.Cast<string>());
			Assert.Contains("Cancelled due to error...", statuses);
		}
	}
}
