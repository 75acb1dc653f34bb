using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SW_Updater.Tests
{
	/// <summary>
	/// Drives the real form: settings go under the program's key, the form is shown so that its own
	/// Load runs, and controls are found by the names InitializeComponent gives them.
	/// </summary>
	public abstract class FormTest : IDisposable
	{
		const string KeyName = "Software\\EVDAVAN\\SW_Updater";
		protected readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		protected SW_UpdaterForm Form;

		protected FormTest()
		{
			Directory.CreateDirectory(Dir);
			Directory.SetCurrentDirectory(Dir);
			Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
			Environment.SetEnvironmentVariable("LC_ALL", null);
			Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
			// A control touched from the serial port's thread throws, as under a debugger on Windows.
			Control.CheckForIllegalCrossThreadCalls = true;
		}

		public virtual void Dispose()
		{
			if (Form != null)
				Form.Dispose();
			Directory.Delete(Dir, true);
		}

		protected static void Save(string name, object value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
				key.SetValue(name, value);
		}

		protected static object Saved(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
				return key.GetValue(name);
		}

		/// <summary>An Intel HEX data record (type 00) at the address, with its checksum.</summary>
		protected static string Record(int address, byte[] data)
		{
			byte[] head = { (byte)data.Length, (byte)(address >> 8), (byte)address, 0 };
			int sum = head.Concat(data).Sum(b => b);
			return ":" + BitConverter.ToString(head.Concat(data).ToArray()).Replace("-", "") + ((byte)-sum).ToString("X2");
		}

		protected string HexFile(string name, params string[] lines)
		{
			string path = Path.Combine(Dir, name);
			File.WriteAllLines(path, lines.Concat(new[] { ":00000001FF" }));
			return path;
		}

		protected SW_UpdaterForm Start()
		{
			Form = new SW_UpdaterForm();
			Form.Show();
			Application.DoEvents();
			return Form;
		}

		protected T Find<T>(string name) where T : Control
		{
			return (T)Form.Controls.Find(name, true).Single();
		}

		protected ToolStripMenuItem Menu(string name)
		{
			return Find<MenuStrip>("menuStrip1").Items.Cast<ToolStripMenuItem>()
				.SelectMany(top => new[] { top }.Concat(top.DropDownItems.Cast<ToolStripMenuItem>()))
				.Single(item => item.Name == name);
		}

		protected string LastMessage()
		{
			ListBox messages = Find<ListBox>("messages_LB");
			return messages.Items.Count == 0 ? "" : messages.Items[messages.Items.Count - 1].ToString();
		}
	}
}
