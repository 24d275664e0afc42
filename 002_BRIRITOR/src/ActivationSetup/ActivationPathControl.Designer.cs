using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace ActivationSetup
{
	internal partial class ActivationPathControl : UserControl, Validation.IValidatable, Host.IActivationHost
	{
		//UserControl overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		//Required by the Windows Form Designer
		private IContainer components;
		
		// NOTE: The following procedure is required by the Windows Form Designer
		// It can be modified using the Windows Form Designer.  
		// Do not modify it using the code editor.
		private Label Label3;
		private Label Label1;
		private Button btnBrowse;
		private FolderBrowserDialog folderBrowserDialog;
		private TextBox txtAppSettingPath;

		private void InitializeComponent()
		{
			Label3 = new Label();
			Label1 = new Label();
			btnBrowse = new Button();
			folderBrowserDialog = new FolderBrowserDialog();
			txtAppSettingPath = new TextBox();
			this.SuspendLayout();
			//
			//Label3
			//
			Label3.AutoSize = true;
			Label3.Location = new Point(19, 60);
			Label3.Name = StringDecoder.j("");
			Label3.Size = new Size(361, 13);
			Label3.TabIndex = 7;
			Label3.Text = StringDecoder.j("QwBsAGkAYwBrACAATgBlAHgAdAAgAHQAbwAgAHMAdABvAHIAZQAgAHQAaABpAHMAIABmAG8AbABkAGUAcgAsACAAbwByACAAYwBsAGkAYwBrACAAQwBoAGEAbgBnAGUAIAB0AG8AIABzAHQAbwByAGUAIABpAG4AdABvACAAYQAgAGQAaQBmAGYAZQByAGUAbgB0ACAAZgBvAGwAZABlAHIALgA=");
			//
			//Label1
			//
			Label1.AutoSize = true;
			Label1.Font = new Font(StringDecoder.j("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 14.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			Label1.Location = new Point(17, 12);
			Label1.Name = StringDecoder.j("");
			Label1.Size = new Size(180, 24);
			Label1.TabIndex = 6;
			Label1.Text = StringDecoder.j("");
			//
			//btnBrowse
			//
			btnBrowse.Location = new Point(381, 88);
			btnBrowse.Name = StringDecoder.j("YgB0AG4AQgByAG8AdwBzAGUA");
			btnBrowse.Size = new Size(75, 23);
			btnBrowse.TabIndex = 9;
			btnBrowse.Text = StringDecoder.j("");
			btnBrowse.UseVisualStyleBackColor = true;
			btnBrowse.Click += new EventHandler(btnBrowse_Click);
			//
			//txtAppSettingPath
			//
			txtAppSettingPath.BorderStyle = BorderStyle.FixedSingle;
			txtAppSettingPath.Location = new Point(21, 91);
			txtAppSettingPath.Name = StringDecoder.j("dAB4AHQAUABhAHQAaAA=");
			txtAppSettingPath.ReadOnly = true;
			txtAppSettingPath.Size = new Size(347, 20);
			txtAppSettingPath.TabIndex = 19;
			//
			//ActivationPathControl
			//
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(txtAppSettingPath);
			this.Controls.Add(btnBrowse);
			this.Controls.Add(Label3);
			this.Controls.Add(Label1);
			this.Name = StringDecoder.j("");
			this.Size = new Size(516, 321);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
