/*
 * Checks the form from start-up through its menus, combos, buttons and check boxes with no target
 * attached. Captions follow LANG, and the saved flash file is checked on load. Settings go to the
 * program's registry key and come back from it. Send Reset writes into a plain ./COM3 file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SW_Updater.Tests
{
	public class StartTests : FormTest
	{
		[Fact]
		public void StartsInTheLocaleLanguageAndLoadsTheSavedFlashFile()
		{
			Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
			// Records of 16 and 4 bytes give the 20 bytes the message reports.
			Save("FlashFileName", HexFile("app.hex", Record(0x0000, new byte[16]), Record(0x0010, new byte[4])));

			Start();

			// LANG set to de_DE before Start selects the German captions.
			Assert.Equal("Sprache", Menu("languageToolStripMenuItem").Text);
			Assert.Equal("Meldungen", Find<GroupBox>("messages_GB").Text);
			Assert.Equal("Flash Hex Datei ok 20 Bytes", LastMessage());
			Assert.Equal("Bereit -> warte ...", Find<TextBox>("status_T").Text);
		}

		[Fact]
		public void AFlashFileWithAWrongChecksumIsRefusedAtStart()
		{
			string bad = Record(0x0010, new byte[] { 1, 2, 3 });
			Save("FlashFileName", HexFile("bad.hex", Record(0x0000, new byte[16]), bad.Substring(0, bad.Length - 2) + "00"));

			Start();

			Assert.Equal("Error in Flash Hex file line 1", LastMessage());
			Assert.Equal("No Flash file...  Open file first!", Find<TextBox>("status_T").Text);
			Assert.Equal("", Find<TextBox>("sw_version_T").Text);
		}

		[Fact]
		public void TheLanguageMenuSwitchesTheCaptionsBothWays()
		{
			Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
			Start();

			// Switching applies at once to menu and labels, and again in the other direction.
			Menu("englishToolStripMenuItem").PerformClick();
			Assert.Equal("Language", Menu("languageToolStripMenuItem").Text);
			Assert.Equal("Select COM port", Find<Label>("COM_port_select_L").Text);

			Menu("germanToolStripMenuItem").PerformClick();
			Assert.Equal("Sprache", Menu("languageToolStripMenuItem").Text);
			Assert.Equal("COM Port wählen", Find<Label>("COM_port_select_L").Text);
		}

		[Fact]
		public void HelpInfoOpensTheAboutBoxWithThePortsName()
		{
			Save("CommPort", 3);
			Start();

			Menu("infoToolStripMenuItem").PerformClick();
			Application.DoEvents();

			AboutForm about = Application.OpenForms.OfType<AboutForm>().Single();
			// The label starts with the port's name whether it ends in open or closed.
			Assert.Contains(about.Controls.Cast<Control>(), c => c.Text.StartsWith("COM3"));
			about.Close();
		}

		/// <summary>Chooses an entry the way a user does, so the combo raises SelectionChangeCommitted.</summary>
		void Choose(string combo, int index)
		{
			ComboBox box = Find<ComboBox>(combo);
			// Setting SelectedIndex in code does not raise SelectionChangeCommitted, which only a
			// user's choice raises, so the protected OnSelectionChangeCommitted is invoked by
			// reflection.
			box.SelectedIndex = index;
			typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void PortAndSpeedChosenInTheCombosAreSavedOnceThePortOpens()
		{
			// An empty file named COM3 in the test folder lets the port open.
			File.WriteAllText(Path.Combine(Dir, "COM3"), "");
			Start();

			Choose("COM_port_CB", 3);
			Choose("baudrate_CB", 4);

			// The registry holds the chosen indexes, 3 and 4, as the saved values.
			Assert.Equal("3", Saved("CommPort").ToString());
			Assert.Equal("4", Saved("CommSpeed").ToString());
		}

		[Fact]
		public void SendResetWritesResetOrSaysThePortIsClosed()
		{
			File.WriteAllText(Path.Combine(Dir, "COM3"), "");
			Save("CommPort", 3);
			Start();

			Find<Button>("SendReset_B").PerformClick();
			// The file started empty, so its whole content is what Send Reset wrote.
			Assert.Equal("RESET", File.ReadAllText(Path.Combine(Dir, "COM3")));
			Assert.Equal("Reset sent", LastMessage());

			// Pressing this on an open port closes it, and its caption returns to the open action.
			Find<Button>("COM_open_close_B").PerformClick();
			Assert.Equal("Open COM port", Find<Button>("COM_open_close_B").Text);
			Find<Button>("SendReset_B").PerformClick();
			Assert.Equal("Your COM port is closed!", LastMessage());
		}

		[Fact]
		public void CheckedPortLinesAndLockBitsAreSavedAndRestored()
		{
			Start();
			Find<CheckBox>("DTR").Checked = true;
			Find<CheckBox>("RTS").Checked = true;
			Find<CheckBox>("BLB12").Checked = true;

			// Each check is saved as soon as it changes, before the form is disposed.
			Assert.True(Convert.ToBoolean(Saved("CommDTR")) && Convert.ToBoolean(Saved("CommRTS")) && Convert.ToBoolean(Saved("BLB12")));
			Form.Dispose();
			Start();
			// A new form on the same key restores them; BLB01 was never set, since the constructor
			// deleted the key.
			Assert.True(Find<CheckBox>("DTR").Checked && Find<CheckBox>("RTS").Checked && Find<CheckBox>("BLB12").Checked);
			Assert.False(Find<CheckBox>("BLB01").Checked);
		}
	}
}
