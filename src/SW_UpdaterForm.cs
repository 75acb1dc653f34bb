/*
 * Presents a Windows Forms tool that loads HEX image files for flash and EEPROM and streams them
 * over a serial port to a target, which drives the exchange with single-character requests. The
 * user picks the files, port, baud rate, DTR/RTS and four lock-bit boxes; each choice is saved
 * under a per-user registry key and restored by the Load handler, which also opens the port and
 * test-parses the flash file. Comm1_DataReceived runs on the serial port's worker thread and acts
 * on each received byte: handshakes, page and byte sends with resend, lock bits, and target
 * information labels. UI updates from that thread go through Invoke-based helpers. Shared fields
 * tie the parts together: the Flash and EEprom buffers filled by FillFlash and FillEEprom, PagePtr
 * and BytePtr advanced per request, Retry, and MemType, which chooses the memory a request refers
 * to.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace SW_Updater
{
	/// <summary>
	/// Main window and the whole serial download protocol; all state lives in instance fields
	/// shared between UI handlers and the serial receive handler.
	/// </summary>
	public class SW_UpdaterForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox sw_version_GB;
		private System.Windows.Forms.TextBox sw_version_T;
		private System.Windows.Forms.Button version_select_B;
		private System.Windows.Forms.Button eeprom_select_B;
		private System.Windows.Forms.GroupBox lockbits_GB;
		private System.Windows.Forms.CheckBox BLB12;
		private System.Windows.Forms.CheckBox BLB11;
		private System.Windows.Forms.CheckBox BLB02;
		private System.Windows.Forms.CheckBox BLB01;
		private System.Windows.Forms.Label lockbits_L;
		private System.Windows.Forms.GroupBox COM_settings_GB;
		private System.Windows.Forms.GroupBox target_GB;
		private System.Windows.Forms.GroupBox messages_GB;
		private System.Windows.Forms.ComboBox COM_port_CB;
		private System.Windows.Forms.ComboBox baudrate_CB;
		private System.Windows.Forms.Label COM_port_select_L;
		private System.Windows.Forms.Label baudrate_select_L;
		private System.Windows.Forms.CheckBox RTS;
		private System.Windows.Forms.Label device_L;
		private System.Windows.Forms.Label pagesize_L;
		private System.Windows.Forms.Label bootsize_L;
		private System.Windows.Forms.Label flashsize_L;
		private System.Windows.Forms.Label eepromsize_L;
		private System.Windows.Forms.Label Device;
		private System.Windows.Forms.Label PageSize;
		private System.Windows.Forms.Label BootSize;
		private System.Windows.Forms.Label FlashSize;
		private System.Windows.Forms.Label EEpromSize;
		private System.Windows.Forms.GroupBox status_GB;
		private System.Windows.Forms.GroupBox progress_GB;
		private System.Windows.Forms.ListBox messages_LB;
		private System.Windows.Forms.ProgressBar progress_BAR;
		private System.Windows.Forms.OpenFileDialog OpenFileDialog;
		/// <summary>
		/// Index into every two-element string array below: 0 selects the German text and 1 the
		/// English text.
		/// </summary>
		private int selected_language;
		private int LangID;
		/// <summary>
		/// Left at its default of 0, so it selects the first element of each string array.
		/// </summary>
		private int lang_german;
		private int lang_english = 1;
		/// <summary>
		/// Flash image buffer, allocated in the Load handler and pre-filled with 0xFF by FillFlash,
		/// so gaps between HEX records read as erased bytes.
		/// </summary>
		private byte[] Flash;
		/// <summary>
		/// Lowest and highest byte addresses written by data records in the last flash parse;
		/// FlashMax also bounds how many pages SendFlashPage sends.
		/// </summary>
		private int FlashMin;
		private int FlashMax;
		private string FlashFileNameHex="";
		/// <summary>
		/// EEPROM image; EEpromUse marks which addresses a data record actually wrote, so
		/// SendEEpromByte can skip the rest.
		/// </summary>
		private byte[] EEprom;
		private bool[] EEpromUse;
		private string EEpromFileNameHex="";
		private int EEpromMin;
		private int EEpromMax;
		/// <summary>
		/// Next EEPROM address to send; the receive handler advances it after each '!' request and
		/// steps it back on '@'.
		/// </summary>
		private int BytePtr;
		/// <summary>
		/// Page size in bytes as reported by the target; SendFlashPage uses it both as the chunk
		/// length and to turn PagePtr into a byte offset.
		/// </summary>
		private int PageSizeInt;
		private int FlashSizeInt;
		private int BootSizeInt;
		private int EEpromSizeInt;
		/// <summary>
		/// Next flash page number; PagePtr * PageSizeInt is the byte offset of that page in Flash.
		/// </summary>
		private int PagePtr;
		/// <summary>
		/// Count of '@' resend requests since the last '&gt;' or ')' start request; once it exceeds
		/// 3 the receive handler gives up.
		/// </summary>
		private int Retry;
		/// <summary>
		/// 'F' while flash is being sent and 'E' while EEPROM is; decides whether '!' and '@' move
		/// PagePtr or BytePtr.
		/// </summary>
		private char MemType;
		private bool Reg;
		/// <summary>
		/// Parent of the user's documents folder, computed in the Load handler; the manual handler
		/// looks for the PDF there.
		/// </summary>
		private string HomeDir;
		private string OwnDocsDir;
		private System.Windows.Forms.TextBox status_T;
		private System.Windows.Forms.CheckBox DTR;
		private System.Windows.Forms.Button SendReset_B;
		private AboutForm About;
		private System.Windows.Forms.Button COM_open_close_B;
		private System.Windows.Forms.GroupBox command_GB;
		private System.Windows.Forms.ToolTip ToolTip;
		/// <summary>
		/// Serial link to the target; its DataReceived event is wired to Comm1_DataReceived.
		/// </summary>
		private System.IO.Ports.SerialPort Comm1;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem infoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem manualToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem languageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem germanToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem englishToolStripMenuItem;

		private System.ComponentModel.IContainer components;

		[DllImport("Kernel32.dll", EntryPoint = "GetUserDefaultLCID")]
		private static extern int GetUserDefaultLCID();

		private System.Resources.ResourceManager rm = new System.Resources.ResourceManager("LocalizedWinApp.SW-Updater", typeof(SW_UpdaterForm).Assembly);

		public SW_UpdaterForm()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		}
		/// <summary>
		/// Each UI string is a pair indexed by selected_language, German first and English second;
		/// load_language and the message helpers read the entry for the current language.
		/// </summary>
		string[] language = new string[2]{"Sprache","Language"};
		string[] german = new string[2]{"Deutsch","German"};
		string[] english = new string[2]{"Englisch","English"};
		string[] help = new string[2]{"Hilfe","Help"};
		string[] info = new string[2]{"Info","Info"};
		string[] manual = new string[2]{"Bedienungsanleitung","Manual"};

		string[] version = new string[2]{"neue SW Version zum Download","new software version for download"};
		string[] version_select = new string[2]{"Auswählen","Select"};
		string[] COM_settings = new string[2]{"COM Port Einstellungen","COM port settings"};
		string[] COM_select = new string[2]{"COM Port wählen","Select COM port"};
		string[] COM_open = new string[2]{"COM Port öffnen","Open COM port"};
		string[] COM_close = new string[2]{"COM Port schliessen","Close COM port"};
		string[] COM_invalid_port = new string[2]{"Üngültiger COM Port !","Invalid COM port !"};
		string[] baudrate = new string[2]{"Baudrate wählen","Select baudrate"};
		string[] messages = new string[2]{"Meldungen","Messages"};
		string[] status = new string[2]{"Status","Status"};
		string[] progress = new string[2]{"Fortschritt","Progress"};

		string[] open_flashHexFile = new string[2] {"Flash Hex Datei öffnen","Open Flash Hex file"};
		string[] error_flashHexFile = new string[2] {"Fehler in Flash Hex Datei in Zeile ","Error in Flash Hex file line "};
		string[] ok_flashHexFile = new string[2] {"Flash Hex Datei ok ","Flash Hex File OK "};
		string[] flashProg_done = new string[2] {"Flash programmiert","Flash Prog Done!"};

		string[] open_eepromHexFile = new string[2] {"EEprom Hex Datei öffnen","Open EEprom Hex file"};
		string[] error_eepromHexFile = new string[2] {"Fehler in EEprom Hex Datei in Zeile ","Error in EEprom Hex file line "};
		string[] outOfRange_eepromHexFile = new string[2] {"EEprom Hex Datei zu groß","EEprom Hex file out of range"};
		string[] ok_eepromHexFile = new string[2] {"EEprom Hex Datei ok ","EEprom Hex file OK "};
		string[] eepromProg_done = new string[2] {"EEprom programmiert","EEprom Prog Done!"};

		string[] success_finished = new string[2] {"Erfolgreich abgeschlossen -> warte ...","Completed successfully, waiting for next target"};
		string[] success_wRetry_finished = new string[2] {"Erfolgreich abgeschlossen nach Wiederholung -> warte ... ","Completed successfully after retrying, waiting for next target"};
		string[] send_page = new string[2] {"Sende Page Nr.","Sending Page #"};
		string[] send_byte = new string[2] {"Sende byte Nr.","Sending Byte #"};
		string[] send_lockbits = new string[2] {"Sende LockBits","Sending LockBits"};
		string[] send_reset = new string[2] {"Reset wurde gesendet","Reset sent"};
		string[] flashFile_selected = new string[2] {"Flash Datei ausgewählt","Flash file selected"};
		string[] eepromFile_selected = new string[2] {"EEprom Datei ausgewählt","EEprom file selected"};
		string[] ready_waiting = new string[2] {"Bereit -> warte ...","Ready, waiting for target"};
		string[] prog_fail = new string[2] {"Programmierung fehlgeschlagen","Programming failure"};
		string[] error = new string[2] {"Abbruch nach Fehler...","Cancelled due to error..."};
		string[] COM_closed = new string[2] {"COM Port geschlossen!","Your COM port is closed!"};
		string[] no_flashFile = new string[2] {"Keine Flash Datei ausgewählt -> bitte auswählen !","No Flash file...  Open file first!"};
		string[] progFlash = new string[2] {"Programmiere Flash -> bitte warten","Programming flash.... please wait"};
		string[] no_EEpromFile = new string[2] {"Keine EEprom Datei ausgewählt -> bitte auswählen !","No EEprom file... Open file first!"};
		string[] progEEprom = new string[2] {"Programmiere EEprom -> bitte warten","Programming EEprom.... please wait"};

		/// <summary>
		/// Closes the serial port first on both the disposing and the non-disposing path, then
		/// releases the designer components only when disposing is true.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			Comm1.Close();
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SW_UpdaterForm));
			this.sw_version_GB = new System.Windows.Forms.GroupBox();
			this.version_select_B = new System.Windows.Forms.Button();
			this.eeprom_select_B = new System.Windows.Forms.Button();
			this.sw_version_T = new System.Windows.Forms.TextBox();
			this.lockbits_GB = new System.Windows.Forms.GroupBox();
			this.lockbits_L = new System.Windows.Forms.Label();
			this.BLB01 = new System.Windows.Forms.CheckBox();
			this.BLB12 = new System.Windows.Forms.CheckBox();
			this.BLB11 = new System.Windows.Forms.CheckBox();
			this.BLB02 = new System.Windows.Forms.CheckBox();
			this.COM_settings_GB = new System.Windows.Forms.GroupBox();
			this.COM_open_close_B = new System.Windows.Forms.Button();
			this.RTS = new System.Windows.Forms.CheckBox();
			this.DTR = new System.Windows.Forms.CheckBox();
			this.baudrate_select_L = new System.Windows.Forms.Label();
			this.COM_port_select_L = new System.Windows.Forms.Label();
			this.baudrate_CB = new System.Windows.Forms.ComboBox();
			this.COM_port_CB = new System.Windows.Forms.ComboBox();
			this.SendReset_B = new System.Windows.Forms.Button();
			this.target_GB = new System.Windows.Forms.GroupBox();
			this.Device = new System.Windows.Forms.Label();
			this.eepromsize_L = new System.Windows.Forms.Label();
			this.flashsize_L = new System.Windows.Forms.Label();
			this.bootsize_L = new System.Windows.Forms.Label();
			this.pagesize_L = new System.Windows.Forms.Label();
			this.device_L = new System.Windows.Forms.Label();
			this.PageSize = new System.Windows.Forms.Label();
			this.BootSize = new System.Windows.Forms.Label();
			this.FlashSize = new System.Windows.Forms.Label();
			this.EEpromSize = new System.Windows.Forms.Label();
			this.messages_GB = new System.Windows.Forms.GroupBox();
			this.messages_LB = new System.Windows.Forms.ListBox();
			this.status_GB = new System.Windows.Forms.GroupBox();
			this.status_T = new System.Windows.Forms.TextBox();
			this.progress_GB = new System.Windows.Forms.GroupBox();
			this.progress_BAR = new System.Windows.Forms.ProgressBar();
			this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.command_GB = new System.Windows.Forms.GroupBox();
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.languageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.germanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.englishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.infoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.manualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Comm1 = new System.IO.Ports.SerialPort(this.components);
			this.sw_version_GB.SuspendLayout();
			this.lockbits_GB.SuspendLayout();
			this.COM_settings_GB.SuspendLayout();
			this.target_GB.SuspendLayout();
			this.messages_GB.SuspendLayout();
			this.status_GB.SuspendLayout();
			this.progress_GB.SuspendLayout();
			this.command_GB.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// sw_version_GB
			// 
			this.sw_version_GB.Controls.Add(this.eeprom_select_B);
			this.sw_version_GB.Controls.Add(this.version_select_B);
			this.sw_version_GB.Controls.Add(this.sw_version_T);
			resources.ApplyResources(this.sw_version_GB, "sw_version_GB");
			this.sw_version_GB.Name = "sw_version_GB";
			this.sw_version_GB.TabStop = false;
			// 
			// version_select_B
			// 
			this.version_select_B.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(192)), ((System.Byte)(0)));
			resources.ApplyResources(this.version_select_B, "version_select_B");
			this.version_select_B.Name = "version_select_B";
			this.version_select_B.UseVisualStyleBackColor = false;
			this.version_select_B.Click += new System.EventHandler(this.FlashOpen_Click);
			// 
			// eeprom_select_B
			// 
			resources.ApplyResources(this.eeprom_select_B, "eeprom_select_B");
			this.eeprom_select_B.Name = "eeprom_select_B";
			this.eeprom_select_B.Click += new System.EventHandler(this.EEpromOpen_Click);
			// 
			// sw_version_T
			// 
			resources.ApplyResources(this.sw_version_T, "sw_version_T");
			this.sw_version_T.Name = "sw_version_T";
			this.sw_version_T.ReadOnly = true;
			// 
			// lockbits_GB
			// 
			this.lockbits_GB.Controls.Add(this.lockbits_L);
			this.lockbits_GB.Controls.Add(this.BLB01);
			this.lockbits_GB.Controls.Add(this.BLB12);
			this.lockbits_GB.Controls.Add(this.BLB11);
			this.lockbits_GB.Controls.Add(this.BLB02);
			resources.ApplyResources(this.lockbits_GB, "lockbits_GB");
			this.lockbits_GB.Name = "lockbits_GB";
			this.lockbits_GB.TabStop = false;
			// 
			// lockbits_L
			// 
			this.lockbits_L.ForeColor = System.Drawing.SystemColors.GrayText;
			resources.ApplyResources(this.lockbits_L, "lockbits_L");
			this.lockbits_L.Name = "lockbits_L";
			// 
			// BLB01
			// 
			resources.ApplyResources(this.BLB01, "BLB01");
			this.BLB01.Name = "BLB01";
			this.BLB01.CheckedChanged += new System.EventHandler(this.BLB01_CheckedChanged);
			// 
			// BLB12
			// 
			resources.ApplyResources(this.BLB12, "BLB12");
			this.BLB12.Name = "BLB12";
			this.BLB12.CheckedChanged += new System.EventHandler(this.BLB12_CheckedChanged);
			// 
			// BLB11
			// 
			resources.ApplyResources(this.BLB11, "BLB11");
			this.BLB11.Name = "BLB11";
			this.BLB11.CheckedChanged += new System.EventHandler(this.BLB11_CheckedChanged);
			// 
			// BLB02
			// 
			resources.ApplyResources(this.BLB02, "BLB02");
			this.BLB02.Name = "BLB02";
			this.BLB02.CheckedChanged += new System.EventHandler(this.BLB02_CheckedChanged);
			// 
			// COM_settings_GB
			// 
			this.COM_settings_GB.Controls.Add(this.COM_open_close_B);
			this.COM_settings_GB.Controls.Add(this.RTS);
			this.COM_settings_GB.Controls.Add(this.DTR);
			this.COM_settings_GB.Controls.Add(this.baudrate_select_L);
			this.COM_settings_GB.Controls.Add(this.COM_port_select_L);
			this.COM_settings_GB.Controls.Add(this.baudrate_CB);
			this.COM_settings_GB.Controls.Add(this.COM_port_CB);
			resources.ApplyResources(this.COM_settings_GB, "COM_settings_GB");
			this.COM_settings_GB.Name = "COM_settings_GB";
			this.COM_settings_GB.TabStop = false;
			// 
			// COM_open_close_B
			// 
			this.COM_open_close_B.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(128)));
			resources.ApplyResources(this.COM_open_close_B, "COM_open_close_B");
			this.COM_open_close_B.Name = "COM_open_close_B";
			this.COM_open_close_B.UseVisualStyleBackColor = false;
			this.COM_open_close_B.Click += new System.EventHandler(this.PortOpenClose_Click);
			// 
			// RTS
			// 
			resources.ApplyResources(this.RTS, "RTS");
			this.RTS.Name = "RTS";
			this.RTS.CheckedChanged += new System.EventHandler(this.RTS_CheckedChanged);
			// 
			// DTR
			// 
			resources.ApplyResources(this.DTR, "DTR");
			this.DTR.Name = "DTR";
			this.DTR.CheckedChanged += new System.EventHandler(this.DTR_CheckedChanged);
			// 
			// baudrate_select_L
			// 
			resources.ApplyResources(this.baudrate_select_L, "baudrate_select_L");
			this.baudrate_select_L.Name = "baudrate_select_L";
			// 
			// COM_port_select_L
			// 
			resources.ApplyResources(this.COM_port_select_L, "COM_port_select_L");
			this.COM_port_select_L.Name = "COM_port_select_L";
			// 
			// baudrate_CB
			// 
			this.baudrate_CB.Items.AddRange(new object[] {
            resources.GetString("baudrate_CB.Items"),
            resources.GetString("baudrate_CB.Items1"),
            resources.GetString("baudrate_CB.Items2"),
            resources.GetString("baudrate_CB.Items3"),
            resources.GetString("baudrate_CB.Items4")});
			resources.ApplyResources(this.baudrate_CB, "baudrate_CB");
			this.baudrate_CB.Name = "baudrate_CB";
			this.baudrate_CB.SelectionChangeCommitted += new System.EventHandler(this.CommSpeed_SelectionChangeCommitted);
			// 
			// COM_port_CB
			// 
			this.COM_port_CB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.COM_port_CB, "COM_port_CB");
			this.COM_port_CB.Items.AddRange(new object[] {
            resources.GetString("COM_port_CB.Items"),
            resources.GetString("COM_port_CB.Items1"),
            resources.GetString("COM_port_CB.Items2"),
            resources.GetString("COM_port_CB.Items3"),
            resources.GetString("COM_port_CB.Items4"),
            resources.GetString("COM_port_CB.Items5"),
            resources.GetString("COM_port_CB.Items6"),
            resources.GetString("COM_port_CB.Items7"),
            resources.GetString("COM_port_CB.Items8"),
            resources.GetString("COM_port_CB.Items9"),
            resources.GetString("COM_port_CB.Items10"),
            resources.GetString("COM_port_CB.Items11"),
            resources.GetString("COM_port_CB.Items12"),
            resources.GetString("COM_port_CB.Items13"),
            resources.GetString("COM_port_CB.Items14"),
            resources.GetString("COM_port_CB.Items15"),
            resources.GetString("COM_port_CB.Items16"),
            resources.GetString("COM_port_CB.Items17"),
            resources.GetString("COM_port_CB.Items18"),
            resources.GetString("COM_port_CB.Items19")});
			this.COM_port_CB.Name = "COM_port_CB";
			this.COM_port_CB.SelectionChangeCommitted += new System.EventHandler(this.PortSelect_SelectionChangeCommitted);
			// 
			// SendReset_B
			// 
			resources.ApplyResources(this.SendReset_B, "SendReset_B");
			this.SendReset_B.Name = "SendReset_B";
			this.SendReset_B.Click += new System.EventHandler(this.SendReset_Click);
			// 
			// target_GB
			// 
			this.target_GB.Controls.Add(this.Device);
			this.target_GB.Controls.Add(this.eepromsize_L);
			this.target_GB.Controls.Add(this.flashsize_L);
			this.target_GB.Controls.Add(this.bootsize_L);
			this.target_GB.Controls.Add(this.pagesize_L);
			this.target_GB.Controls.Add(this.device_L);
			this.target_GB.Controls.Add(this.PageSize);
			this.target_GB.Controls.Add(this.BootSize);
			this.target_GB.Controls.Add(this.FlashSize);
			this.target_GB.Controls.Add(this.EEpromSize);
			resources.ApplyResources(this.target_GB, "target_GB");
			this.target_GB.Name = "target_GB";
			this.target_GB.TabStop = false;
			// 
			// Device
			// 
			resources.ApplyResources(this.Device, "Device");
			this.Device.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.Device.Name = "Device";
			// 
			// eepromsize_L
			// 
			resources.ApplyResources(this.eepromsize_L, "eepromsize_L");
			this.eepromsize_L.Name = "eepromsize_L";
			// 
			// flashsize_L
			// 
			resources.ApplyResources(this.flashsize_L, "flashsize_L");
			this.flashsize_L.Name = "flashsize_L";
			// 
			// bootsize_L
			// 
			resources.ApplyResources(this.bootsize_L, "bootsize_L");
			this.bootsize_L.Name = "bootsize_L";
			// 
			// pagesize_L
			// 
			resources.ApplyResources(this.pagesize_L, "pagesize_L");
			this.pagesize_L.Name = "pagesize_L";
			// 
			// device_L
			// 
			resources.ApplyResources(this.device_L, "device_L");
			this.device_L.Name = "device_L";
			// 
			// PageSize
			// 
			resources.ApplyResources(this.PageSize, "PageSize");
			this.PageSize.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.PageSize.Name = "PageSize";
			// 
			// BootSize
			// 
			resources.ApplyResources(this.BootSize, "BootSize");
			this.BootSize.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.BootSize.Name = "BootSize";
			// 
			// FlashSize
			// 
			resources.ApplyResources(this.FlashSize, "FlashSize");
			this.FlashSize.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.FlashSize.Name = "FlashSize";
			// 
			// EEpromSize
			// 
			resources.ApplyResources(this.EEpromSize, "EEpromSize");
			this.EEpromSize.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.EEpromSize.Name = "EEpromSize";
			// 
			// messages_GB
			// 
			this.messages_GB.Controls.Add(this.messages_LB);
			resources.ApplyResources(this.messages_GB, "messages_GB");
			this.messages_GB.Name = "messages_GB";
			this.messages_GB.TabStop = false;
			// 
			// messages_LB
			// 
			resources.ApplyResources(this.messages_LB, "messages_LB");
			this.messages_LB.Name = "messages_LB";
			// 
			// status_GB
			// 
			this.status_GB.Controls.Add(this.status_T);
			resources.ApplyResources(this.status_GB, "status_GB");
			this.status_GB.Name = "status_GB";
			this.status_GB.TabStop = false;
			// 
			// status_T
			// 
			resources.ApplyResources(this.status_T, "status_T");
			this.status_T.Name = "status_T";
			this.status_T.ReadOnly = true;
			// 
			// progress_GB
			// 
			this.progress_GB.Controls.Add(this.progress_BAR);
			resources.ApplyResources(this.progress_GB, "progress_GB");
			this.progress_GB.Name = "progress_GB";
			this.progress_GB.TabStop = false;
			// 
			// progress_BAR
			// 
			resources.ApplyResources(this.progress_BAR, "progress_BAR");
			this.progress_BAR.Name = "progress_BAR";
			// 
			// command_GB
			// 
			this.command_GB.Controls.Add(this.SendReset_B);
			resources.ApplyResources(this.command_GB, "command_GB");
			this.command_GB.Name = "command_GB";
			this.command_GB.TabStop = false;
			// 
			// menuStrip1
			// 
			this.menuStrip1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageToolStripMenuItem,
            this.helpToolStripMenuItem});
			resources.ApplyResources(this.menuStrip1, "menuStrip1");
			this.menuStrip1.Name = "menuStrip1";
			// 
			// languageToolStripMenuItem
			// 
			this.languageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.germanToolStripMenuItem,
            this.englishToolStripMenuItem});
			this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
			resources.ApplyResources(this.languageToolStripMenuItem, "languageToolStripMenuItem");
			// 
			// germanToolStripMenuItem
			// 
			this.germanToolStripMenuItem.Name = "germanToolStripMenuItem";
			resources.ApplyResources(this.germanToolStripMenuItem, "germanToolStripMenuItem");
			this.germanToolStripMenuItem.Click += new System.EventHandler(this.germanToolStripMenuItem_Click);
			// 
			// englishToolStripMenuItem
			// 
			this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
			resources.ApplyResources(this.englishToolStripMenuItem, "englishToolStripMenuItem");
			this.englishToolStripMenuItem.Click += new System.EventHandler(this.englishToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoToolStripMenuItem,
            this.manualToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
			// 
			// infoToolStripMenuItem
			// 
			this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
			resources.ApplyResources(this.infoToolStripMenuItem, "infoToolStripMenuItem");
			this.infoToolStripMenuItem.Click += new System.EventHandler(this.infoToolStripMenuItem_Click);
			// 
			// manualToolStripMenuItem
			// 
			this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
			resources.ApplyResources(this.manualToolStripMenuItem, "manualToolStripMenuItem");
			this.manualToolStripMenuItem.Click += new System.EventHandler(this.manualToolStripMenuItem_Click);
			// 
			// Comm1
			// 
			this.Comm1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.Comm1_DataReceived);
			// 
			// SW_UpdaterForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.command_GB);
			this.Controls.Add(this.progress_GB);
			this.Controls.Add(this.status_GB);
			this.Controls.Add(this.messages_GB);
			this.Controls.Add(this.target_GB);
			this.Controls.Add(this.COM_settings_GB);
			this.Controls.Add(this.lockbits_GB);
			this.Controls.Add(this.sw_version_GB);
			this.Controls.Add(this.menuStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.Name = "SW_UpdaterForm";
			this.Load += new System.EventHandler(this.SW_UpdaterForm_Load);
			this.sw_version_GB.ResumeLayout(false);
			this.sw_version_GB.PerformLayout();
			this.lockbits_GB.ResumeLayout(false);
			this.COM_settings_GB.ResumeLayout(false);
			this.target_GB.ResumeLayout(false);
			this.messages_GB.ResumeLayout(false);
			this.status_GB.ResumeLayout(false);
			this.status_GB.PerformLayout();
			this.progress_GB.ResumeLayout(false);
			this.command_GB.ResumeLayout(false);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Starts the message loop with the main form; STAThread is required for Windows Forms
			// and the file dialog.
			Application.Run(new SW_UpdaterForm());
		}

		/// <summary>
		/// Maps the port list index 1..20 to the names COM1..COM20 and the baud list index 0..4 to
		/// 9600..115200, then reopens the port. Example: Port 3 with Speed 4 opens COM3 at 115200.
		/// Any other index leaves the previous PortName or BaudRate in place.
		/// </summary>
		bool CommSetup(int Port, int Speed)
		{
			// The port must be closed before PortName or BaudRate can be changed.
			Comm1.Close();
			if (Port == 1)
				Comm1.PortName = "COM1";
			if (Port == 2)
				Comm1.PortName = "COM2";
			if (Port == 3)
				Comm1.PortName = "COM3";
			if (Port == 4)
				Comm1.PortName = "COM4";
			if (Port == 5)
				Comm1.PortName = "COM5";
			if (Port == 6)
				Comm1.PortName = "COM6";
			if (Port == 7)
				Comm1.PortName = "COM7";
			if (Port == 8)
				Comm1.PortName = "COM8";
			if (Port == 9)
				Comm1.PortName = "COM9";
			if (Port == 10)
				Comm1.PortName = "COM10";
			if (Port == 11)
				Comm1.PortName = "COM11";
			if (Port == 12)
				Comm1.PortName = "COM12";
			if (Port == 13)
				Comm1.PortName = "COM13";
			if (Port == 14)
				Comm1.PortName = "COM14";
			if (Port == 15)
				Comm1.PortName = "COM15";
			if (Port == 16)
				Comm1.PortName = "COM16";
			if (Port == 17)
				Comm1.PortName = "COM17";
			if (Port == 18)
				Comm1.PortName = "COM18";
			if (Port == 19)
				Comm1.PortName = "COM19";
			if (Port == 20)
				Comm1.PortName = "COM20";

			if (Speed == 0)
				Comm1.BaudRate = 9600;
			if (Speed == 1)
				Comm1.BaudRate = 19200;
			if (Speed == 2)
				Comm1.BaudRate = 38400;
			if (Speed == 3)
				Comm1.BaudRate = 57600;
			if (Speed == 4)
				Comm1.BaudRate = 115200;

			// DTR and RTS are taken from the check boxes after Open, so a reopen keeps the user's
			// line settings. Any exception from Open lands in the catch, which resets the caption
			// and returns false so the caller can reset the port selection.
			try
			{
				Comm1.Open();
				COM_open_close_B.Text = COM_close[selected_language];
				if (DTR.Checked)
					Comm1.DtrEnable = true;
				else
					Comm1.DtrEnable = false;
				if (RTS.Checked)
					Comm1.RtsEnable = true;
				else
					Comm1.RtsEnable = false;
				return true;
			}
			catch
			{
				COM_open_close_B.Text = COM_open[selected_language];
				return false;
			}
		}

		/// <summary>
		/// Converts one hex digit of either case to its value 0..15; any other character yields 0
		/// rather than an error, so a bad digit surfaces only as a checksum mismatch. Example: 'b'
		/// gives 11.
		/// </summary>
		byte ASCIItoHEX(char ch)
		{
			if ((ch >= '0') && (ch <= '9'))
				return (byte)(ch - '0');
			if ((ch >= 'A') && (ch <= 'F'))
				return (byte)(ch - 'A' + 10);
			if ((ch >= 'a') && (ch <= 'f'))
				return (byte)(ch - 'a' + 10);
			return 0;
		}

		/// <summary>
		/// Appends a line to the message list and selects it, so the list scrolls to the newest
		/// entry; an empty string clears the list instead, which the receive handler uses at the
		/// start of each flash run.
		/// </summary>
		private void SendMessage(string Message)
		{
			int Index;
			// The serial handler calls this from a worker thread, so the call is re-issued on the
			// UI thread through Invoke, which waits until it has run.
			if (messages_LB.InvokeRequired)
			{
				SetMessageListCallback d = new SetMessageListCallback(SendMessage);
				this.Invoke(d, new object[] { Message });
			}
			else
			{
				Index = messages_LB.Items.Count;
				if (Message.Length == 0)
				{
					messages_LB.Items.Clear();
				}
				else
				{
					messages_LB.Items.Insert(Index, Message);
					messages_LB.SelectedIndex = Index;
				}
			}
		}

		/// <summary>
		/// Same thread marshalling as SendMessage, for the single status line.
		/// </summary>
		private void SetStatusText(string Message)
		{
			if (status_T.InvokeRequired)
			{
				SetStatusTextCallback d = new SetStatusTextCallback(SetStatusText);
				this.Invoke(d, new object[] { Message });
			}
			else
			{
				status_T.Text = Message;
			}
		}
		
		/// <summary>
		/// Marshals a label update to the UI thread; used for the target information labels set
		/// from received characters.
		/// </summary>
		private void SetLabelText(string Message, Label label)
		{
			if (label.InvokeRequired)
			{
				SetLabelTextCallback d = new SetLabelTextCallback(SetLabelText);
				this.Invoke(d, new object[] { Message, label });
			}
			else
			{
				label.Text = Message;
			}
		}

		/// <summary>
		/// Sets the maximum before the value so the value is checked against the new range.
		/// SendFlashPage and SendEEpromByte call SetProgressBar(1, 0) to reset the bar when a
		/// memory is done.
		/// </summary>
		private void SetProgressBar(int max, int val)
		{
			if (progress_BAR.InvokeRequired)
			{
				SetProgressBarCallback d = new SetProgressBarCallback(SetProgressBar);
				this.Invoke(d, new object[] { max, val });
			}
			else
			{
				progress_BAR.Maximum = max;
				progress_BAR.Value = val;
			}
				
		}

		/// <summary>
		/// Parses the HEX file named by FlashFileNameHex into Flash. Each record is ':' followed by
		/// hex byte pairs: length, address high, address low, type, the data, then a checksum.
		/// Types 2 and 4 set an offset that is added to the 16-bit address of each later data
		/// record. Returns true at an end-of-file record or at the end of the stream; returns false
		/// when the file cannot be opened, a line lacks the leading ':', or a checksum fails,
		/// reporting the zero-based line index.
		/// </summary>
		private bool FillFlash()
		{
			byte chksum, startsec;
			int len, offset;
			byte tmp, typ, lo, xbyte;

			int lineno = 0, j = 0;
			int bytes;
			char[] line = new char[512];
			int tmpidx;
			StreamReader Reader;
			String str = "";

			try
			{
				Reader = new StreamReader(new FileStream(FlashFileNameHex, FileMode.Open, FileAccess.Read));
			}
			catch
			{
				return false;
			}

			if (Reader != StreamReader.Null)
			{
				SendMessage(open_flashHexFile[selected_language]);
				lineno = 0;
				FlashMin = 0xFFFF;
				FlashMax = 0;
				offset = 0;
				// Pre-filling with 0xFF means addresses that no record writes are sent as erased
				// flash bytes.
				for (tmpidx = 0; tmpidx < Flash.Length; tmpidx++)
					Flash[tmpidx] = 255;

				while ((str = Reader.ReadLine()) != null)
				{
					chksum = 0;

					j = 0;

					line = str.ToCharArray();
					if (line[j++] != ':')			// no ':'
					{
						SendMessage(error_flashHexFile[selected_language] + lineno.ToString());
						Reader.Close();
						return false;
					}

					// Each byte is two hex digits, high nibble first; every header and data byte
					// is added to chksum so the record's trailing checksum can be verified.
					tmp = (byte)((ASCIItoHEX(line[j++]) << 4) +
								ASCIItoHEX(line[j++]));	// len
					chksum += tmp;
					len = tmp;

					tmp = (byte)((ASCIItoHEX(line[j++]) << 4) +
								ASCIItoHEX(line[j++]));	// start hi
					chksum += tmp;
					startsec = tmp;

					lo = (byte)((ASCIItoHEX(line[j++]) << 4) +
								ASCIItoHEX(line[j++]));	// start lo
					chksum += lo;

					typ = (byte)((ASCIItoHEX(line[j++]) << 4) +
								ASCIItoHEX(line[j++]));	// typ
					chksum += typ;
					// HEX File type 00   -> Daten
					// HEX File type 02   -> erweiterte Adresse
					//					  -> Baut immer um 16 Bytes weiter auf
					//					  -> d.h. diese Zeilenart ist nur bis 64KB
					// HEX File type 04   -> den hohen 16 Bits Hex Wert
					//					  -> den niedrigen 16 Bits Hex Wert
					//					  -> und den 32 Bit Hex Wert im ext. Zieladr.-Reg.
					//					  -> bkz. LBA L-Register

					bytes = (startsec << 8) + lo;

					// Data bytes land at offset plus the record's 16-bit address, and FlashMin and
					// FlashMax widen to cover them. Example: offset 0x10000, address 0x0020 and
					// length 16 write Flash[0x10020..0x1002F].
					if (typ == 0)  // Data
					{
						if (FlashMin > offset + bytes)
							FlashMin = offset + bytes;
						for (tmpidx = 0; tmpidx < len; tmpidx++)
						{
							Flash[offset + bytes + tmpidx] = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));
							chksum += Flash[offset + bytes + tmpidx];
							if (FlashMax < offset + bytes + tmpidx)
								FlashMax = offset + bytes + tmpidx;
						}
					}

					// An end-of-file record returns at once, before its checksum is read, and
					// reports the span FlashMax - FlashMin + 1 as the byte count.
					if (typ == 1)  // End of file
					{
						bytes = FlashMax - FlashMin + 1;
						SendMessage(ok_flashHexFile[selected_language] + bytes.ToString() + " Bytes");
						Reader.Close();
						return true;
					}

					// A type 2 value is a segment shifted left by 4: a value of 0x1000 gives an
					// offset of 0x10000.
					if (typ == 2)  // Extended address
					{
						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) +
									ASCIItoHEX(line[j++]));	// start hi
						chksum += tmp;
						startsec = tmp;

						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) +
									ASCIItoHEX(line[j++]));	// start lo
						chksum += tmp;

						offset = ((startsec << 8) + tmp) << 4;
						// lsb ist immer 0000b, da nach 64 KB wieder von Null
						// angefangen wird -> umbruch
					}

					// A type 4 value supplies the upper 16 address bits: a value of 0x0001 gives
					// an offset of 0x10000.
					if (typ == 4)  // Extended address
					{
						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) +
									ASCIItoHEX(line[j++]));	// hi
						chksum += tmp;
						startsec = tmp;

						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) +
									ASCIItoHEX(line[j++]));	// lo
						chksum += tmp;

						offset = ((startsec << 8) + tmp) << 16;

					}

					xbyte = (byte)((ASCIItoHEX(line[j++]) << 4) +
								ASCIItoHEX(line[j++]));	// checksum

					// The stored checksum is the two's complement of the byte sum. Example:
					// ":0100000055AA" sums 01+00+00+00+55 = 0x56, and 0x100 - 0x56 = 0xAA matches
					// the last pair. A sum of 0 gives (byte)0x100 = 0.
					chksum = (byte)(0x100 - chksum);
					if (xbyte != chksum)
					{
						SendMessage(error_flashHexFile[selected_language] + lineno.ToString());
						Reader.Close();
						return false;
					}
					lineno++;
				}
				// A file without an end-of-file record is still accepted once every line has
				// passed its checksum.
				bytes = FlashMax - FlashMin + 1;
				SendMessage(ok_flashHexFile[selected_language] + bytes.ToString() + " Bytes");
				Reader.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Answers one flash request. While the page start PagePtr * PageSizeInt is within
		/// FlashMax, it sends the page number high byte first, PageSizeInt data bytes from Flash,
		/// and the 8-bit sum of those data bytes. Example: PagePtr 3 with 128-byte pages sends
		/// 0x00, 0x03, Flash[384..511], then their sum modulo 256. Past FlashMax it sends 0xFF 0xFF
		/// as the end marker. With FlashMax 1000 and 128-byte pages, pages 0 to 7 go out, and the
		/// request for page 8 (1024 &gt; 1000) ends the run.
		/// </summary>
		private void SendFlashPage()
		{
			int i = 0;
			byte chksum = 0;

			if (PagePtr * PageSizeInt > FlashMax)
			{
				CommWriteByte(0xFF);
				CommWriteByte(0xFF);
				SendMessage(flashProg_done[selected_language]);
				if (Retry == 0)
					SetStatusText(success_finished[selected_language]);
				else
					SetStatusText(success_wRetry_finished[selected_language]);
				SetProgressBar(1, 0);
				PagePtr = 0;
			}
			else
			{
				CommWriteByte((byte)((PagePtr >> 8) & 255));
				CommWriteByte((byte)((PagePtr) & 255));
				chksum = 0;
				Comm1.Write(Flash, PagePtr * PageSizeInt, PageSizeInt);
				for (i = 0; i < PageSizeInt; i++)
					chksum += Flash[(PagePtr * PageSizeInt) + i];
				CommWriteByte(chksum);
				SendMessage(send_page[selected_language] + PagePtr.ToString());
				// The bar's maximum is the last page index: with FlashMax 1000 and 128-byte pages
				// it runs to 7. The guard skips the division while no page size has been reported.
				if (PageSizeInt > 0)
					SetProgressBar(FlashMax / PageSizeInt, PagePtr);
			}
		}

		/// <summary>
		/// Same HEX parsing as FillFlash, but it writes into EEprom and also sets EEpromUse for
		/// every written address; EEpromMin and EEpromMax track the written span. Any record whose
		/// 16-bit address exceeds 4096 makes it report the file as out of range and return false.
		/// </summary>
		private bool FillEEprom()
		{
			byte chksum, startsec;
			int len, offset;
			byte tmp, typ, lo, xbyte;

			int lineno = 0, j = 0;
			int bytes;
			char[] line = new char[512];
			int tmpidx;
			StreamReader Reader;
			String str = "";

			try
			{
				Reader = new StreamReader(new FileStream(EEpromFileNameHex, FileMode.Open, FileAccess.Read));
			}
			catch
			{
				return false;
			}

			if (Reader != StreamReader.Null)
			{
				SendMessage(open_eepromHexFile[selected_language]);
				lineno = 0;
				EEpromMin = 0xFFFF;
				EEpromMax = 0;
				offset = 0;
				// Clearing EEpromUse keeps bytes from a previously loaded file from being sent
				// again.
				for (tmpidx = 0; tmpidx < EEprom.Length; tmpidx++)
				{
					EEprom[tmpidx] = 0xFF;
					EEpromUse[tmpidx] = false;
				}

				while ((str = Reader.ReadLine()) != null)
				{
					chksum = 0;

					j = 0;

					line = str.ToCharArray();
					if (line[j++] != ':')			// no ':'
					{
						SendMessage(error_eepromHexFile[selected_language] + lineno.ToString());
						Reader.Close();
						return false;
					}

					tmp = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// len
					chksum += tmp;
					len = tmp;

					tmp = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// start hi
					chksum += tmp;
					startsec = tmp;

					lo = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// start lo
					chksum += lo;

					typ = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// typ
					chksum += typ;
					// HEX File type 00   -> Daten
					// HEX File type 02   -> erweiterte Adresse
					//					  -> Baut immer um 16 Bytes weiter auf
					//					  -> d.h. diese Zeilenart ist nur bis 64KB
					// HEX File type 04   -> den hohen 16 Bits Hex Wert
					//					  -> den niedrigen 16 Bits Hex Wert
					//					  -> und den 32 Bit Hex Wert im ext. Zieladr.-Reg.
					//					  -> bkz. LBA L-Register

					bytes = (startsec << 8) + lo;
					// The check uses only the record's own 16-bit address, before any offset from
					// a type 2 or 4 record is added, and it applies to records of every type.
					if (bytes > (512*8))
					{
						SendMessage(outOfRange_eepromHexFile[selected_language]);
						Reader.Close();
						return false;
					}

					if (typ == 0)  // Data
					{
						if (EEpromMin > offset + bytes)
							EEpromMin = offset + bytes;
						for (tmpidx = 0; tmpidx < len; tmpidx++)
						{
							EEprom[offset + bytes + tmpidx] = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));
							EEpromUse[offset + bytes + tmpidx] = true;
							chksum += EEprom[offset + bytes + tmpidx];
							if (EEpromMax < offset + bytes + tmpidx)
								EEpromMax = offset + bytes + tmpidx;
						}
					}

					if (typ == 1)  // End of file
					{
						bytes = EEpromMax - EEpromMin + 1;
						SendMessage(ok_eepromHexFile[selected_language] + bytes.ToString() + " Bytes");
						Reader.Close();
						return true;
					}

					if (typ == 2)  // Extended address
					{
						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// start hi
						chksum += tmp;
						startsec = tmp;

						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// start lo
						chksum += tmp;

						offset = ((startsec << 8) + tmp) << 4;
						// lsb ist immer 0000b, da nach 64 KB wieder von Null
						// angefangen wird -> umbruch
					}

					if (typ == 4)  // Extended address
					{
						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// hi
						chksum += tmp;
						startsec = tmp;

						tmp = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// lo
						chksum += tmp;

						offset = ((startsec << 8) + tmp) << 16;

					}

					xbyte = (byte)((ASCIItoHEX(line[j++]) << 4) + ASCIItoHEX(line[j++]));	// checksum

					chksum = (byte)(0x100 - chksum);
					if (xbyte != chksum)
					{
						SendMessage(error_eepromHexFile[selected_language] + lineno.ToString());
						Reader.Close();
						return false;
					}
					lineno++;
				}
				bytes = EEpromMax - EEpromMin + 1;
				SendMessage(ok_eepromHexFile[selected_language] + bytes.ToString() + " Bytes");
				Reader.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Answers one EEPROM request. It first skips forward over addresses that no data record
		/// wrote, stopping at 4094, then sends the address high byte, the address low byte, the
		/// data byte, and the 8-bit sum of those three. Example: address 0x0102 holding 0x10 sends
		/// 01 02 10 13. Once BytePtr is past EEpromMax, it sends the 0xFF 0xFF end marker instead.
		/// </summary>
		private void SendEEpromByte()
		{
			byte chksum = 0;


			if (BytePtr > EEpromMax )
			{
				CommWriteByte(0xFF);
				CommWriteByte(0xFF);
				SendMessage(eepromProg_done[selected_language]);
				if (Retry == 0)
					SetStatusText(success_finished[selected_language]);
				else
					SetStatusText(success_wRetry_finished[selected_language]);
				SetProgressBar(1, 0);
				BytePtr = 0;
			}
			else
			{
				// The caller's BytePtr++ after this call starts the next search one past the
				// address just sent.
				while(EEpromUse[BytePtr] == false && BytePtr < 4094)
				{
					BytePtr++;
				}
				CommWriteByte((byte)((BytePtr >> 8) & 255));
				CommWriteByte((byte)((BytePtr) & 255));

				CommWriteByte(EEprom[BytePtr]);
				chksum = (byte)((BytePtr >> 8) & 255);
				chksum += (byte)((BytePtr) & 255);
				chksum += EEprom[BytePtr];
				CommWriteByte(chksum);
				SendMessage(send_byte[selected_language] + BytePtr.ToString());

				// The bar runs from 0 to EEpromMax, with the current address as its value; it is
				// updated only after the target has reported an EEPROM size.
				if (EEpromSizeInt > 0)
					SetProgressBar(EEpromMax, BytePtr);
			}
		}

		/// <summary>
		/// Builds the lock-bit byte from the four check boxes using bits 0x04, 0x08, 0x10 and 0x20,
		/// then sends it followed by its bitwise complement so the receiver can verify it. Example:
		/// BLB01 and BLB12 checked give 0x24, then 0xDB.
		/// </summary>
		private void SendLockBit()
		{
			byte val = 0;

			if (BLB01.Checked == true)
				val += 0x04;
			if (BLB02.Checked == true)
				val += 0x08;

			if (BLB11.Checked == true)
				val += 0x10;

			if (BLB12.Checked == true)
				val += 0x20;

			CommWriteByte(val);
			CommWriteByte((Byte)(~val));

			SendMessage(send_lockbits[selected_language]);
		}

		/// <summary>
		/// Lets the user pick the flash HEX file. The name is shown, kept in FlashFileNameHex and
		/// saved in the per-user settings key for the Load handler to restore; the file is parsed
		/// only when the target starts a flash run.
		/// </summary>
		private void FlashOpen_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog.Filter = "HEX File (*.hex)|*.hex|All files (*.*)|*.*";
			OpenFileDialog.ReadOnlyChecked = true;
			if (OpenFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				string filename = OpenFileDialog.FileName;
				FlashFileNameHex = filename;
				sw_version_T.Text = filename;
				SendMessage(flashFile_selected[selected_language]);
				SetStatusText(ready_waiting[selected_language]);
				// OpenSubKey with write access returns null when the key does not exist yet, so
				// the key is created on first use; every handler that saves a setting follows the
				// same pattern.
				RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
				if (key == null)
				{
					key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
				}
				key.SetValue("FlashFileName", filename);
				key.Close();
			}
		}

		/// <summary>
		/// Same as FlashOpen_Click but for the EEPROM file, except that the name is not shown in
		/// the text box.
		/// </summary>
		private void EEpromOpen_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog.Filter = "HEX File (*.hex)|*.hex|All files (*.*)|*.*";
			OpenFileDialog.ReadOnlyChecked = true;
			if (OpenFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				string filename = OpenFileDialog.FileName;
				EEpromFileNameHex = filename;
				SendMessage(eepromFile_selected[selected_language]);
				SetStatusText(ready_waiting[selected_language]);
				RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
				if (key == null)
				{
					key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
				}
				key.SetValue("EEpromFileName", filename);
				key.Close();
			}
		}
		
		/// <summary>
		/// Index 0 of the port list is ignored here; any other index reopens the port at the
		/// selected speed. On success the index is saved; on failure the list falls back to entry 0
		/// and a warning box is shown.
		/// </summary>
		private void PortSelect_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (COM_port_CB.SelectedIndex == 0)
				return;
			if (CommSetup(COM_port_CB.SelectedIndex, baudrate_CB.SelectedIndex))
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater",true);
				if (key == null)
				{
					key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
				}
				key.SetValue("CommPort", COM_port_CB.SelectedIndex);
				key.Close();
			}
			else
			{
				COM_port_CB.SelectedIndex = 0;
				MessageBox.Show(COM_invalid_port[selected_language],"SW_Updater",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Reopens the port at the new speed and saves the speed index on success; on failure only
		/// the port list is reset to entry 0.
		/// </summary>
		private void CommSpeed_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (CommSetup(COM_port_CB.SelectedIndex, baudrate_CB.SelectedIndex))
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater",true);
				if (key == null)
				{
					key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
				}
				key.SetValue("CommSpeed", baudrate_CB.SelectedIndex);
				key.Close();
			}
			else
				COM_port_CB.SelectedIndex = 0;
		}

		/// <summary>
		/// Startup order: pick the UI language from the user's locale, allocate the image buffers,
		/// restore saved settings, open the port, then test-parse the saved flash file. The buffers
		/// must exist before FillFlash runs at the end.
		/// </summary>
		private void SW_UpdaterForm_Load(object sender, System.EventArgs e)
		{
			LangID = GetUserDefaultLCID();
			// These five locale IDs select German; every other ID falls back to English.
			if (LangID == 1031 | LangID == 2055 | LangID == 3079 | LangID == 4103 | LangID == 5127)
			{
				selected_language = lang_german;
			}
			else
			{
				selected_language = lang_english;
			}
			load_language(selected_language);
			OwnDocsDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			// Strips the last path element, so HomeDir is the folder that contains the documents
			// folder.
			HomeDir = OwnDocsDir.Substring(0, OwnDocsDir.LastIndexOf(Path.DirectorySeparatorChar));
			baudrate_CB.SelectedIndex = 0;
			// Flash holds 512 KiB and EEprom 128 KiB; FillFlash and FillEEprom index these arrays
			// directly by address.
			Flash = new byte[512 * 1024];
			EEprom = new byte[128 * 1024];
			EEpromUse = new bool[128 * 1024];
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater");
			if (key == null)
			{
				sw_version_T.Text = "";
				COM_port_CB.SelectedIndex = 0;
				baudrate_CB.SelectedIndex = 0;
			}
			// Each saved value is read in its own try block, so a missing, unreadable or
			// unconvertible value leaves only that control at its default, and the later values
			// are still restored.
			try
			{
				if (key.GetValue("FlashFileName") != null)
				{
					FlashFileNameHex = key.GetValue("FlashFileName").ToString();
					sw_version_T.Text = FlashFileNameHex;
				}
				else
					sw_version_T.Text = "";
			}
			catch
			{
				sw_version_T.Text = "";
			}

			try
			{
				if (key.GetValue("EEpromFileName") != null)
				{
					EEpromFileNameHex = key.GetValue("EEpromFileName").ToString();
				}
			}
			catch
			{
			}

			try
			{
				if (key.GetValue("CommPort") != null)
					COM_port_CB.SelectedIndex = Convert.ToInt16(key.GetValue("CommPort").ToString());
				else
					COM_port_CB.SelectedIndex = 0;
			}
			catch
			{
				COM_port_CB.SelectedIndex = 0;
			}

			try
			{
				if (key.GetValue("CommSpeed") != null)
					baudrate_CB.SelectedIndex = Convert.ToInt16(key.GetValue("CommSpeed").ToString());
				else
					baudrate_CB.SelectedIndex = 0;
			}
			catch
			{
				baudrate_CB.SelectedIndex = 0;
			}

			try
			{
				if (key.GetValue("CommDTR") != null)
				{
					// The value is read back as text and parsed with Convert.ToBoolean. If this
					// changes the box's state, its CheckedChanged handler runs and writes the
					// value back to the key.
					DTR.Checked = Convert.ToBoolean(key.GetValue("CommDTR").ToString());
					if (Comm1.IsOpen == true)
					{
						if (DTR.Checked)
							Comm1.DtrEnable = true;
						else
							Comm1.DtrEnable = false;
					}
				}
			}
			catch
			{
			}

			try
			{
				if (key.GetValue("CommRTS") != null)
				{
					RTS.Checked = Convert.ToBoolean(key.GetValue("CommRTS").ToString());
					if (Comm1.IsOpen == true)
					{
						if (RTS.Checked)
							Comm1.RtsEnable = true;
						else
							Comm1.RtsEnable = false;
					}
				}
			}
			catch
			{
			}

			try
			{
				if (key.GetValue("BLB12") != null)
				{
					BLB12.Checked = Convert.ToBoolean(key.GetValue("BLB12").ToString());
				}
			}
			catch
			{
			}

			try
			{
				if (key.GetValue("BLB11") != null)
				{
					BLB11.Checked = Convert.ToBoolean(key.GetValue("BLB11").ToString());
				}
			}
			catch
			{
			}

			try
			{
				if (key.GetValue("BLB02") != null)
				{
					BLB02.Checked = Convert.ToBoolean(key.GetValue("BLB02").ToString());
				}
			}
			catch
			{
			}

			try
			{
				if (key.GetValue("BLB01") != null)
				{
					BLB01.Checked = Convert.ToBoolean(key.GetValue("BLB01").ToString());
				}
			}
			catch
			{
			}
			if (key != null)
				key.Close();

			// Opens the port with the restored indexes; if that fails, both lists return to entry
			// 0.
			try
			{
				if (CommSetup(COM_port_CB.SelectedIndex, baudrate_CB.SelectedIndex) == false)
				{
					COM_port_CB.SelectedIndex = 0;
					baudrate_CB.SelectedIndex = 0;
				}
			}
			catch
			{
			}
			SetStatusText(ready_waiting[selected_language]);
			// A flash file that cannot be parsed is reported and its name is cleared from the
			// display, while FlashFileNameHex still holds it.
			if (FillFlash() == false)
			{
				SetStatusText(no_flashFile[selected_language]);
				sw_version_T.Text = "";
			}
		}

		/// <summary>
		/// Applies DTR to the port at once when it is open; otherwise CommSetup applies it on the
		/// next open. The state is saved in both cases.
		/// </summary>
		private void DTR_CheckedChanged(object sender, System.EventArgs e)
		{
			if (Comm1.IsOpen == true)
			{
				if (DTR.Checked)
					Comm1.DtrEnable = true;
				else
					Comm1.DtrEnable = false;
			}
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
			if (key == null)
			{
				key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
			}
			key.SetValue("CommDTR", DTR.Checked);
			key.Close();
		}

		/// <summary>
		/// Same as DTR_CheckedChanged, for the RTS line.
		/// </summary>
		private void RTS_CheckedChanged(object sender, System.EventArgs e)
		{
			if (Comm1.IsOpen == true)
			{
				if (RTS.Checked)
					Comm1.RtsEnable = true;
				else
					Comm1.RtsEnable = false;
			}
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
			if (key == null)
			{
				key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
			}
			key.SetValue("CommRTS", RTS.Checked);
			key.Close();
		}

		/// <summary>
		/// Saves the box state for the Load handler to restore; SendLockBit reads the box directly
		/// when the target asks for the lock bits.
		/// </summary>
		private void BLB12_CheckedChanged(object sender, System.EventArgs e)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
			if (key == null)
			{
				key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
			}
			key.SetValue("BLB12", BLB12.Checked);
			key.Close();
		}

		private void BLB11_CheckedChanged(object sender, System.EventArgs e)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
			if (key == null)
			{
				key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
			}
			key.SetValue("BLB11", BLB11.Checked);
			key.Close();
		}

		private void BLB02_CheckedChanged(object sender, System.EventArgs e)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
			if (key == null)
			{
				key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
			}
			key.SetValue("BLB02", BLB02.Checked);
			key.Close();
		}

		private void BLB01_CheckedChanged(object sender, System.EventArgs e)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EVDAVAN\\SW_Updater", true);
			if (key == null)
			{
				key = Registry.CurrentUser.CreateSubKey("Software\\EVDAVAN\\SW_Updater");
			}
			key.SetValue("BLB01", BLB01.Checked);
			key.Close();
		}

		/// <summary>
		/// Sends the ASCII text RESET to the target if the port is open; otherwise it only reports
		/// that the port is closed.
		/// </summary>
		private void SendReset_Click(object sender, System.EventArgs e)
		{
			if (Comm1.IsOpen == true)
			{
				Comm1.Write("RESET");
				SendMessage(send_reset[selected_language]);
			}
			else
			{
				SendMessage(COM_closed[selected_language]);
			} 
		}

		byte[] ByteToByteArray(byte val)
		{
			byte[] bytes = new byte[1];
			bytes[0] = val;
			return bytes;
		}

		/// <summary>
		/// Writes one raw byte through the byte-array overload, so the value goes out unchanged
		/// without any text encoding.
		/// </summary>
		void CommWriteByte(byte val)
		{
			Comm1.Write(ByteToByteArray(val), 0, 1);
		}

		/// <summary>
		/// Sends only the low 8 bits of the character, as a single byte.
		/// </summary>
		void CommWriteChar(char val)
		{
			Comm1.Write(ByteToByteArray((byte)val), 0, 1);
		}


		/// <summary>
		/// Handles every byte the target sends, on the serial port's worker thread, until the input
		/// buffer is empty. A byte can be a handshake ('U'), a start request ('&gt;' for flash, ')'
		/// for EEPROM), a data request ('!' send next, '@' resend last), a lock-bit request ('%'),
		/// or a code that sets one of the target information labels and the matching size field.
		/// The tests are independent ifs, so each byte is checked against every case.
		/// </summary>
		private void Comm1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
		{
			char ch;

			while (Comm1.BytesToRead > 0)
			{
				ch = (char)Comm1.ReadByte();
				// 'U' is echoed as byte 85, the same character in ASCII.
				if (ch == 'U')
					CommWriteByte(85);
				// Flash start: reply '<', clear the message list, and parse the file again so that
				// changes made since the last run are picked up.
				if (ch == '>')
				{
					CommWriteChar('<');
					MemType = 'F';
					SendMessage("");
					Retry = 0;
					if (FillFlash() == true)
					{
						PagePtr = 0;
						Retry = 0;
						SetStatusText(progFlash[selected_language]);
					}
					else
					{
						// When the file cannot be parsed, the end marker 0xFF 0xFF is sent at
						// once, and the next incoming character is read and dropped; ReadChar
						// waits for it.
						SetStatusText(no_flashFile[selected_language]);
						// Switching MemType means later '!' and '@' requests are served from the
						// EEPROM state instead of flash pages.
						MemType = 'E';
						CommWriteByte(0xFF);
						CommWriteByte(0xFF);
						Comm1.ReadChar();
					}
				}

				// Sends the page at PagePtr and then advances, so PagePtr always names the next
				// page to send.
				if ((ch == '!') && (MemType == 'F'))
				{
					SendFlashPage();
					PagePtr++;
				}

				// The pointer was already advanced after the last send, so it is stepped back to
				// resend that same page and then moved forward again; each resend counts toward
				// Retry.
				if ((ch == '@') && (MemType == 'F'))
				{
					PagePtr--;
					Retry++;
					SendFlashPage();
					PagePtr++;
				}

				// EEPROM start, mirroring the flash start: parse the EEPROM file and reset BytePtr
				// and Retry, or, if parsing fails, send the end marker and drop one character.
				if (ch == ')')
				{
					MemType = 'E';
					Retry = 0;
					if (FillEEprom() == true)
					{
						BytePtr = 0;
						Retry = 0;
						SetStatusText(progEEprom[selected_language]);
					}
					else
					{
						SetStatusText(no_EEpromFile[selected_language]);
						MemType = 'F';
						CommWriteByte(0xFF);
						CommWriteByte(0xFF);
						Comm1.ReadChar();
					}
				}

				// Same pointer handling as for flash pages, applied to BytePtr.
				if ((ch == '!') && (MemType == 'E'))
				{
					SendEEpromByte();
					BytePtr++;
				}

				if ((ch == '@') && (MemType == 'E'))
				{
					BytePtr--;
					Retry++;
					SendEEpromByte();
					BytePtr++;
				}

				if (ch == '%')
				{
					SendLockBit();
				}

				// After more than three resend requests the run is declared failed, and every byte
				// still waiting is answered with the end marker and discarded. Retry stays above 3
				// until the next start request resets it.
				if (Retry > 3)
				{
					SendMessage(prog_fail[selected_language]);
					SetStatusText(error[selected_language]);					
					while (Comm1.BytesToRead > 0)
					{
						CommWriteByte(0xFF);
						CommWriteByte(0xFF);
						Comm1.ReadChar();
					}

				}

				// These codes change only the Device label text.
				if (ch == 'A')
					SetLabelText("Mega 8", Device);
				if (ch == 'B')
					SetLabelText("Mega 16", Device);
				if (ch == 'C')
					SetLabelText("Mega 64", Device);
				if (ch == 'D')
					SetLabelText("Mega 128", Device);
				if (ch == 'E')
					SetLabelText("Mega 32", Device);
				if (ch == 'F')
					SetLabelText("Mega 162", Device);
				if (ch == 'G')
					SetLabelText("Mega 169", Device);
				if (ch == 'H')
					SetLabelText("Mega8515", Device);
				if (ch == 'I')
					SetLabelText("Mega8535", Device);
				if (ch == 'J')
					SetLabelText("Mega163", Device);
				if (ch == 'K')
					SetLabelText("Mega323", Device);
				if (ch == 'L')
					SetLabelText("Mega48", Device);
				if (ch == 'M')
					SetLabelText("Mega88", Device);
				if (ch == 'N')
					SetLabelText("Mega168", Device);
				if (ch == 'O')
					SetLabelText("tiny2313", Device);
				if (ch == 'P')
					SetLabelText("tiny13", Device);
				if (ch == 0x80)
					SetLabelText("Mega165", Device);
				if (ch == 0x81)
					SetLabelText("Mega325x", Device);
				if (ch == 0x82)
					SetLabelText("Mega645x", Device);
				if (ch == 0x83)
					SetLabelText("Mega329x", Device);
				if (ch == 0x84)
					SetLabelText("Mega649x", Device);
				if (ch == 0x85)
					SetLabelText("Mega406", Device);
				if (ch == 0x86)
					SetLabelText("Mega640", Device);
				if (ch == 0x87)
					SetLabelText("Mega128x", Device);
				if (ch == 0x88)
					SetLabelText("Mega256x", Device);
				if (ch == 0x89)
					SetLabelText("MCAN128", Device);
				// Page size codes set both the label and PageSizeInt, which SendFlashPage needs
				// before the first '!' request.
				if (ch == 'Q')
				{
					SetLabelText("32 Bytes", PageSize);
					PageSizeInt = 32;
				}
				if (ch == 'R')
				{
					SetLabelText("64 Bytes", PageSize);
					PageSizeInt = 64;
				}
				if (ch == 'S')
				{
					SetLabelText("128 Bytes", PageSize);
					PageSizeInt = 128;
				}
				if (ch == 'T')
				{
					SetLabelText("256 Bytes", PageSize);
					PageSizeInt = 256;
				}
				if (ch == 'V')
				{
					SetLabelText("512 Bytes", PageSize);
					PageSizeInt = 512;
				}
				// Boot size codes set the label and store the same word count in BootSizeInt, e.g.
				// 'd' gives 1024.
				if (ch == 'a')
				{
					SetLabelText("128 Words", BootSize);
					BootSizeInt = 128;
				}
				if (ch == 'b')
				{
					SetLabelText("256 Words", BootSize);
					BootSizeInt = 256;
				}
				if (ch == 'c')
				{
					SetLabelText("512 Words", BootSize);
					BootSizeInt = 512;
				}
				if (ch == 'd')
				{
					SetLabelText("1k Words", BootSize);
					BootSizeInt = 1024;
				}
				if (ch == 'e')
				{
					SetLabelText("2k Words", BootSize);
					BootSizeInt = 2048;
				}
				if (ch == 'f')
				{
					SetLabelText("4k Words", BootSize);
					BootSizeInt = 4096;
				}
				// Flash size codes set FlashSizeInt to the byte count shown in the label, e.g. 'm'
				// gives 16384.
				if (ch == 'g')
				{
					SetLabelText("1k Bytes", FlashSize);
					FlashSizeInt = 1024;
				}
				if (ch == 'h')
				{
					SetLabelText("2k Bytes", FlashSize);
					FlashSizeInt = 2048;
				}
				if (ch == 'i')
				{
					SetLabelText("4k Bytes", FlashSize);
					FlashSizeInt = 4096;
				}
				if (ch == 'l')
				{
					SetLabelText("8k Bytes", FlashSize);
					FlashSizeInt = 8192;
				}
				if (ch == 'm')
				{
					SetLabelText("16k Bytes", FlashSize);
					FlashSizeInt = 16384;
				}
				if (ch == 'n')
				{
					SetLabelText("32k Bytes", FlashSize);
					FlashSizeInt = 32768;
				}
				if (ch == 'o')
				{
					SetLabelText("64k Bytes", FlashSize);
					FlashSizeInt = 65536;
				}
				if (ch == 'p')
				{
					SetLabelText("128k Bytes", FlashSize);
					FlashSizeInt = 131072;
				}
				if (ch == 'q')
				{
					SetLabelText("256k Bytes", FlashSize);
					FlashSizeInt = 262144;
				}
				if (ch == 'r')
				{
					SetLabelText("40k Bytes", FlashSize);
					FlashSizeInt = 40960;
				}

				// EEPROM size codes set the label and EEpromSizeInt; SendEEpromByte only tests
				// EEpromSizeInt for being nonzero before it updates the progress bar.
				if (ch == '.')
				{
					SetLabelText("64 Bytes", EEpromSize);
					EEpromSizeInt = 32*16;
				}
				if (ch == '/')
				{
					SetLabelText("128 Bytes", EEpromSize);
					EEpromSizeInt = 32*16;
				}
				if (ch == '0')
				{
					SetLabelText("256 Bytes", EEpromSize);
					EEpromSizeInt = 32*16;
				}
				if (ch == '1')
				{
					SetLabelText("512 Bytes", EEpromSize);
					EEpromSizeInt = 32*16;
				}
				if (ch == '2')
				{
					SetLabelText("1k Bytes", EEpromSize);
					EEpromSizeInt = 64*16;
				}
				if (ch == '3')
				{
					SetLabelText("2k Bytes", EEpromSize);
					EEpromSizeInt = 128*16;
				}
				if (ch == '4')
				{
					SetLabelText("4k Bytes", EEpromSize);
					EEpromSizeInt = 256*16;
				}
			}
		}

		/// <summary>
		/// The open or close choice is read from the button caption, and load_language and CommSetup
		/// also write that caption. If Open fails, the caption stays as it was.
		/// </summary>
		private void PortOpenClose_Click(object sender, System.EventArgs e)
		{
			if (COM_open_close_B.Text == COM_close[selected_language])
			{
				Comm1.Close();
				COM_open_close_B.Text = COM_open[selected_language];
			}
			else
			{
				try
				{
					Comm1.Open();
					COM_open_close_B.Text = COM_close[selected_language];
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Opens the about window and hands it this form, the serial port and the Reg flag.
		/// </summary>
		private void AboutBoutton_Click(object sender, System.EventArgs e)
		{
			About = new AboutForm(this, Comm1, Reg);
			About.Visible = true;
		}

		/// <summary>
		/// Same as AboutBoutton_Click, reached from the Info menu entry.
		/// </summary>
		private void infoToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			About = new AboutForm(this, Comm1, Reg);
			About.Visible = true;
		}

		/// <summary>
		/// Sets the menu, group box, button and label captions from the string arrays for the given
		/// index. The open/close caption follows the port's actual state, so the comparison in
		/// PortOpenClose_Click still matches after a language switch.
		/// </summary>
		private void load_language(int selected_language)
		{
			languageToolStripMenuItem.Text = language[selected_language];
			germanToolStripMenuItem.Text = german[selected_language];
			englishToolStripMenuItem.Text = english[selected_language];
			helpToolStripMenuItem.Text = help[selected_language];
			infoToolStripMenuItem.Text = info[selected_language];
			manualToolStripMenuItem.Text = manual[selected_language];
			sw_version_GB.Text = version[selected_language];
			messages_GB.Text = messages[selected_language];
			COM_settings_GB.Text = COM_settings[selected_language];
			status_GB.Text = status[selected_language];
			progress_GB.Text = progress[selected_language];
			version_select_B.Text = version_select[selected_language];
			COM_open_close_B.Text = Comm1.IsOpen ? COM_close[selected_language] : COM_open[selected_language];
			COM_port_select_L.Text = COM_select[selected_language];
			baudrate_select_L.Text = baudrate[selected_language];
		}

		/// <summary>
		/// Switching language only relabels the controls; messages already in the list keep their
		/// old language.
		/// </summary>
		private void germanToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			selected_language = lang_german;
			load_language(selected_language);
		}

		private void englishToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			selected_language = lang_english;
			load_language(selected_language);
		}

		/// <summary>
		/// Opens the manual PDF for the current language from HomeDir, using the system's default
		/// handler for that file type.
		/// </summary>
		private void manualToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (selected_language == lang_german)
			{
				System.Diagnostics.Process.Start(HomeDir + "\\DRC_SW_Update_v1.001_manual_de.pdf");
			}
			else
			{
				System.Diagnostics.Process.Start(HomeDir + "\\DRC_SW_Update_v1.001_manual_en.pdf");
			}
		}

		/// <summary>
		/// Delegate types used to re-invoke the UI helpers on the UI thread when they are called
		/// from the serial handler.
		/// </summary>
		private delegate void SetLabelTextCallback(string Message, Label label);
		private delegate void SetMessageListCallback(string Message);
		private delegate void SetProgressBarCallback(int max, int val);
		private delegate void SetStatusTextCallback(string Message);
	}
}
