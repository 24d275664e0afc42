/*
 * Shows a modal dialog that collects login, licensee and contact details, checks them locally and
 * registers them with the online store server. On OK, uxOk_Click runs VerifyInputFields and then
 * asks VerifyEmailDialog to send and confirm a verification email. It then builds a POST
 * collection and passes OnlineRegisterNewCustomer to BusyProcessingDialog.Run.
 * OnlineRegisterNewCustomer posts the data, parses the reply with
 * RegisterCustomerCompanyServerResult, writes the returned email back through SetCustomerEmail and
 * stores the record in _customerInfo, which the caller reads through CustomerInfo once the dialog
 * returns OK. The createNewCompanyOnly flag, fixed in the constructor, disables the login group
 * and drops the password from validation and from the request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using Jayrock.Json;
using BRIRITOR.Common.OnlineProductStore.Common;
using ServerResultBase = BRIRITOR.Network.LicenseConnector.ServerResultBase;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    public class NewCustomerForm : Form
    {
        /// <summary>
        /// Combo box entry that pairs a code with display text. A combo box shows an item's
        /// ToString, so users see Value, while uxOk_Click sends Key to the server.
        /// </summary>
        private class ComboBoxKeyValuePairItem
        {
            public string Key;
            public string Value;
            public override string ToString()
            {
                return Value;
            }
        }

        #region Kod Automatik IDE - REKA BENTUK WINDOWS

        /// <summary>
        ///  Pembolehubah pereka diperlukan.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Melepaskan mana-mana sumber yang digunakan.
        /// </summary>
        /// <param name="disposing">benar jika sumber terurus harus dilupuskan; palsu sebaliknya.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null and only base.Dispose
            // does any work here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kod dijana Pereka Windows

        /// <summary>
        /// Kaedah yang diperlukan untuk Sokongan Pereka - jangan ubah
        /// kandungan kaedah ini dengan penyunting kod.
        /// </summary>
        private void InitializeComponent()
        {
            this.uxCancel = new System.Windows.Forms.Button();
            this.uxOk = new System.Windows.Forms.Button();
            this.uxCompanyName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.uxLoginDetailsGroup = new System.Windows.Forms.GroupBox();
            this.label17 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.uxLoginPwConfirm = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.uxLoginPassword = new System.Windows.Forms.TextBox();
            this.uxLoginEmail = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.uxCompanyDetailsGroup = new System.Windows.Forms.GroupBox();
            this.uxCompanyCountry = new System.Windows.Forms.ComboBox();
            this.uxCompanyState = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.uxContactSalutation = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.uxContactSurname = new System.Windows.Forms.TextBox();
            this.uxContactMobileNo = new System.Windows.Forms.TextBox();
            this.uxContactFaxNo = new System.Windows.Forms.TextBox();
            this.uxContactTelNo = new System.Windows.Forms.TextBox();
            this.uxContactGivenName = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.uxCompanyPostcode = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.uxCompanyCity = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.uxCompanyAddress = new System.Windows.Forms.TextBox();
            this.uxCompanyRegNo = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.uxLoginDetailsGroup.SuspendLayout();
            this.uxCompanyDetailsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // uxCancel
            // 
            this.uxCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.uxCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.uxCancel.Location = new System.Drawing.Point(447, 422);
            this.uxCancel.Name = "uxCancel";
            this.uxCancel.Size = new System.Drawing.Size(75, 23);
            this.uxCancel.TabIndex = 3;
            this.uxCancel.Text = "&Cancel";
            this.uxCancel.UseVisualStyleBackColor = true;
            // 
            // uxOk
            // 
            this.uxOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.uxOk.Location = new System.Drawing.Point(366, 422);
            this.uxOk.Name = "uxOk";
            this.uxOk.Size = new System.Drawing.Size(75, 23);
            this.uxOk.TabIndex = 2;
            this.uxOk.Text = "&OK";
            this.uxOk.UseVisualStyleBackColor = true;
            this.uxOk.Click += new System.EventHandler(this.uxOk_Click);
            // 
            // uxCompanyName
            // 
            this.uxCompanyName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxCompanyName.Location = new System.Drawing.Point(97, 26);
            this.uxCompanyName.MaxLength = 255;
            this.uxCompanyName.Name = "uxCompanyName";
            this.uxCompanyName.Size = new System.Drawing.Size(405, 20);
            this.uxCompanyName.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Licensee Name";
            // 
            // uxLoginDetailsGroup
            // 
            this.uxLoginDetailsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxLoginDetailsGroup.Controls.Add(this.label17);
            this.uxLoginDetailsGroup.Controls.Add(this.label4);
            this.uxLoginDetailsGroup.Controls.Add(this.uxLoginPwConfirm);
            this.uxLoginDetailsGroup.Controls.Add(this.label3);
            this.uxLoginDetailsGroup.Controls.Add(this.uxLoginPassword);
            this.uxLoginDetailsGroup.Controls.Add(this.uxLoginEmail);
            this.uxLoginDetailsGroup.Controls.Add(this.label2);
            this.uxLoginDetailsGroup.Location = new System.Drawing.Point(12, 12);
            this.uxLoginDetailsGroup.MinimumSize = new System.Drawing.Size(378, 85);
            this.uxLoginDetailsGroup.Name = "uxLoginDetailsGroup";
            this.uxLoginDetailsGroup.Padding = new System.Windows.Forms.Padding(5, 10, 5, 10);
            this.uxLoginDetailsGroup.Size = new System.Drawing.Size(510, 104);
            this.uxLoginDetailsGroup.TabIndex = 0;
            this.uxLoginDetailsGroup.TabStop = false;
            this.uxLoginDetailsGroup.Text = "Login Details";
            // 
            // label17
            // 
            this.label17.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label17.Location = new System.Drawing.Point(64, 75);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(438, 19);
            this.label17.TabIndex = 6;
            this.label17.Text = "(Password must be at least 6 or more characters.)";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(173, 55);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(91, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Confirm Password";
            // 
            // uxLoginPwConfirm
            // 
            this.uxLoginPwConfirm.Location = new System.Drawing.Point(270, 52);
            this.uxLoginPwConfirm.MaxLength = 50;
            this.uxLoginPwConfirm.Name = "uxLoginPwConfirm";
            this.uxLoginPwConfirm.PasswordChar = '●';
            this.uxLoginPwConfirm.Size = new System.Drawing.Size(100, 20);
            this.uxLoginPwConfirm.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(53, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Password";
            // 
            // uxLoginPassword
            // 
            this.uxLoginPassword.Location = new System.Drawing.Point(67, 52);
            this.uxLoginPassword.MaxLength = 50;
            this.uxLoginPassword.Name = "uxLoginPassword";
            this.uxLoginPassword.PasswordChar = '●';
            this.uxLoginPassword.Size = new System.Drawing.Size(100, 20);
            this.uxLoginPassword.TabIndex = 3;
            // 
            // uxLoginEmail
            // 
            this.uxLoginEmail.Location = new System.Drawing.Point(67, 26);
            this.uxLoginEmail.MaxLength = 255;
            this.uxLoginEmail.Name = "uxLoginEmail";
            this.uxLoginEmail.ReadOnly = true;
            this.uxLoginEmail.Size = new System.Drawing.Size(303, 20);
            this.uxLoginEmail.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Email";
            // 
            // uxCompanyDetailsGroup
            // 
            this.uxCompanyDetailsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxCompanyDetailsGroup.Controls.Add(this.uxCompanyCountry);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxCompanyState);
            this.uxCompanyDetailsGroup.Controls.Add(this.label16);
            this.uxCompanyDetailsGroup.Controls.Add(this.label15);
            this.uxCompanyDetailsGroup.Controls.Add(this.label13);
            this.uxCompanyDetailsGroup.Controls.Add(this.label14);
            this.uxCompanyDetailsGroup.Controls.Add(this.label12);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxContactSalutation);
            this.uxCompanyDetailsGroup.Controls.Add(this.label11);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxContactSurname);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxContactMobileNo);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxContactFaxNo);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxContactTelNo);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxContactGivenName);
            this.uxCompanyDetailsGroup.Controls.Add(this.label10);
            this.uxCompanyDetailsGroup.Controls.Add(this.label9);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxCompanyPostcode);
            this.uxCompanyDetailsGroup.Controls.Add(this.label8);
            this.uxCompanyDetailsGroup.Controls.Add(this.label7);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxCompanyCity);
            this.uxCompanyDetailsGroup.Controls.Add(this.label6);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxCompanyAddress);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxCompanyRegNo);
            this.uxCompanyDetailsGroup.Controls.Add(this.label5);
            this.uxCompanyDetailsGroup.Controls.Add(this.label1);
            this.uxCompanyDetailsGroup.Controls.Add(this.uxCompanyName);
            this.uxCompanyDetailsGroup.Location = new System.Drawing.Point(12, 122);
            this.uxCompanyDetailsGroup.MinimumSize = new System.Drawing.Size(510, 292);
            this.uxCompanyDetailsGroup.Name = "uxCompanyDetailsGroup";
            this.uxCompanyDetailsGroup.Padding = new System.Windows.Forms.Padding(5, 10, 5, 10);
            this.uxCompanyDetailsGroup.Size = new System.Drawing.Size(510, 294);
            this.uxCompanyDetailsGroup.TabIndex = 1;
            this.uxCompanyDetailsGroup.TabStop = false;
            this.uxCompanyDetailsGroup.Text = "Licensee and Contact Details";
            // 
            // uxCompanyCountry
            // 
            this.uxCompanyCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uxCompanyCountry.FormattingEnabled = true;
            this.uxCompanyCountry.Location = new System.Drawing.Point(274, 166);
            this.uxCompanyCountry.Name = "uxCompanyCountry";
            this.uxCompanyCountry.Size = new System.Drawing.Size(228, 21);
            this.uxCompanyCountry.Sorted = true;
            this.uxCompanyCountry.TabIndex = 13;
            // 
            // uxCompanyState
            // 
            this.uxCompanyState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uxCompanyState.FormattingEnabled = true;
            this.uxCompanyState.Location = new System.Drawing.Point(274, 139);
            this.uxCompanyState.Name = "uxCompanyState";
            this.uxCompanyState.Size = new System.Drawing.Size(228, 21);
            this.uxCompanyState.Sorted = true;
            this.uxCompanyState.TabIndex = 11;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(318, 264);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(58, 13);
            this.label16.TabIndex = 24;
            this.label16.Text = "Mobile No.";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(306, 238);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(70, 13);
            this.label15.TabIndex = 22;
            this.label15.Text = "Fax (optional)";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(25, 264);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(49, 13);
            this.label13.TabIndex = 18;
            this.label13.Text = "Surname";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(318, 211);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(58, 13);
            this.label14.TabIndex = 20;
            this.label14.Text = "Telephone";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(8, 238);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(66, 13);
            this.label12.TabIndex = 16;
            this.label12.Text = "Given Name";
            // 
            // uxContactSalutation
            // 
            this.uxContactSalutation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uxContactSalutation.FormattingEnabled = true;
            this.uxContactSalutation.Location = new System.Drawing.Point(80, 208);
            this.uxContactSalutation.Name = "uxContactSalutation";
            this.uxContactSalutation.Size = new System.Drawing.Size(100, 21);
            this.uxContactSalutation.TabIndex = 15;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(20, 211);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(54, 13);
            this.label11.TabIndex = 14;
            this.label11.Text = "Salutation";
            // 
            // uxContactSurname
            // 
            this.uxContactSurname.Location = new System.Drawing.Point(80, 261);
            this.uxContactSurname.MaxLength = 50;
            this.uxContactSurname.Name = "uxContactSurname";
            this.uxContactSurname.Size = new System.Drawing.Size(200, 20);
            this.uxContactSurname.TabIndex = 19;
            // 
            // uxContactMobileNo
            // 
            this.uxContactMobileNo.Location = new System.Drawing.Point(382, 261);
            this.uxContactMobileNo.MaxLength = 20;
            this.uxContactMobileNo.Name = "uxContactMobileNo";
            this.uxContactMobileNo.Size = new System.Drawing.Size(120, 20);
            this.uxContactMobileNo.TabIndex = 25;
            // 
            // uxContactFaxNo
            // 
            this.uxContactFaxNo.Location = new System.Drawing.Point(382, 235);
            this.uxContactFaxNo.MaxLength = 20;
            this.uxContactFaxNo.Name = "uxContactFaxNo";
            this.uxContactFaxNo.Size = new System.Drawing.Size(120, 20);
            this.uxContactFaxNo.TabIndex = 23;
            // 
            // uxContactTelNo
            // 
            this.uxContactTelNo.Location = new System.Drawing.Point(382, 208);
            this.uxContactTelNo.MaxLength = 20;
            this.uxContactTelNo.Name = "uxContactTelNo";
            this.uxContactTelNo.Size = new System.Drawing.Size(120, 20);
            this.uxContactTelNo.TabIndex = 21;
            // 
            // uxContactGivenName
            // 
            this.uxContactGivenName.Location = new System.Drawing.Point(80, 235);
            this.uxContactGivenName.MaxLength = 50;
            this.uxContactGivenName.Name = "uxContactGivenName";
            this.uxContactGivenName.Size = new System.Drawing.Size(200, 20);
            this.uxContactGivenName.TabIndex = 17;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(225, 169);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(43, 13);
            this.label10.TabIndex = 12;
            this.label10.Text = "Country";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(22, 169);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(52, 13);
            this.label9.TabIndex = 8;
            this.label9.Text = "Postcode";
            // 
            // uxCompanyPostcode
            // 
            this.uxCompanyPostcode.Location = new System.Drawing.Point(80, 166);
            this.uxCompanyPostcode.MaxLength = 20;
            this.uxCompanyPostcode.Name = "uxCompanyPostcode";
            this.uxCompanyPostcode.Size = new System.Drawing.Size(100, 20);
            this.uxCompanyPostcode.TabIndex = 9;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(236, 142);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(32, 13);
            this.label8.TabIndex = 10;
            this.label8.Text = "State";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(50, 142);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(24, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "City";
            // 
            // uxCompanyCity
            // 
            this.uxCompanyCity.Location = new System.Drawing.Point(80, 139);
            this.uxCompanyCity.MaxLength = 50;
            this.uxCompanyCity.Name = "uxCompanyCity";
            this.uxCompanyCity.Size = new System.Drawing.Size(150, 20);
            this.uxCompanyCity.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(29, 96);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(45, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "Address";
            // 
            // uxCompanyAddress
            // 
            this.uxCompanyAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.uxCompanyAddress.Location = new System.Drawing.Point(80, 93);
            this.uxCompanyAddress.MaxLength = 255;
            this.uxCompanyAddress.Multiline = true;
            this.uxCompanyAddress.Name = "uxCompanyAddress";
            this.uxCompanyAddress.Size = new System.Drawing.Size(422, 40);
            this.uxCompanyAddress.TabIndex = 5;
            // 
            // uxCompanyRegNo
            // 
            this.uxCompanyRegNo.Location = new System.Drawing.Point(97, 52);
            this.uxCompanyRegNo.MaxLength = 50;
            this.uxCompanyRegNo.Name = "uxCompanyRegNo";
            this.uxCompanyRegNo.Size = new System.Drawing.Size(150, 20);
            this.uxCompanyRegNo.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 55);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(73, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "ROB/ROC/IC";
            // 
            // NewCustomerForm
            // 
            this.AcceptButton = this.uxOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.uxCancel;
            this.ClientSize = new System.Drawing.Size(534, 457);
            this.Controls.Add(this.uxCompanyDetailsGroup);
            this.Controls.Add(this.uxLoginDetailsGroup);
            this.Controls.Add(this.uxOk);
            this.Controls.Add(this.uxCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 450);
            this.Name = "NewCustomerForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Register New Licensee";
            this.uxLoginDetailsGroup.ResumeLayout(false);
            this.uxLoginDetailsGroup.PerformLayout();
            this.uxCompanyDetailsGroup.ResumeLayout(false);
            this.uxCompanyDetailsGroup.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        private Button uxCancel;
        private Button uxOk;
        private TextBox uxCompanyName;
        private Label label1;
        private GroupBox uxLoginDetailsGroup;
        private Label label3;
        private TextBox uxLoginPassword;
        private TextBox uxLoginEmail;
        private Label label2;
        private Label label4;
        private TextBox uxLoginPwConfirm;
        private GroupBox uxCompanyDetailsGroup;
        private TextBox uxCompanyRegNo;
        private Label label5;
        private Label label6;
        private TextBox uxCompanyAddress;
        private Label label8;
        private Label label7;
        private TextBox uxCompanyCity;
        private Label label9;
        private TextBox uxCompanyPostcode;
        private Label label10;
        private Label label12;
        private ComboBox uxContactSalutation;
        private Label label11;
        private TextBox uxContactGivenName;
        private Label label13;
        private Label label14;
        private TextBox uxContactSurname;
        private TextBox uxContactTelNo;
        private Label label16;
        private Label label15;
        private TextBox uxContactMobileNo;
        private TextBox uxContactFaxNo;
        private ComboBox uxCompanyCountry;
        private ComboBox uxCompanyState;
        private Label label17;
        /// <summary>
        /// Set only by the constructor. When true, the password is left out of the request and
        /// VerifyInputFields skips both password checks.
        /// </summary>
        private bool _createNewCompanyOnly;
        /// <summary>
        /// Null until OnlineRegisterNewCustomer finishes. It then holds the customer record parsed
        /// from the server reply.
        /// </summary>
        private CustomerInfo _customerInfo;
        #region Properties

        /// <summary>
        /// Read by the caller after ShowDialog returns OK. It is null before a registration call
        /// has completed.
        /// </summary>
        public CustomerInfo CustomerInfo
        {
            get { return _customerInfo; }
        }
        #endregion


        /// <summary>
        /// customerEmail fills the read-only email box, so it is the address that gets verified and
        /// posted. The user cannot edit it here.
        /// </summary>
        public NewCustomerForm(string customerEmail, bool createNewCompanyOnly)
        {
            InitializeComponent();

            // Must run after InitializeComponent, because the combo boxes it fills are only
            // created there.
            InitComboBoxValues();
            uxLoginEmail.Text = customerEmail;

            // Company-only mode keeps the email visible but disables the password boxes. It
            // retitles the dialog and records the mode for validation and posting.
            if (createNewCompanyOnly)
            {
                Text = "Create New Company";
                uxLoginDetailsGroup.Enabled = false;
                _createNewCompanyOnly = true;
            }
        }

        /// <summary>
        /// Fills the state, country and salutation lists only when each is empty, so a second call
        /// adds no duplicates. The state and country boxes have Sorted set, so they show their
        /// entries alphabetically by Value whatever the order here. The salutation box is not
        /// sorted and keeps the listed order.
        /// </summary>
        private void InitComboBoxValues()
        {
            if (uxCompanyState.Items.Count <= 0)
            {
                uxCompanyState.Items.AddRange(new ComboBoxKeyValuePairItem[]{
                    new ComboBoxKeyValuePairItem(){ Key = "278" , Value = "WILAYAH PERSEKUTUAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "279" , Value = "JOHOR" },
                    new ComboBoxKeyValuePairItem(){ Key = "280" , Value = "KEDAH" },
                    new ComboBoxKeyValuePairItem(){ Key = "281" , Value = "KELANTAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "282" , Value = "LABUAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "283" , Value = "MELAKA" },
                    new ComboBoxKeyValuePairItem(){ Key = "284" , Value = "NEGERI SEMBILAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "285" , Value = "PAHANG" },
                    new ComboBoxKeyValuePairItem(){ Key = "286" , Value = "PERAK" },
                    new ComboBoxKeyValuePairItem(){ Key = "287" , Value = "PERLIS" },
                    new ComboBoxKeyValuePairItem(){ Key = "288" , Value = "PULAU PENANG" },
                    new ComboBoxKeyValuePairItem(){ Key = "289" , Value = "PUTRAJAYA" },
                    new ComboBoxKeyValuePairItem(){ Key = "290" , Value = "SABAH" },
                    new ComboBoxKeyValuePairItem(){ Key = "291" , Value = "SARAWAK" },
                    new ComboBoxKeyValuePairItem(){ Key = "292" , Value = "SELANGOR" },
                    new ComboBoxKeyValuePairItem(){ Key = "293" , Value = "TERENGGANU" },
                    new ComboBoxKeyValuePairItem(){ Key = "294" , Value = "OTHERS" }
                });
            }

            if (uxCompanyCountry.Items.Count <= 0)
            {
                uxCompanyCountry.Items.AddRange(new ComboBoxKeyValuePairItem[]{                    
                    new ComboBoxKeyValuePairItem(){ Key = "2" , Value = "MALAYSIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "3" , Value = "SINGAPORE" },
                    new ComboBoxKeyValuePairItem(){ Key = "4" , Value = "INDONESIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "5" , Value = "THAILAND" },
                    new ComboBoxKeyValuePairItem(){ Key = "6" , Value = "BRUNEI" },
                    new ComboBoxKeyValuePairItem(){ Key = "7" , Value = "PHILIPPINE" },
                    new ComboBoxKeyValuePairItem(){ Key = "8" , Value = "HONGKONG" },
                    new ComboBoxKeyValuePairItem(){ Key = "9" , Value = "CHINA" },
                    new ComboBoxKeyValuePairItem(){ Key = "10" , Value = "MACAU" },
                    new ComboBoxKeyValuePairItem(){ Key = "11" , Value = "TAIWAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "12" , Value = "JAPAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "13" , Value = "SOUTH KOREA" },
                    new ComboBoxKeyValuePairItem(){ Key = "14" , Value = "NORTH KOREA" },
                    new ComboBoxKeyValuePairItem(){ Key = "15" , Value = "MONGOLIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "16" , Value = "MYANMAR" },
                    new ComboBoxKeyValuePairItem(){ Key = "17" , Value = "VIETNAM" },
                    new ComboBoxKeyValuePairItem(){ Key = "18" , Value = "CAMBODIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "19" , Value = "LAO" },
                    new ComboBoxKeyValuePairItem(){ Key = "20" , Value = "INDIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "21" , Value = "PAKISTAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "22" , Value = "BANGLADASH" },
                    new ComboBoxKeyValuePairItem(){ Key = "23" , Value = "SRI LANKA" },
                    new ComboBoxKeyValuePairItem(){ Key = "24" , Value = "NEPAL" },
                    new ComboBoxKeyValuePairItem(){ Key = "25" , Value = "BHUTAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "26" , Value = "MALDIVES" },
                    new ComboBoxKeyValuePairItem(){ Key = "27" , Value = "PAPUA NEW GUINEA" },
                    new ComboBoxKeyValuePairItem(){ Key = "28" , Value = "EAST TIMOR" },
                    new ComboBoxKeyValuePairItem(){ Key = "29" , Value = "RRUSSIAN FEDERATION" },
                    new ComboBoxKeyValuePairItem(){ Key = "30" , Value = "AUSTRALIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "31" , Value = "NEW ZEALAND" },
                    new ComboBoxKeyValuePairItem(){ Key = "32" , Value = "UNITED STATE" },
                    new ComboBoxKeyValuePairItem(){ Key = "33" , Value = "UNITED KINGDOM" },
                    new ComboBoxKeyValuePairItem(){ Key = "34" , Value = "CANADA" },
                    new ComboBoxKeyValuePairItem(){ Key = "35" , Value = "FIJI" },
                    new ComboBoxKeyValuePairItem(){ Key = "36" , Value = "MAURITIUS" },
                    new ComboBoxKeyValuePairItem(){ Key = "37" , Value = "SOUTH AFRICA" },
                    new ComboBoxKeyValuePairItem(){ Key = "38" , Value = "NIGERIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "39" , Value = "UNITED ARAB EMIRATES" },
                    new ComboBoxKeyValuePairItem(){ Key = "40" , Value = "EURO" },
                    new ComboBoxKeyValuePairItem(){ Key = "41" , Value = "KUWAIT" },
                    new ComboBoxKeyValuePairItem(){ Key = "42" , Value = "SAUDI ARABIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "43" , Value = "AFGHANISTAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "44" , Value = "IRAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "45" , Value = "IRAQ" },
                    new ComboBoxKeyValuePairItem(){ Key = "46" , Value = "JORDAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "47" , Value = "TURKEY" },
                    new ComboBoxKeyValuePairItem(){ Key = "48" , Value = "SYRIA" },
                    new ComboBoxKeyValuePairItem(){ Key = "49" , Value = "SUDAN" },
                    new ComboBoxKeyValuePairItem(){ Key = "50" , Value = "EGYPT" },
                    new ComboBoxKeyValuePairItem(){ Key = "51" , Value = "INTERNATIONAL" }
                });
            }

            if (uxContactSalutation.Items.Count <= 0)
            {
                uxContactSalutation.Items.AddRange(new ComboBoxKeyValuePairItem[]{                    
                    new ComboBoxKeyValuePairItem(){ Key = "Miss" , Value = "MS." },
                    new ComboBoxKeyValuePairItem(){ Key = "Mr." , Value = "MR." },
                    new ComboBoxKeyValuePairItem(){ Key = "Mrs." , Value = "MRS." },
                    new ComboBoxKeyValuePairItem(){ Key = "Mdm." , Value = "MDM." },
                    new ComboBoxKeyValuePairItem(){ Key = "Dr." , Value = "DR." },
                    new ComboBoxKeyValuePairItem(){ Key = "Prof." , Value = "PROF." },
                    new ComboBoxKeyValuePairItem(){ Key = "EN" , Value = "EN." },
                    new ComboBoxKeyValuePairItem(){ Key = "Pn" , Value = "PN." },
                    new ComboBoxKeyValuePairItem(){ Key = "Cik" , Value = "CIK" },
                    new ComboBoxKeyValuePairItem(){ Key = "DTK" , Value = "DATUK" },
                    new ComboBoxKeyValuePairItem(){ Key = "DTN" , Value = "DATIN" },
                    new ComboBoxKeyValuePairItem(){ Key = "TS" , Value = "TAN SRI" },
                    new ComboBoxKeyValuePairItem(){ Key = "PS" , Value = "PUAN SRI" },
                    new ComboBoxKeyValuePairItem(){ Key = "TUNKU" , Value = "TUNKU" }
                });
            }
        }

        /// <summary>
        /// Every failure path sets DialogResult to None, which keeps the modal form open. Only a
        /// completed registration sets OK, which closes it.
        /// </summary>
        private void uxOk_Click(object sender, EventArgs e)
        {
            // Validation comes first, so the email confirmation is never requested for incomplete
            // or badly formed input.
            if (!VerifyInputFields())
            {
                DialogResult = DialogResult.None;
                return;
            }

            // Confirmation must pass before anything is posted. A false result from
            // RequestConfirmationEmail, or the user cancelling the verify dialog, aborts before
            // the registration request is built. Because of the short-circuit, the dialog is not
            // shown at all when RequestConfirmationEmail returns false.
            VerifyEmailDialog dialog = new VerifyEmailDialog(uxLoginEmail.Text);
            if (!dialog.RequestConfirmationEmail() || dialog.ShowDialog(this) == DialogResult.Cancel)
            {
                DialogResult = DialogResult.None;
                return;
            }

            // The keys set here are the field names the server reads. For state, country and
            // salutation the selected item's Key is sent rather than the shown text. For example,
            // picking JOHOR sends "279" and picking MR. sends "Mr.".
            NameValueCollection postParam = WebUtil.CreatePostParam();
            postParam["email"] = uxLoginEmail.Text;
            postParam["company_name"] = uxCompanyName.Text;
            postParam["company_no"] = uxCompanyRegNo.Text;
            postParam["address"] = uxCompanyAddress.Text;
            postParam["city"] = uxCompanyCity.Text;
            postParam["postcode"] = uxCompanyPostcode.Text;
            postParam["state"] = ((ComboBoxKeyValuePairItem)uxCompanyState.SelectedItem).Key;
            postParam["country"] = ((ComboBoxKeyValuePairItem)uxCompanyCountry.SelectedItem).Key;
            postParam["salutation"] = ((ComboBoxKeyValuePairItem)uxContactSalutation.SelectedItem).Key;
            postParam["last_name"] = uxContactSurname.Text;
            postParam["first_name"] = uxContactGivenName.Text;
            postParam["mobile_no"] = uxContactMobileNo.Text;
            postParam["phone_no"] = uxContactTelNo.Text;
            postParam["fax_no"] = uxContactFaxNo.Text;
            // The password is sent only when a new login is being created. In company-only mode
            // the disabled password box is ignored.
            if (!_createNewCompanyOnly)
            {
                postParam["password"] = uxLoginPassword.Text;
            }

            try
            {
                // Both branches run the same function with the same single-element argument array.
                // They differ only in the wait message and caption.
                if (_createNewCompanyOnly)
                {
                    BusyProcessingDialog.Run(this, "Please wait while registering new company...", "Registering New Company",
                        new BusyProcessingDialog.ThreadFunction(OnlineRegisterNewCustomer), new object[] { postParam });
                }
                else
                {
                    BusyProcessingDialog.Run(this, "Please wait while registering new customer...", "Registering New Customer",
                        new BusyProcessingDialog.ThreadFunction(OnlineRegisterNewCustomer), new object[] { postParam });
                }
                // Reached only when Run returns without throwing. Setting OK closes the dialog so
                // the caller can read CustomerInfo.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Shows the exception message and keeps the form open, so the user can correct the
                // input and press OK again.
                MessageBox.Show(this, ex.Message);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Unpacks the post collection from args[0], where uxOk_Click placed it. It posts the
        /// collection to the registration script and parses the reply. The email box is then
        /// updated to the email in the returned record, and that same record becomes the value
        /// exposed through CustomerInfo.
        /// </summary>
        private void OnlineRegisterNewCustomer(object[] args)
        {
            NameValueCollection postData = (NameValueCollection)args[0];
            RegisterCustomerCompanyServerResult serverResult = new RegisterCustomerCompanyServerResult(WebUtil.PostData("https://license.example/storeapi/online_register_customer.php", postData));
            SetCustomerEmail(serverResult.CustomerInfo.Email);
            _customerInfo = serverResult.CustomerInfo;
        }

        /// <summary>
        /// Lets ServerResultBase handle the raw reply string, then builds a CustomerInfo from its
        /// "customer_info" JSON object. The record is therefore ready as soon as construction
        /// returns.
        /// </summary>
        private class RegisterCustomerCompanyServerResult : ServerResultBase
        {
            private CustomerInfo _customerInfo;

            public CustomerInfo CustomerInfo
            {
                get { return _customerInfo; }
            }

            public RegisterCustomerCompanyServerResult(String serverResult)
                : base(serverResult)
            {
                _customerInfo = new CustomerInfo(WebUtil.GetJsonElement<JsonObject>(JsonObj, "customer_info"));
            }
        }

        /// <summary>
        /// Matches SetCustomerEmail's signature, so the method can pass itself to Invoke.
        /// </summary>
        private delegate void SetCustomerEmailDelegate(String email);

        /// <summary>
        /// Updates the email box from any thread. InvokeRequired is true when the caller is not the
        /// thread that created the control. The method then re-runs itself through Invoke with the
        /// same email, and on that second pass it sets Text directly.
        /// </summary>
        private void SetCustomerEmail(String email)
        {
            if (uxLoginEmail.InvokeRequired)
            {
                uxLoginEmail.Invoke(new SetCustomerEmailDelegate(SetCustomerEmail), new object[] { email });
                return;
            }

            uxLoginEmail.Text = email;
        }

        /// <summary>
        /// Returns false after telling the user about the first problem found and focusing the
        /// offending control where shown, and returns true only when every check passes. The order
        /// is required fields, then email shape, then password rules.
        /// </summary>
        private bool VerifyInputFields()
        {
            // A true result from any check fails validation, and || stops at the first one, so
            // later fields are not checked. Fax and Confirm Password are not in this list; the
            // confirmation is compared further down.
            if (FormUtil.CheckEmptyControl(this, uxLoginEmail, "Email") ||
                FormUtil.CheckEmptyControl(this, uxCompanyName, "Company Name") ||
                FormUtil.CheckEmptyControl(this, uxCompanyRegNo, "Registration No.") ||
                FormUtil.CheckEmptyControl(this, uxCompanyAddress, "Address") ||
                FormUtil.CheckEmptyControl(this, uxCompanyCity, "City") ||
                FormUtil.CheckEmptyControl(this, uxCompanyState, "State") ||
                FormUtil.CheckEmptyControl(this, uxCompanyPostcode, "Postcode") ||
                FormUtil.CheckEmptyControl(this, uxCompanyCountry, "Country") ||
                FormUtil.CheckEmptyControl(this, uxContactSalutation, "Salutation") ||
                FormUtil.CheckEmptyControl(this, uxContactGivenName, "Given Name") ||
                FormUtil.CheckEmptyControl(this, uxContactSurname, "Surname") ||
                FormUtil.CheckEmptyControl(this, uxContactTelNo, "Telephone") ||
                FormUtil.CheckEmptyControl(this, uxContactMobileNo, "Mobile No.") ||
                (!_createNewCompanyOnly && FormUtil.CheckEmptyControl(this, uxLoginPassword, "Password")))
            {
                return false;
            }

            int pos;
            if (((pos = uxLoginEmail.Text.IndexOf('@', 1)) < 0) ||
                (pos + 2 > uxLoginEmail.Text.Length) ||
                ((pos = uxLoginEmail.Text.IndexOf('.', pos + 2)) < 0) ||
                (pos + 1 >= uxLoginEmail.Text.Length))
            {
                MessageBox.Show(this, "'Email' field has incorrect email format!");
                uxLoginEmail.Focus();
                return false;
            }

            // The password rules apply only when a login is being created, matching the disabled
            // login group in company-only mode.
            if (!_createNewCompanyOnly)
            {
                // The rule is a minimum length: six characters pass and five are rejected.
                if (uxLoginPassword.Text.Length < 6)
                {
                    MessageBox.Show(this, "Password cannot be at less than 6 characters.");
                    uxLoginPassword.Focus();
                    return false;
                }
                // string.Equals compares ordinally and is case-sensitive, so "Secret1" and
                // "secret1" count as different.
                if (!uxLoginPassword.Text.Equals(uxLoginPwConfirm.Text))
                {
                    MessageBox.Show(this, "Password is different in 'Confirm Password' field.");
                    uxLoginPwConfirm.Focus();
                    return false;
                }
            }

            return true;
        }
    }
}
