/*
 * Shows a fixed dialog whose three labels are filled once, in the constructor, from the values it
 * is given; nothing updates them afterwards, and OK, which is also the Enter key's button, closes
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SW_Updater
{
	/// <summary>
	/// The About box: the program's name and version, the serial port's name and state, and
	/// whether Reg is set. It only shows them.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label product_L;
		private System.Windows.Forms.Label port_L;
		private System.Windows.Forms.Label reg_L;
		private System.Windows.Forms.Button ok_B;

		public AboutForm(Form owner, System.IO.Ports.SerialPort port, bool reg)
		{
			// This must run first, because the labels are null until it creates them.
			InitializeComponent();
			this.Owner = owner;
			product_L.Text = Application.ProductName + " " + Application.ProductVersion;
			port_L.Text = port.PortName + (port.IsOpen ? ": open" : ": closed");
			reg_L.Text = "Reg: " + reg.ToString();
		}

		private void InitializeComponent()
		{
			this.product_L = new System.Windows.Forms.Label();
			this.port_L = new System.Windows.Forms.Label();
			this.reg_L = new System.Windows.Forms.Label();
			this.ok_B = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// product_L
			// 
			this.product_L.Location = new System.Drawing.Point(12, 12);
			this.product_L.Name = "product_L";
			this.product_L.Size = new System.Drawing.Size(260, 20);
			this.product_L.TabIndex = 0;
			// 
			// port_L
			// 
			this.port_L.Location = new System.Drawing.Point(12, 36);
			this.port_L.Name = "port_L";
			this.port_L.Size = new System.Drawing.Size(260, 20);
			this.port_L.TabIndex = 1;
			// 
			// reg_L
			// 
			this.reg_L.Location = new System.Drawing.Point(12, 60);
			this.reg_L.Name = "reg_L";
			this.reg_L.Size = new System.Drawing.Size(260, 20);
			this.reg_L.TabIndex = 2;
			// 
			// ok_B
			// 
			this.ok_B.Location = new System.Drawing.Point(197, 88);
			this.ok_B.Name = "ok_B";
			this.ok_B.Size = new System.Drawing.Size(75, 26);
			this.ok_B.TabIndex = 3;
			this.ok_B.Text = "OK";
			this.ok_B.Click += new System.EventHandler(this.ok_B_Click);
			// 
			// AboutForm
			// 
			this.AcceptButton = this.ok_B;
			this.ClientSize = new System.Drawing.Size(284, 126);
			this.Controls.Add(this.ok_B);
			this.Controls.Add(this.reg_L);
			this.Controls.Add(this.port_L);
			this.Controls.Add(this.product_L);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Info";
			this.ResumeLayout(false);

		}

		private void ok_B_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
