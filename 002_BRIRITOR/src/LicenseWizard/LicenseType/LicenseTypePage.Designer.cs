using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using b;

namespace LicenseWizard.LicenseType
{
    internal class LicenseTypePage : UserControl, Host.IActivationHost
    {
        private IContainer components;
        private Label lblTitle;
        private Label lblThanks;
        private Label lblSelectType;
        private Label lblNote;
        private ListBox lstLicenseType;
        private CheckBox chkOption;
        private GroupBox grpLicenseType;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private RadioButton radioButton4;
        private RadioButton radioButton3;
        private string appPath = "";

        public LicenseTypePage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblThanks = new Label();
            this.lblSelectType = new Label();
            this.lblNote = new Label();
            this.lstLicenseType = new ListBox();
            this.chkOption = new CheckBox();
            this.grpLicenseType = new GroupBox();
            this.radioButton4 = new RadioButton();
            this.radioButton3 = new RadioButton();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.grpLicenseType.SuspendLayout();
            base.SuspendLayout();

            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 14.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblTitle.Location = new Point(13, 12);
            this.lblTitle.Name = StringDecoder.Decode("");
            this.lblTitle.Size = new Size(0x1eb, 0x18);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = StringDecoder.Decode("VwBlAGwAYwBvAG0AZQAgAHQAbwAgAHQAaABlACAAUgBlAGcAaQBzAHQAcgBhAHQAaQBvAG4AIABXAGkAegBhAHIAZAAgAGYAbwByACAAVQBCAFMAIABTAHkAcwB0AGUAbQA=");

            this.lblThanks.AutoSize = true;
            this.lblThanks.Location = new Point(15, 60);
            this.lblThanks.Name = StringDecoder.Decode("");
            this.lblThanks.Size = new Size(0xbd, 13);
            this.lblThanks.TabIndex = 2;
            this.lblThanks.Text = StringDecoder.Decode("VABoAGEAbgBrAHMAIAB5AG8AdQAgAGYAbwByACAAYwBoAG8AbwBzAGkAbgBnACAAVQBCAFMAIABTAHkAcwB0AGUAbQAuAA==");

            this.lblSelectType.AutoSize = true;
            this.lblSelectType.Location = new Point(350, 0x7f);
            this.lblSelectType.Name = StringDecoder.Decode("");
            this.lblSelectType.Size = new Size(0x89, 13);
            this.lblSelectType.TabIndex = 3;
            this.lblSelectType.Text = StringDecoder.Decode("UABsAGUAYQBzAGUAIABzAGUAbABlAGMAdAAgAEwAaQBjAGUAbgBzAGUAIABUAHkAcABlAA==");
            this.lblSelectType.Visible = false;

            this.lblNote.AutoSize = true;
            this.lblNote.Location = new Point(15, 0xe6);
            this.lblNote.Name = StringDecoder.Decode("");
            this.lblNote.Size = new Size(120, 13);
            this.lblNote.TabIndex = 4;
            this.lblNote.Text = StringDecoder.Decode("");

            this.lstLicenseType.FormattingEnabled = true;
            this.lstLicenseType.Location = new Point(0x161, 0x94);
            this.lstLicenseType.Name = StringDecoder.Decode("bABzAHQATABpAGMAZQBuAHMAZQBUAHkAcABlADIA");
            this.lstLicenseType.Size = new Size(0xcd, 30);
            this.lstLicenseType.TabIndex = 5;
            this.lstLicenseType.Visible = false;

            this.chkOption.AutoSize = true;
            this.chkOption.Location = new Point(0x12, 0xc7);
            this.chkOption.Name = StringDecoder.Decode("");
            this.chkOption.Size = new Size(0xac, 0x11);
            this.chkOption.TabIndex = 6;
            this.chkOption.Text = StringDecoder.Decode("");
            this.chkOption.UseVisualStyleBackColor = true;

            this.grpLicenseType.Controls.Add(this.radioButton4);
            this.grpLicenseType.Controls.Add(this.radioButton3);
            this.grpLicenseType.Controls.Add(this.radioButton2);
            this.grpLicenseType.Controls.Add(this.radioButton1);
            this.grpLicenseType.Location = new Point(0x12, 0x57);
            this.grpLicenseType.Name = StringDecoder.Decode("ZwByAG8AdQBwAEIAbwB4AEEAYwBjAA==");
            this.grpLicenseType.Size = new Size(0xf1, 0x6a);
            this.grpLicenseType.TabIndex = 7;
            this.grpLicenseType.TabStop = false;
            this.grpLicenseType.Text = StringDecoder.Decode("UABsAGUAYQBzAGUAIABzAGUAbABlAGMAdAAgAEwAaQBjAGUAbgBzAGUAIABUAHkAcABlAA==");

            this.radioButton4.AutoSize = true;
            this.radioButton4.Location = new Point(6, 0x52);
            this.radioButton4.Name = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADQA");
            this.radioButton4.Size = new Size(0x55, 0x11);
            this.radioButton4.TabIndex = 3;
            this.radioButton4.TabStop = true;
            this.radioButton4.Text = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADQA");
            this.radioButton4.UseVisualStyleBackColor = true;
            this.radioButton4.Visible = false;

            this.radioButton3.AutoSize = true;
            this.radioButton3.Location = new Point(6, 0x3d);
            this.radioButton3.Name = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADMA");
            this.radioButton3.Size = new Size(0x55, 0x11);
            this.radioButton3.TabIndex = 2;
            this.radioButton3.TabStop = true;
            this.radioButton3.Text = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADMA");
            this.radioButton3.UseVisualStyleBackColor = true;
            this.radioButton3.Visible = false;

            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new Point(6, 40);
            this.radioButton2.Name = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADIA");
            this.radioButton2.Size = new Size(0x55, 0x11);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADIA");
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.Visible = false;

            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new Point(6, 0x13);
            this.radioButton1.Name = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADEA");
            this.radioButton1.Size = new Size(0x55, 0x11);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = StringDecoder.Decode("cgBhAGQAaQBvAEIAdQB0AHQAbwBuADEA");
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Visible = false;

            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.grpLicenseType);
            base.Controls.Add(this.chkOption);
            base.Controls.Add(this.lstLicenseType);
            base.Controls.Add(this.lblNote);
            base.Controls.Add(this.lblSelectType);
            base.Controls.Add(this.lblThanks);
            base.Controls.Add(this.lblTitle);
            base.Name = StringDecoder.Decode("");
            base.Size = new Size(0x253, 0x159);
            this.grpLicenseType.ResumeLayout(false);
            this.grpLicenseType.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public void SetAppPath(string path)
        {
            appPath = path;
        }

        public void GetLicenseActInfoData(ref LicenseActInfo info, ref BRIRITOR.License.LicenseActivation.IProduct product)
        {
            info.SetLicenseUserType(product.GetLicenseUserType(GetSelectedLicenseType()));
            info.SetSerialNo(product.GetSerialNo(GetSelectedLicenseType()));
            info.SetLicenseType(GetSelectedLicenseType());

            if (this.chkOption.Visible && this.chkOption.Checked)
            {
                info.SetOptionFlag(1);
            }
            else
            {
                info.SetOptionFlag(0);
            }
        }

        private string GetSelectedLicenseType()
        {
            if (this.radioButton1.Checked)
            {
                return this.radioButton1.Text;
            }
            if (this.radioButton2.Checked)
            {
                return this.radioButton2.Text;
            }
            if (this.radioButton3.Checked)
            {
                return this.radioButton3.Text;
            }
            if (this.radioButton4.Checked)
            {
                return this.radioButton4.Text;
            }
            return "";
        }

        public void SetLicenseActInfoData(ref LicenseActInfo info, ref BRIRITOR.License.LicenseActivation.IProduct product)
        {
            Dictionary<string, string> licenseTypes = product.GetLicenseType(info.GetProductType());
            int index = 0;
            bool isMatch = false;
            bool found = false;
            foreach (string licenseType in licenseTypes.Values)
            {
                if (info.GetLicenseType() == licenseType)
                {
                    isMatch = true;
                    found = true;
                }

                if (index == 0)
                {
                    radioButton1.Visible = true;
                    radioButton1.Text = licenseType;
                    if (isMatch)
                    {
                        radioButton1.Checked = true;
                        isMatch = false;
                    }
                    grpLicenseType.Height = 43;
                }

                if (index == 1)
                {
                    radioButton2.Visible = true;
                    radioButton2.Text = licenseType;
                    if (isMatch)
                    {
                        radioButton2.Checked = true;
                        isMatch = false;
                    }
                    grpLicenseType.Height = 60;
                }

                if (index == 2)
                {
                    radioButton3.Visible = true;
                    radioButton3.Text = licenseType;
                    if (isMatch)
                    {
                        radioButton3.Checked = true;
                        isMatch = false;
                    }
                    grpLicenseType.Height = 81;
                }

                if (index == 3)
                {
                    radioButton4.Visible = true;
                    radioButton4.Text = licenseType;
                    if (isMatch)
                    {
                        radioButton4.Checked = true;
                        isMatch = false;
                    }
                    grpLicenseType.Height = 106;
                }
                ++index;
            }

            if (!found)
            {
                radioButton1.Checked = true;
            }

            this.chkOption.Visible = false;
            this.chkOption.Checked = false;
        }
    }
}
