/*
 * Provides a Windows Forms panel that gathers company, address, contact and purchase details for a
 * license activation and moves them to and from a LicenseActInfo object. SetAppPath has to run
 * first. It reads lookup lists from an XML file beside the assembly, fills the country,
 * salutation, business and license edition combo boxes, and caches states for later filtering.
 * SetLicenseActInfoData pushes stored values into the controls, and GetLicenseActInfoData reads
 * them back. IsValidated checks required fields in a fixed order and stops at the first gap. Event
 * handlers tie the state list to the chosen country, limit the post code to digits, and enable a
 * free-text business box only for the extra business entry.
 */
namespace ActivationSettings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using b;
    using TextPairs;

    /// <summary>
    /// The layout is a stack of top-docked rows. Each row is a SplitContainer with a label in
    /// Panel1 and its inputs in Panel2. The lookup lists below are shared by SetAppPath, the
    /// country handler and the data methods.
    /// </summary>
    internal class LicenseActivationControl : UserControl, a.ILicenseInfoPanel, Validation.IValidatable, Host.IActivationHost
    {
        private IContainer components;
        private Panel pnlHeader;
        private Label lblTitle;
        private Panel pnlHeaderSpacer;
        private SplitContainer splitContainerName;
        private Label lblCompanyName;
        private TextBox txtName;
        private SplitContainer splitContainerRegistration;
        private Label lblRegistration;
        private TextBox txtRegistration;
        private SplitContainer splitContainerAdd1;
        private Label lblAddress;
        private TextBox txtAdd1;
        private SplitContainer splitContainerAdd2;
        private TextBox txtAdd2;
        private SplitContainer splitContainerAdd3;
        private TextBox txtAdd3;
        private SplitContainer splitContainerCity;
        private Label lblCity;
        private TextBox txtCity;
        private SplitContainer splitContainerState;
        private Label lblState;
        private ComboBox cboState;
        private SplitContainer splitContainerCountry;
        private Label lblCountry;
        private ComboBox cboCountry;
        private Panel pnlSpacerState;
        private SplitContainer splitContainerEmail;
        private Label lblEmail;
        private TextBox txtEmail;
        private Label lblContactPerson;
        private TextBox txtContactPerson;
        private Panel pnlSpacerPurchase;
        private SplitContainer splitContainerPurchaseFrom;
        private Label lblPurchaseFrom;
        private TextBox txtPurchaseFromPartner;
        private TextBox txtPostCode;
        private Label lblPostCode;
        private CheckBox chkRegistration;
        private Panel pnlSpacerBottom;
        private Panel pnlSpacerName;
        private Panel pnlSpacerRegistration;
        private Panel pnlSpacerAdd1;
        private Panel pnlSpacerAdd2;
        private Panel pnlSpacerAdd3;
        private Panel pnlSpacerCity;
        private Panel pnlSpacerCountry;
        private Panel pnlSpacerContact;
        private Panel pnlSpacerWebsite;
        private SplitContainer splitContainerLicenseEdition;
        private Label lblLicenseEdition;
        private ComboBox cboLicenseEdition;
        private Label lblMobile;
        private SplitContainer splitContainerFax;
        private Label lblFax;
        private SplitContainer splitContainerTel;
        private Label lblTel1;
        private SplitContainer splitContainerContactPerson;
        private ComboBox cboSalutation;
        private SplitContainer splitContainerBusiness;
        private Label lblBusiness;
        private ComboBox cboBusiness;
        private SplitContainer splitContainerWebsite;
        private Label lblWebsite;
        private TextBox uxWebsite;
        private MaskedTextBox txtContactNo;
        private MaskedTextBox txtMobile;
        private MaskedTextBox txtFax;
        private MaskedTextBox txtContactNoExt;
        private Label lblExt;
        private TextBox uxOtherBusiness;
        private SplitContainer splitContainerPurchaseFromAssociate;
        private Label lblPurchaseFromAssociate;
        private TextBox txtPurchaseFromAssociate;
        private SplitContainer splitContainerContactPerson2;
        private Label lblContactPerson2;
        private Label lblMobile2;
        private MaskedTextBox txtMobile2;
        private TextBox txtContactPerson2;
        private ComboBox cboSalutation2;
        private MaskedTextBox txtContactNoExt2;
        private Label lblTel2;
        private Label lblExt2;
        private MaskedTextBox txtContactNo2;
        private Label lblFax2;
        private MaskedTextBox txtFax2;
        private SplitContainer splitContainerEmail2;
        private Label lblEmail2;
        private TextBox txtEmail2;
        /// <summary>
        /// Holds the reference last passed to SetLicenseActInfoData.
        /// </summary>
        private LicenseActInfo licenseActInfo;
        /// <summary>
        /// Caption for every message box that IsValidated shows.
        /// </summary>
        private string messageTitle = StringDecoder.Decode("TABpAGMAZQBuAHMAZQAgAEEAYwB0AGkAdgBhAHQAaQBvAG4A");
        /// <summary>
        /// Entry appended to cboBusiness by SetAppPath. Selecting it switches the business type
        /// source from the combo to the uxOtherBusiness free text, both in the handler and in the
        /// data methods.
        /// </summary>
        private string otherBusinessItem = StringDecoder.Decode("");
        /// <summary>
        /// One LookupItem per country node. The country handler matches Name against cboCountry's
        /// text to find Code.
        /// </summary>
        private List<LookupItem> countries = new List<LookupItem>();
        /// <summary>
        /// States of every country together, never shown directly. cboCountry_SelectedIndexChanged
        /// lists only those whose Code equals the selected country's code.
        /// </summary>
        private List<LookupItem> states = new List<LookupItem>();
        /// <summary>
        /// Both salutation loads append here, so each salutation entry appears once per call.
        /// </summary>
        private List<LookupItem> salutations = new List<LookupItem>();
        private List<LookupItem> businessTypes = new List<LookupItem>();
        /// <summary>
        /// Folder that SetAppPath uses to locate the lookup XML file.
        /// </summary>
        private string appPath = "";

        public LicenseActivationControl()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows are added to Controls in reverse visual order. With DockStyle.Top the control added
        /// last docks topmost, so pnlHeader (added last) sits at Y 0 and
        /// splitContainerLicenseEdition (added first) sits lowest. SuspendLayout and ResumeLayout
        /// bracket the setup. Only three handlers are wired: post code KeyPress, and
        /// SelectedIndexChanged on country and business. uxOtherBusiness starts disabled and the
        /// associate purchase row starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlHeader = new Panel();
            this.lblTitle = new Label();
            this.pnlHeaderSpacer = new Panel();
            this.splitContainerName = new SplitContainer();
            this.lblCompanyName = new Label();
            this.txtName = new TextBox();
            this.splitContainerRegistration = new SplitContainer();
            this.lblRegistration = new Label();
            this.chkRegistration = new CheckBox();
            this.txtRegistration = new TextBox();
            this.splitContainerAdd1 = new SplitContainer();
            this.lblAddress = new Label();
            this.txtAdd1 = new TextBox();
            this.splitContainerAdd2 = new SplitContainer();
            this.txtAdd2 = new TextBox();
            this.splitContainerAdd3 = new SplitContainer();
            this.txtAdd3 = new TextBox();
            this.splitContainerCity = new SplitContainer();
            this.lblCity = new Label();
            this.lblPostCode = new Label();
            this.txtPostCode = new TextBox();
            this.txtCity = new TextBox();
            this.splitContainerState = new SplitContainer();
            this.lblCountry = new Label();
            this.cboCountry = new ComboBox();
            this.lblState = new Label();
            this.cboState = new ComboBox();
            this.splitContainerCountry = new SplitContainer();
            this.pnlSpacerState = new Panel();
            this.splitContainerEmail = new SplitContainer();
            this.lblEmail = new Label();
            this.txtEmail = new TextBox();
            this.lblContactPerson = new Label();
            this.txtContactPerson = new TextBox();
            this.pnlSpacerPurchase = new Panel();
            this.splitContainerPurchaseFrom = new SplitContainer();
            this.lblPurchaseFrom = new Label();
            this.txtPurchaseFromPartner = new TextBox();
            this.pnlSpacerBottom = new Panel();
            this.pnlSpacerName = new Panel();
            this.pnlSpacerRegistration = new Panel();
            this.pnlSpacerAdd1 = new Panel();
            this.pnlSpacerAdd2 = new Panel();
            this.pnlSpacerAdd3 = new Panel();
            this.pnlSpacerCity = new Panel();
            this.pnlSpacerCountry = new Panel();
            this.pnlSpacerContact = new Panel();
            this.pnlSpacerWebsite = new Panel();
            this.splitContainerLicenseEdition = new SplitContainer();
            this.lblLicenseEdition = new Label();
            this.cboLicenseEdition = new ComboBox();
            this.lblMobile = new Label();
            this.txtMobile = new MaskedTextBox();
            this.splitContainerFax = new SplitContainer();
            this.lblFax = new Label();
            this.lblFax2 = new Label();
            this.txtFax2 = new MaskedTextBox();
            this.txtFax = new MaskedTextBox();
            this.splitContainerTel = new SplitContainer();
            this.lblTel1 = new Label();
            this.txtContactNoExt2 = new MaskedTextBox();
            this.lblTel2 = new Label();
            this.lblExt2 = new Label();
            this.txtContactNo2 = new MaskedTextBox();
            this.txtContactNoExt = new MaskedTextBox();
            this.lblExt = new Label();
            this.txtContactNo = new MaskedTextBox();
            this.splitContainerContactPerson = new SplitContainer();
            this.cboSalutation = new ComboBox();
            this.splitContainerBusiness = new SplitContainer();
            this.lblBusiness = new Label();
            this.uxOtherBusiness = new TextBox();
            this.cboBusiness = new ComboBox();
            this.splitContainerWebsite = new SplitContainer();
            this.lblWebsite = new Label();
            this.uxWebsite = new TextBox();
            this.splitContainerPurchaseFromAssociate = new SplitContainer();
            this.lblPurchaseFromAssociate = new Label();
            this.txtPurchaseFromAssociate = new TextBox();
            this.splitContainerContactPerson2 = new SplitContainer();
            this.lblContactPerson2 = new Label();
            this.lblMobile2 = new Label();
            this.txtMobile2 = new MaskedTextBox();
            this.txtContactPerson2 = new TextBox();
            this.cboSalutation2 = new ComboBox();
            this.splitContainerEmail2 = new SplitContainer();
            this.lblEmail2 = new Label();
            this.txtEmail2 = new TextBox();
            this.pnlHeader.SuspendLayout();
            this.splitContainerName.Panel1.SuspendLayout();
            this.splitContainerName.Panel2.SuspendLayout();
            this.splitContainerName.SuspendLayout();
            this.splitContainerRegistration.Panel1.SuspendLayout();
            this.splitContainerRegistration.Panel2.SuspendLayout();
            this.splitContainerRegistration.SuspendLayout();
            this.splitContainerAdd1.Panel1.SuspendLayout();
            this.splitContainerAdd1.Panel2.SuspendLayout();
            this.splitContainerAdd1.SuspendLayout();
            this.splitContainerAdd2.Panel2.SuspendLayout();
            this.splitContainerAdd2.SuspendLayout();
            this.splitContainerAdd3.Panel2.SuspendLayout();
            this.splitContainerAdd3.SuspendLayout();
            this.splitContainerCity.Panel1.SuspendLayout();
            this.splitContainerCity.Panel2.SuspendLayout();
            this.splitContainerCity.SuspendLayout();
            this.splitContainerState.Panel1.SuspendLayout();
            this.splitContainerState.Panel2.SuspendLayout();
            this.splitContainerState.SuspendLayout();
            this.splitContainerCountry.Panel1.SuspendLayout();
            this.splitContainerCountry.Panel2.SuspendLayout();
            this.splitContainerCountry.SuspendLayout();
            this.splitContainerEmail.Panel1.SuspendLayout();
            this.splitContainerEmail.Panel2.SuspendLayout();
            this.splitContainerEmail.SuspendLayout();
            this.splitContainerPurchaseFrom.Panel1.SuspendLayout();
            this.splitContainerPurchaseFrom.Panel2.SuspendLayout();
            this.splitContainerPurchaseFrom.SuspendLayout();
            this.splitContainerLicenseEdition.Panel1.SuspendLayout();
            this.splitContainerLicenseEdition.Panel2.SuspendLayout();
            this.splitContainerLicenseEdition.SuspendLayout();
            this.splitContainerFax.Panel1.SuspendLayout();
            this.splitContainerFax.Panel2.SuspendLayout();
            this.splitContainerFax.SuspendLayout();
            this.splitContainerTel.Panel1.SuspendLayout();
            this.splitContainerTel.Panel2.SuspendLayout();
            this.splitContainerTel.SuspendLayout();
            this.splitContainerContactPerson.Panel1.SuspendLayout();
            this.splitContainerContactPerson.Panel2.SuspendLayout();
            this.splitContainerContactPerson.SuspendLayout();
            this.splitContainerBusiness.Panel1.SuspendLayout();
            this.splitContainerBusiness.Panel2.SuspendLayout();
            this.splitContainerBusiness.SuspendLayout();
            this.splitContainerWebsite.Panel1.SuspendLayout();
            this.splitContainerWebsite.Panel2.SuspendLayout();
            this.splitContainerWebsite.SuspendLayout();
            this.splitContainerPurchaseFromAssociate.Panel1.SuspendLayout();
            this.splitContainerPurchaseFromAssociate.Panel2.SuspendLayout();
            this.splitContainerPurchaseFromAssociate.SuspendLayout();
            this.splitContainerContactPerson2.Panel1.SuspendLayout();
            this.splitContainerContactPerson2.Panel2.SuspendLayout();
            this.splitContainerContactPerson2.SuspendLayout();
            this.splitContainerEmail2.Panel1.SuspendLayout();
            this.splitContainerEmail2.Panel2.SuspendLayout();
            this.splitContainerEmail2.SuspendLayout();
            base.SuspendLayout();
            this.pnlHeader.Controls.Add(this.lblTitle);
            this.pnlHeader.Dock = DockStyle.Top;
            this.pnlHeader.Location = new Point(0, 0);
            this.pnlHeader.Name = StringDecoder.Decode("");
            this.pnlHeader.Size = new Size(730, 0x19);
            this.pnlHeader.TabIndex = 0x22;
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblTitle.Location = new Point(4, 4);
            this.lblTitle.Name = StringDecoder.Decode("");
            this.lblTitle.Size = new Size(60, 20);
            this.lblTitle.TabIndex = 0x23;
            this.lblTitle.Text = StringDecoder.Decode("");
            this.pnlHeaderSpacer.Dock = DockStyle.Top;
            this.pnlHeaderSpacer.Location = new Point(0, 0x19);
            this.pnlHeaderSpacer.Name = StringDecoder.Decode("");
            this.pnlHeaderSpacer.Size = new Size(730, 15);
            this.pnlHeaderSpacer.TabIndex = 0x21;
            this.splitContainerName.Dock = DockStyle.Top;
            this.splitContainerName.Location = new Point(0, 40);
            this.splitContainerName.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAE4AYQBtAGUA");
            this.splitContainerName.Panel1.Controls.Add(this.lblCompanyName);
            this.splitContainerName.Panel1.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.splitContainerName.Panel2.Controls.Add(this.txtName);
            this.splitContainerName.Size = new Size(730, 0x15);
            this.splitContainerName.SplitterDistance = 0x97;
            this.splitContainerName.TabIndex = 0x20;
            this.splitContainerName.TabStop = false;
            this.lblCompanyName.AutoSize = true;
            this.lblCompanyName.Dock = DockStyle.Fill;
            this.lblCompanyName.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblCompanyName.Location = new Point(0, 0);
            this.lblCompanyName.Name = StringDecoder.Decode("");
            this.lblCompanyName.Size = new Size(0x59, 13);
            this.lblCompanyName.TabIndex = 50;
            this.lblCompanyName.Text = StringDecoder.Decode("QwBvAG0AcABhAG4AeQAgAE4AYQBtAGUAIAAqAA==");
            this.txtName.Dock = DockStyle.Fill;
            this.txtName.Location = new Point(0, 0);
            this.txtName.MaxLength = 50;
            this.txtName.Name = StringDecoder.Decode("dAB4AHQATgBhAG0AZQA=");
            this.txtName.Size = new Size(0x23f, 20);
            this.txtName.TabIndex = 0;
            this.splitContainerRegistration.Dock = DockStyle.Top;
            this.splitContainerRegistration.Location = new Point(0, 0x41);
            this.splitContainerRegistration.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAFIAZQBnAGkAcwB0AHIAYQB0AGkAbwBuAA==");
            this.splitContainerRegistration.Panel1.Controls.Add(this.lblRegistration);
            this.splitContainerRegistration.Panel2.Controls.Add(this.chkRegistration);
            this.splitContainerRegistration.Panel2.Controls.Add(this.txtRegistration);
            this.splitContainerRegistration.Size = new Size(730, 0x15);
            this.splitContainerRegistration.SplitterDistance = 0x97;
            this.splitContainerRegistration.TabIndex = 0x1f;
            this.splitContainerRegistration.TabStop = false;
            this.lblRegistration.AutoSize = true;
            this.lblRegistration.Dock = DockStyle.Fill;
            this.lblRegistration.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblRegistration.Location = new Point(0, 0);
            this.lblRegistration.Name = StringDecoder.Decode("");
            this.lblRegistration.Size = new Size(130, 13);
            this.lblRegistration.TabIndex = 0x33;
            this.lblRegistration.Text = StringDecoder.Decode("");
            this.chkRegistration.AutoSize = true;
            this.chkRegistration.Dock = DockStyle.Right;
            this.chkRegistration.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.chkRegistration.Location = new Point(0x203, 0);
            this.chkRegistration.Name = StringDecoder.Decode("");
            this.chkRegistration.Size = new Size(60, 0x15);
            this.chkRegistration.TabIndex = 3;
            this.chkRegistration.Text = StringDecoder.Decode("");
            this.chkRegistration.UseVisualStyleBackColor = true;
            this.txtRegistration.Dock = DockStyle.Left;
            this.txtRegistration.Location = new Point(0, 0);
            this.txtRegistration.MaxLength = 0x19;
            this.txtRegistration.Name = StringDecoder.Decode("");
            this.txtRegistration.Size = new Size(0xd5, 20);
            this.txtRegistration.TabIndex = 1;
            this.splitContainerAdd1.Dock = DockStyle.Top;
            this.splitContainerAdd1.Location = new Point(0, 90);
            this.splitContainerAdd1.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAEEAZABkADEA");
            this.splitContainerAdd1.Panel1.Controls.Add(this.lblAddress);
            this.splitContainerAdd1.Panel2.Controls.Add(this.txtAdd1);
            this.splitContainerAdd1.Size = new Size(730, 0x15);
            this.splitContainerAdd1.SplitterDistance = 0x97;
            this.splitContainerAdd1.TabIndex = 30;
            this.splitContainerAdd1.TabStop = false;
            this.lblAddress.AutoSize = true;
            this.lblAddress.Dock = DockStyle.Fill;
            this.lblAddress.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblAddress.Location = new Point(0, 0);
            this.lblAddress.Name = StringDecoder.Decode("");
            this.lblAddress.Size = new Size(0x34, 13);
            this.lblAddress.TabIndex = 0x35;
            this.lblAddress.Text = StringDecoder.Decode("QQBkAGQAcgBlAHMAcwAgACoA");
            this.txtAdd1.Dock = DockStyle.Fill;
            this.txtAdd1.Location = new Point(0, 0);
            this.txtAdd1.MaxLength = 0x23;
            this.txtAdd1.Name = StringDecoder.Decode("dAB4AHQAQQBkAGQAMQA=");
            this.txtAdd1.Size = new Size(0x23f, 20);
            this.txtAdd1.TabIndex = 13;
            this.splitContainerAdd2.Dock = DockStyle.Top;
            this.splitContainerAdd2.Location = new Point(0, 0x73);
            this.splitContainerAdd2.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAEEAZABkADIA");
            this.splitContainerAdd2.Panel2.Controls.Add(this.txtAdd2);
            this.splitContainerAdd2.Size = new Size(730, 0x15);
            this.splitContainerAdd2.SplitterDistance = 0x97;
            this.splitContainerAdd2.TabIndex = 0x1d;
            this.splitContainerAdd2.TabStop = false;
            this.txtAdd2.Dock = DockStyle.Fill;
            this.txtAdd2.Location = new Point(0, 0);
            this.txtAdd2.MaxLength = 0x23;
            this.txtAdd2.Name = StringDecoder.Decode("");
            this.txtAdd2.Size = new Size(0x23f, 20);
            this.txtAdd2.TabIndex = 12;
            this.splitContainerAdd3.Dock = DockStyle.Top;
            this.splitContainerAdd3.Location = new Point(0, 140);
            this.splitContainerAdd3.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAEEAZABkADMA");
            this.splitContainerAdd3.Panel2.Controls.Add(this.txtAdd3);
            this.splitContainerAdd3.Size = new Size(730, 0x15);
            this.splitContainerAdd3.SplitterDistance = 0x97;
            this.splitContainerAdd3.TabIndex = 0x1c;
            this.splitContainerAdd3.TabStop = false;
            this.txtAdd3.Dock = DockStyle.Fill;
            this.txtAdd3.Location = new Point(0, 0);
            this.txtAdd3.MaxLength = 0x23;
            this.txtAdd3.Name = StringDecoder.Decode("");
            this.txtAdd3.Size = new Size(0x23f, 20);
            this.txtAdd3.TabIndex = 11;
            this.splitContainerCity.Dock = DockStyle.Top;
            this.splitContainerCity.Location = new Point(0, 0xa5);
            this.splitContainerCity.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAEMAaQB0AHkA");
            this.splitContainerCity.Panel1.Controls.Add(this.lblCity);
            this.splitContainerCity.Panel1.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.splitContainerCity.Panel2.Controls.Add(this.lblPostCode);
            this.splitContainerCity.Panel2.Controls.Add(this.txtPostCode);
            this.splitContainerCity.Panel2.Controls.Add(this.txtCity);
            this.splitContainerCity.Size = new Size(730, 0x15);
            this.splitContainerCity.SplitterDistance = 0x97;
            this.splitContainerCity.TabIndex = 0x1b;
            this.splitContainerCity.TabStop = false;
            this.lblCity.AutoSize = true;
            this.lblCity.Dock = DockStyle.Fill;
            this.lblCity.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.75f);
            this.lblCity.Location = new Point(0, 0);
            this.lblCity.Name = StringDecoder.Decode("");
            this.lblCity.Size = new Size(0x22, 15);
            this.lblCity.TabIndex = 0;
            this.lblCity.Text = StringDecoder.Decode("");
            this.lblPostCode.AutoSize = true;
            this.lblPostCode.Dock = DockStyle.Right;
            this.lblPostCode.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblPostCode.Location = new Point(0x19d, 0);
            this.lblPostCode.Name = StringDecoder.Decode("");
            this.lblPostCode.Size = new Size(0x3b, 13);
            this.lblPostCode.TabIndex = 0x13;
            this.lblPostCode.Text = StringDecoder.Decode("");
            this.txtPostCode.Dock = DockStyle.Right;
            this.txtPostCode.Location = new Point(0x1d8, 0);
            this.txtPostCode.MaxLength = 6;
            this.txtPostCode.Name = StringDecoder.Decode("dAB4AHQAUABvAHMAdABDAG8AZABlAA==");
            this.txtPostCode.ShortcutsEnabled = false;
            this.txtPostCode.Size = new Size(0x67, 20);
            this.txtPostCode.TabIndex = 9;
            this.txtPostCode.KeyPress += new KeyPressEventHandler(this.txtPostCode_KeyPress);
            this.txtCity.Dock = DockStyle.Left;
            this.txtCity.Location = new Point(0, 0);
            this.txtCity.MaxLength = 13;
            this.txtCity.Name = StringDecoder.Decode("dAB4AHQAQwBpAHQAeQA=");
            this.txtCity.Size = new Size(0xd5, 20);
            this.txtCity.TabIndex = 10;
            this.splitContainerState.Dock = DockStyle.Top;
            this.splitContainerState.Location = new Point(0, 190);
            this.splitContainerState.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAFMAdABhAHQAZQA=");
            this.splitContainerState.Panel1.Controls.Add(this.lblCountry);
            this.splitContainerState.Panel1.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.splitContainerState.Panel2.Controls.Add(this.cboCountry);
            this.splitContainerState.Size = new Size(730, 0x15);
            this.splitContainerState.SplitterDistance = 0x97;
            this.splitContainerState.TabIndex = 0x1a;
            this.splitContainerState.TabStop = false;
            this.lblCountry.AutoSize = true;
            this.lblCountry.Dock = DockStyle.Fill;
            this.lblCountry.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblCountry.Location = new Point(0, 0);
            this.lblCountry.Name = StringDecoder.Decode("");
            this.lblCountry.Size = new Size(50, 13);
            this.lblCountry.TabIndex = 0;
            this.lblCountry.Text = StringDecoder.Decode("");
            this.cboCountry.Dock = DockStyle.Left;
            this.cboCountry.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCountry.FormattingEnabled = true;
            this.cboCountry.Location = new Point(0, 0);
            this.cboCountry.Name = StringDecoder.Decode("YwBiAG8AQwBvAHUAbgB0AHIAeQA=");
            this.cboCountry.Size = new Size(0xa9, 0x15);
            this.cboCountry.TabIndex = 7;
            this.cboCountry.SelectedIndexChanged += new EventHandler(this.cboCountry_SelectedIndexChanged);
            this.lblState.AutoSize = true;
            this.lblState.Dock = DockStyle.Fill;
            this.lblState.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblState.Location = new Point(0, 0);
            this.lblState.Name = StringDecoder.Decode("");
            this.lblState.Size = new Size(0x27, 13);
            this.lblState.TabIndex = 0;
            this.lblState.Text = StringDecoder.Decode("");
            this.cboState.Dock = DockStyle.Left;
            this.cboState.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboState.FormattingEnabled = true;
            this.cboState.Location = new Point(0, 0);
            this.cboState.Name = StringDecoder.Decode("YwBiAG8AUwB0AGEAdABlAA==");
            this.cboState.Size = new Size(0xa9, 0x15);
            this.cboState.TabIndex = 8;
            this.splitContainerCountry.Dock = DockStyle.Top;
            this.splitContainerCountry.Location = new Point(0, 0xd7);
            this.splitContainerCountry.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAEMAbwB1AG4AdAByAHkA");
            this.splitContainerCountry.Panel1.Controls.Add(this.lblState);
            this.splitContainerCountry.Panel2.Controls.Add(this.cboState);
            this.splitContainerCountry.Size = new Size(730, 0x15);
            this.splitContainerCountry.SplitterDistance = 0x97;
            this.splitContainerCountry.TabIndex = 0x19;
            this.splitContainerCountry.TabStop = false;
            this.pnlSpacerState.Dock = DockStyle.Top;
            this.pnlSpacerState.Location = new Point(0, 0xec);
            this.pnlSpacerState.Name = StringDecoder.Decode("");
            this.pnlSpacerState.Size = new Size(730, 10);
            this.pnlSpacerState.TabIndex = 0x18;
            this.splitContainerEmail.Dock = DockStyle.Top;
            this.splitContainerEmail.Location = new Point(0, 340);
            this.splitContainerEmail.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAEUAbQBhAGkAbAA=");
            this.splitContainerEmail.Panel1.Controls.Add(this.lblEmail);
            this.splitContainerEmail.Panel2.Controls.Add(this.txtEmail);
            this.splitContainerEmail.Size = new Size(730, 0x15);
            this.splitContainerEmail.SplitterDistance = 0x97;
            this.splitContainerEmail.TabIndex = 0x15;
            this.splitContainerEmail.TabStop = false;
            this.lblEmail.AutoSize = true;
            this.lblEmail.Dock = DockStyle.Fill;
            this.lblEmail.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblEmail.Location = new Point(0, 0);
            this.lblEmail.Name = StringDecoder.Decode("");
            this.lblEmail.Size = new Size(0x27, 13);
            this.lblEmail.TabIndex = 0;
            this.lblEmail.Text = StringDecoder.Decode("");
            this.txtEmail.Dock = DockStyle.Fill;
            this.txtEmail.Location = new Point(0, 0);
            this.txtEmail.MaxLength = 0x20;
            this.txtEmail.Name = StringDecoder.Decode("dAB4AHQARQBtAGEAaQBsAA==");
            this.txtEmail.Size = new Size(0x23f, 20);
            this.txtEmail.TabIndex = 4;
            this.lblContactPerson.AutoSize = true;
            this.lblContactPerson.Dock = DockStyle.Fill;
            this.lblContactPerson.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblContactPerson.Location = new Point(0, 0);
            this.lblContactPerson.Name = StringDecoder.Decode("");
            this.lblContactPerson.Size = new Size(0x60, 13);
            this.lblContactPerson.TabIndex = 0;
            this.lblContactPerson.Text = StringDecoder.Decode("QwBvAG4AdABhAGMAdAAgAFAAZQByAHMAbwBuACAAMQAgACoA");
            this.txtContactPerson.Dock = DockStyle.Left;
            this.txtContactPerson.Location = new Point(0x3f, 0);
            this.txtContactPerson.MaxLength = 0x20;
            this.txtContactPerson.Name = StringDecoder.Decode("dAB4AHQAQwBvAG4AdABhAGMAdABQAGUAcgBzAG8AbgA=");
            this.txtContactPerson.Size = new Size(0xfd, 20);
            this.txtContactPerson.TabIndex = 0x17;
            this.pnlSpacerPurchase.Dock = DockStyle.Top;
            this.pnlSpacerPurchase.Location = new Point(0, 0x1b2);
            this.pnlSpacerPurchase.Name = StringDecoder.Decode("");
            this.pnlSpacerPurchase.Size = new Size(730, 5);
            this.pnlSpacerPurchase.TabIndex = 0x13;
            this.splitContainerPurchaseFrom.Dock = DockStyle.Top;
            this.splitContainerPurchaseFrom.Location = new Point(0, 0x1b7);
            this.splitContainerPurchaseFrom.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByAFAAdQByAGMAaABhAHMAZQBGAHIAbwBtAA==");
            this.splitContainerPurchaseFrom.Panel1.Controls.Add(this.lblPurchaseFrom);
            this.splitContainerPurchaseFrom.Panel2.Controls.Add(this.txtPurchaseFromPartner);
            this.splitContainerPurchaseFrom.Size = new Size(730, 0x15);
            this.splitContainerPurchaseFrom.SplitterDistance = 0x97;
            this.splitContainerPurchaseFrom.TabIndex = 0x12;
            this.splitContainerPurchaseFrom.TabStop = false;
            this.lblPurchaseFrom.AutoSize = true;
            this.lblPurchaseFrom.Dock = DockStyle.Fill;
            this.lblPurchaseFrom.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblPurchaseFrom.Location = new Point(0, 0);
            this.lblPurchaseFrom.Name = StringDecoder.Decode("");
            this.lblPurchaseFrom.Size = new Size(0x58, 13);
            this.lblPurchaseFrom.TabIndex = 0;
            this.lblPurchaseFrom.Text = StringDecoder.Decode("UAB1AHIAYwBoAGEAcwBlAGQAIABmAHIAbwBtACAAKgA=");
            this.txtPurchaseFromPartner.Dock = DockStyle.Fill;
            this.txtPurchaseFromPartner.Location = new Point(0, 0);
            this.txtPurchaseFromPartner.MaxLength = 30;
            this.txtPurchaseFromPartner.Name = StringDecoder.Decode("dAB4AHQAUAB1AHIAYwBoAGEAcwBlAEYAcgBvAG0AUABhAHIAdABuAGUAcgA=");
            this.txtPurchaseFromPartner.Size = new Size(0x23f, 20);
            this.txtPurchaseFromPartner.TabIndex = 0x16;
            this.pnlSpacerBottom.Dock = DockStyle.Top;
            this.pnlSpacerBottom.Location = new Point(0, 460);
            this.pnlSpacerBottom.Name = StringDecoder.Decode("");
            this.pnlSpacerBottom.Size = new Size(730, 6);
            this.pnlSpacerBottom.TabIndex = 0x11;
            this.pnlSpacerName.Dock = DockStyle.Top;
            this.pnlSpacerName.Location = new Point(0, 0x3d);
            this.pnlSpacerName.Name = StringDecoder.Decode("");
            this.pnlSpacerName.Size = new Size(730, 4);
            this.pnlSpacerName.TabIndex = 0x23;
            this.pnlSpacerRegistration.Dock = DockStyle.Top;
            this.pnlSpacerRegistration.Location = new Point(0, 0x56);
            this.pnlSpacerRegistration.Name = StringDecoder.Decode("");
            this.pnlSpacerRegistration.Size = new Size(730, 4);
            this.pnlSpacerRegistration.TabIndex = 0x24;
            this.pnlSpacerAdd1.Dock = DockStyle.Top;
            this.pnlSpacerAdd1.Location = new Point(0, 0x6f);
            this.pnlSpacerAdd1.Name = StringDecoder.Decode("");
            this.pnlSpacerAdd1.Size = new Size(730, 4);
            this.pnlSpacerAdd1.TabIndex = 0x25;
            this.pnlSpacerAdd2.Dock = DockStyle.Top;
            this.pnlSpacerAdd2.Location = new Point(0, 0x88);
            this.pnlSpacerAdd2.Name = StringDecoder.Decode("");
            this.pnlSpacerAdd2.Size = new Size(730, 4);
            this.pnlSpacerAdd2.TabIndex = 0x26;
            this.pnlSpacerAdd3.Dock = DockStyle.Top;
            this.pnlSpacerAdd3.Location = new Point(0, 0xa1);
            this.pnlSpacerAdd3.Name = StringDecoder.Decode("");
            this.pnlSpacerAdd3.Size = new Size(730, 4);
            this.pnlSpacerAdd3.TabIndex = 0x27;
            this.pnlSpacerCity.Dock = DockStyle.Top;
            this.pnlSpacerCity.Location = new Point(0, 0xba);
            this.pnlSpacerCity.Name = StringDecoder.Decode("");
            this.pnlSpacerCity.Size = new Size(730, 4);
            this.pnlSpacerCity.TabIndex = 40;
            this.pnlSpacerCountry.Dock = DockStyle.Top;
            this.pnlSpacerCountry.Location = new Point(0, 0xd3);
            this.pnlSpacerCountry.Name = StringDecoder.Decode("");
            this.pnlSpacerCountry.Size = new Size(730, 4);
            this.pnlSpacerCountry.TabIndex = 0x29;
            this.pnlSpacerContact.Dock = DockStyle.Top;
            this.pnlSpacerContact.Location = new Point(0, 0xf6);
            this.pnlSpacerContact.Name = StringDecoder.Decode("");
            this.pnlSpacerContact.Size = new Size(730, 4);
            this.pnlSpacerContact.TabIndex = 0x2b;
            this.pnlSpacerWebsite.Dock = DockStyle.Top;
            this.pnlSpacerWebsite.Location = new Point(0, 0x1ae);
            this.pnlSpacerWebsite.Name = StringDecoder.Decode("");
            this.pnlSpacerWebsite.Size = new Size(730, 4);
            this.pnlSpacerWebsite.TabIndex = 0x2c;
            this.splitContainerLicenseEdition.Dock = DockStyle.Top;
            this.splitContainerLicenseEdition.Location = new Point(0, 0x1e7);
            this.splitContainerLicenseEdition.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByADEA");
            this.splitContainerLicenseEdition.Panel1.Controls.Add(this.lblLicenseEdition);
            this.splitContainerLicenseEdition.Panel2.Controls.Add(this.cboLicenseEdition);
            this.splitContainerLicenseEdition.Size = new Size(730, 0x1b);
            this.splitContainerLicenseEdition.SplitterDistance = 0x97;
            this.splitContainerLicenseEdition.TabIndex = 0x2d;
            this.splitContainerLicenseEdition.TabStop = false;
            this.lblLicenseEdition.AutoSize = true;
            this.lblLicenseEdition.Dock = DockStyle.Fill;
            this.lblLicenseEdition.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblLicenseEdition.Location = new Point(0, 0);
            this.lblLicenseEdition.Name = StringDecoder.Decode("");
            this.lblLicenseEdition.Size = new Size(0x4f, 13);
            this.lblLicenseEdition.TabIndex = 0;
            this.lblLicenseEdition.Text = StringDecoder.Decode("TABpAGMAZQBuAHMAZQAgAEUAZABpAHQAaQBvAG4A");
            this.cboLicenseEdition.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboLicenseEdition.FormattingEnabled = true;
            this.cboLicenseEdition.Location = new Point(0, 0);
            this.cboLicenseEdition.Name = StringDecoder.Decode("YwBiAG8ATABpAGMAZQBuAHMAZQBFAGQAaQB0AGkAbwBuAA==");
            this.cboLicenseEdition.Size = new Size(0x85, 0x15);
            this.cboLicenseEdition.TabIndex = 0x15;
            this.lblMobile.AutoSize = true;
            this.lblMobile.Dock = DockStyle.Right;
            this.lblMobile.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblMobile.Location = new Point(0x1a3, 0);
            this.lblMobile.Name = StringDecoder.Decode("");
            this.lblMobile.Size = new Size(0x37, 13);
            this.lblMobile.TabIndex = 0;
            this.lblMobile.Text = StringDecoder.Decode("TQBvAGIAaQBsAGUAIABOAG8A");
            this.txtMobile.Dock = DockStyle.Right;
            this.txtMobile.Location = new Point(0x1da, 0);
            this.txtMobile.Mask = StringDecoder.Decode("KAA5ADkAOQApACAAMAAwADAAMAAwADAAMAA=");
            this.txtMobile.Name = StringDecoder.Decode("dAB4AHQATQBvAGIAaQBsAGUA");
            this.txtMobile.Size = new Size(0x67, 20);
            this.txtMobile.TabIndex = 0x41;
            this.splitContainerFax.Dock = DockStyle.Top;
            this.splitContainerFax.Location = new Point(0, 0x13f);
            this.splitContainerFax.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByADQA");
            this.splitContainerFax.Panel1.Controls.Add(this.lblFax);
            this.splitContainerFax.Panel2.Controls.Add(this.lblFax2);
            this.splitContainerFax.Panel2.Controls.Add(this.txtFax2);
            this.splitContainerFax.Panel2.Controls.Add(this.txtFax);
            this.splitContainerFax.Size = new Size(730, 0x15);
            this.splitContainerFax.SplitterDistance = 0x95;
            this.splitContainerFax.TabIndex = 60;
            this.splitContainerFax.TabStop = false;
            this.lblFax.AutoSize = true;
            this.lblFax.Dock = DockStyle.Fill;
            this.lblFax.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblFax.Location = new Point(0, 0);
            this.lblFax.Name = StringDecoder.Decode("");
            this.lblFax.Size = new Size(0x39, 13);
            this.lblFax.TabIndex = 0;
            this.lblFax.Text = StringDecoder.Decode("");
            this.lblFax2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblFax2.AutoSize = true;
            this.lblFax2.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblFax2.Location = new Point(240, 3);
            this.lblFax2.Name = StringDecoder.Decode("");
            this.lblFax2.Size = new Size(50, 13);
            this.lblFax2.TabIndex = 0x44;
            this.lblFax2.Text = StringDecoder.Decode("");
            this.txtFax2.Location = new Point(0x129, 0);
            this.txtFax2.Mask = StringDecoder.Decode("KAA5ADkAOQApACAAMAAwADAAMAAwADAAMAAwAA==");
            this.txtFax2.Name = StringDecoder.Decode("");
            this.txtFax2.Size = new Size(0x55, 20);
            this.txtFax2.TabIndex = 0x44;
            this.txtFax.Dock = DockStyle.Left;
            this.txtFax.Location = new Point(0, 0);
            this.txtFax.Mask = StringDecoder.Decode("KAA5ADkAOQApACAAMAAwADAAMAAwADAAMAAwAA==");
            this.txtFax.Name = StringDecoder.Decode("");
            this.txtFax.Size = new Size(0x58, 20);
            this.txtFax.TabIndex = 0x42;
            this.splitContainerTel.Dock = DockStyle.Top;
            this.splitContainerTel.Location = new Point(0, 0x12a);
            this.splitContainerTel.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByADIA");
            this.splitContainerTel.Panel1.Controls.Add(this.lblTel1);
            this.splitContainerTel.Panel2.Controls.Add(this.txtContactNoExt2);
            this.splitContainerTel.Panel2.Controls.Add(this.lblTel2);
            this.splitContainerTel.Panel2.Controls.Add(this.lblExt2);
            this.splitContainerTel.Panel2.Controls.Add(this.txtContactNo2);
            this.splitContainerTel.Panel2.Controls.Add(this.txtContactNoExt);
            this.splitContainerTel.Panel2.Controls.Add(this.lblExt);
            this.splitContainerTel.Panel2.Controls.Add(this.txtContactNo);
            this.splitContainerTel.Size = new Size(730, 0x15);
            this.splitContainerTel.SplitterDistance = 0x95;
            this.splitContainerTel.TabIndex = 0x3b;
            this.splitContainerTel.TabStop = false;
            this.lblTel1.AutoSize = true;
            this.lblTel1.Dock = DockStyle.Fill;
            this.lblTel1.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblTel1.Location = new Point(0, 0);
            this.lblTel1.Name = StringDecoder.Decode("");
            this.lblTel1.Size = new Size(0x37, 13);
            this.lblTel1.TabIndex = 0;
            this.lblTel1.Text = StringDecoder.Decode("VABlAGwAIABOAG8AIAAxACAAKgA=");
            this.txtContactNoExt2.Location = new Point(0x195, 0);
            this.txtContactNoExt2.Mask = StringDecoder.Decode("");
            this.txtContactNoExt2.Name = StringDecoder.Decode("dAB4AHQAQwBvAG4AdABhAGMAdABOAG8ARQB4AHQAMgA=");
            this.txtContactNoExt2.Size = new Size(0x2d, 20);
            this.txtContactNoExt2.TabIndex = 0x44;
            this.lblTel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblTel2.AutoSize = true;
            this.lblTel2.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblTel2.Location = new Point(240, 0);
            this.lblTel2.Name = StringDecoder.Decode("");
            this.lblTel2.Size = new Size(0x30, 13);
            this.lblTel2.TabIndex = 0x43;
            this.lblTel2.Text = StringDecoder.Decode("VABlAGwAIABOAG8AIAAyAA==");
            this.lblExt2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblExt2.AutoSize = true;
            this.lblExt2.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblExt2.Location = new Point(0x180, 1);
            this.lblExt2.Name = StringDecoder.Decode("");
            this.lblExt2.Size = new Size(0x16, 13);
            this.lblExt2.TabIndex = 0x43;
            this.lblExt2.Text = StringDecoder.Decode("RQB4AHQA");
            this.txtContactNo2.Location = new Point(0x126, -1);
            this.txtContactNo2.Mask = StringDecoder.Decode("KAA5ADkAOQApACAAMAAwADAAMAAwADAAMAAwAA==");
            this.txtContactNo2.Name = StringDecoder.Decode("");
            this.txtContactNo2.Size = new Size(0x58, 20);
            this.txtContactNo2.TabIndex = 0x43;
            this.txtContactNoExt.Location = new Point(0x74, -1);
            this.txtContactNoExt.Mask = StringDecoder.Decode("");
            this.txtContactNoExt.Name = StringDecoder.Decode("dAB4AHQAQwBvAG4AdABhAGMAdABOAG8ARQB4AHQA");
            this.txtContactNoExt.Size = new Size(0x2d, 20);
            this.txtContactNoExt.TabIndex = 0x41;
            this.lblExt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblExt.AutoSize = true;
            this.lblExt.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblExt.Location = new Point(0x5e, 2);
            this.lblExt.Name = StringDecoder.Decode("");
            this.lblExt.Size = new Size(0x16, 13);
            this.lblExt.TabIndex = 0x40;
            this.lblExt.Text = StringDecoder.Decode("RQB4AHQA");
            this.txtContactNo.Dock = DockStyle.Left;
            this.txtContactNo.Location = new Point(0, 0);
            this.txtContactNo.Mask = StringDecoder.Decode("KAA5ADkAOQApACAAMAAwADAAMAAwADAAMAAwAA==");
            this.txtContactNo.Name = StringDecoder.Decode("dAB4AHQAQwBvAG4AdABhAGMAdABOAG8A");
            this.txtContactNo.Size = new Size(0x58, 20);
            this.txtContactNo.TabIndex = 0x40;
            this.splitContainerContactPerson.Dock = DockStyle.Top;
            this.splitContainerContactPerson.Location = new Point(0, 250);
            this.splitContainerContactPerson.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByADMA");
            this.splitContainerContactPerson.Panel1.Controls.Add(this.lblContactPerson);
            this.splitContainerContactPerson.Panel2.Controls.Add(this.lblMobile);
            this.splitContainerContactPerson.Panel2.Controls.Add(this.txtMobile);
            this.splitContainerContactPerson.Panel2.Controls.Add(this.txtContactPerson);
            this.splitContainerContactPerson.Panel2.Controls.Add(this.cboSalutation);
            this.splitContainerContactPerson.Size = new Size(730, 0x18);
            this.splitContainerContactPerson.SplitterDistance = 0x95;
            this.splitContainerContactPerson.TabIndex = 0x3a;
            this.splitContainerContactPerson.TabStop = false;
            this.cboSalutation.Dock = DockStyle.Left;
            this.cboSalutation.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboSalutation.FormattingEnabled = true;
            this.cboSalutation.Location = new Point(0, 0);
            this.cboSalutation.Name = StringDecoder.Decode("YwBiAG8AUwBhAGwAdQB0AGEAdABpAG8AbgA=");
            this.cboSalutation.Size = new Size(0x3f, 0x15);
            this.cboSalutation.TabIndex = 0x15;
            this.splitContainerBusiness.Dock = DockStyle.Top;
            this.splitContainerBusiness.Location = new Point(0, 0x17e);
            this.splitContainerBusiness.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByADYA");
            this.splitContainerBusiness.Panel1.Controls.Add(this.lblBusiness);
            this.splitContainerBusiness.Panel2.Controls.Add(this.uxOtherBusiness);
            this.splitContainerBusiness.Panel2.Controls.Add(this.cboBusiness);
            this.splitContainerBusiness.Panel2.Padding = new Padding(3, 3, 0, 0);
            this.splitContainerBusiness.Size = new Size(730, 0x1b);
            this.splitContainerBusiness.SplitterDistance = 0x95;
            this.splitContainerBusiness.TabIndex = 0x3e;
            this.splitContainerBusiness.TabStop = false;
            this.lblBusiness.AutoSize = true;
            this.lblBusiness.Dock = DockStyle.Fill;
            this.lblBusiness.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblBusiness.Location = new Point(0, 0);
            this.lblBusiness.Name = StringDecoder.Decode("");
            this.lblBusiness.Size = new Size(0x67, 13);
            this.lblBusiness.TabIndex = 0;
            this.lblBusiness.Text = StringDecoder.Decode("TgBhAHQAdQByAGUAIABvAGYAIABCAHUAcwBpAG4AZQBzAHMAIAAqAA==");
            this.uxOtherBusiness.Dock = DockStyle.Fill;
            this.uxOtherBusiness.Enabled = false;
            this.uxOtherBusiness.Location = new Point(0xda, 3);
            this.uxOtherBusiness.Name = StringDecoder.Decode("dQB4AE8AdABoAGUAcgBCAHUAcwBpAG4AZQBzAHMA");
            this.uxOtherBusiness.Size = new Size(0x167, 20);
            this.uxOtherBusiness.TabIndex = 0x40;
            this.cboBusiness.Dock = DockStyle.Left;
            this.cboBusiness.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboBusiness.FormattingEnabled = true;
            this.cboBusiness.Location = new Point(3, 3);
            this.cboBusiness.Margin = new Padding(6, 6, 3, 3);
            this.cboBusiness.Name = StringDecoder.Decode("YwBiAG8AQgB1AHMAaQBuAGUAcwBzAA==");
            this.cboBusiness.Size = new Size(0xd7, 0x15);
            this.cboBusiness.Sorted = true;
            this.cboBusiness.TabIndex = 0x15;
            this.cboBusiness.SelectedIndexChanged += new EventHandler(this.cboBusiness_SelectedIndexChanged);
            this.splitContainerWebsite.Dock = DockStyle.Top;
            this.splitContainerWebsite.Location = new Point(0, 0x199);
            this.splitContainerWebsite.Name = StringDecoder.Decode("");
            this.splitContainerWebsite.Panel1.Controls.Add(this.lblWebsite);
            this.splitContainerWebsite.Panel2.Controls.Add(this.uxWebsite);
            this.splitContainerWebsite.Size = new Size(730, 0x15);
            this.splitContainerWebsite.SplitterDistance = 0x97;
            this.splitContainerWebsite.TabIndex = 0x3f;
            this.splitContainerWebsite.TabStop = false;
            this.lblWebsite.AutoSize = true;
            this.lblWebsite.Dock = DockStyle.Fill;
            this.lblWebsite.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblWebsite.Location = new Point(0, 0);
            this.lblWebsite.Name = StringDecoder.Decode("");
            this.lblWebsite.Size = new Size(0x2e, 13);
            this.lblWebsite.TabIndex = 0;
            this.lblWebsite.Text = StringDecoder.Decode("");
            this.uxWebsite.Dock = DockStyle.Fill;
            this.uxWebsite.Location = new Point(0, 0);
            this.uxWebsite.MaxLength = 0x19;
            this.uxWebsite.Name = StringDecoder.Decode("dQB4AFcAZQBiAHMAaQB0AGUA");
            this.uxWebsite.Size = new Size(0x23f, 20);
            this.uxWebsite.TabIndex = 0x16;
            this.splitContainerPurchaseFromAssociate.Dock = DockStyle.Top;
            this.splitContainerPurchaseFromAssociate.Location = new Point(0, 0x1d2);
            this.splitContainerPurchaseFromAssociate.Name = StringDecoder.Decode("");
            this.splitContainerPurchaseFromAssociate.Panel1.Controls.Add(this.lblPurchaseFromAssociate);
            this.splitContainerPurchaseFromAssociate.Panel2.Controls.Add(this.txtPurchaseFromAssociate);
            this.splitContainerPurchaseFromAssociate.Size = new Size(730, 0x15);
            this.splitContainerPurchaseFromAssociate.SplitterDistance = 0x97;
            this.splitContainerPurchaseFromAssociate.TabIndex = 0x40;
            this.splitContainerPurchaseFromAssociate.TabStop = false;
            this.splitContainerPurchaseFromAssociate.Visible = false;
            this.lblPurchaseFromAssociate.AutoSize = true;
            this.lblPurchaseFromAssociate.Dock = DockStyle.Fill;
            this.lblPurchaseFromAssociate.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblPurchaseFromAssociate.Location = new Point(0, 0);
            this.lblPurchaseFromAssociate.Name = StringDecoder.Decode("");
            this.lblPurchaseFromAssociate.Size = new Size(0x81, 13);
            this.lblPurchaseFromAssociate.TabIndex = 0;
            this.lblPurchaseFromAssociate.Text = StringDecoder.Decode("UAB1AHIAYwBoAGEAcwBlAHMAIABmAHIAbwBtACAAQQBzAHMAbwBjAGkAYQB0AGUA");
            this.txtPurchaseFromAssociate.Dock = DockStyle.Fill;
            this.txtPurchaseFromAssociate.Location = new Point(0, 0);
            this.txtPurchaseFromAssociate.MaxLength = 30;
            this.txtPurchaseFromAssociate.Name = StringDecoder.Decode("dAB4AHQAUAB1AHIAYwBoAGEAcwBlAEYAcgBvAG0AQQBzAHMAbwBjAGkAYQB0AGUA");
            this.txtPurchaseFromAssociate.Size = new Size(0x23f, 20);
            this.txtPurchaseFromAssociate.TabIndex = 0x16;
            this.splitContainerContactPerson2.Dock = DockStyle.Top;
            this.splitContainerContactPerson2.Location = new Point(0, 0x112);
            this.splitContainerContactPerson2.Name = StringDecoder.Decode("");
            this.splitContainerContactPerson2.Panel1.Controls.Add(this.lblContactPerson2);
            this.splitContainerContactPerson2.Panel2.Controls.Add(this.lblMobile2);
            this.splitContainerContactPerson2.Panel2.Controls.Add(this.txtMobile2);
            this.splitContainerContactPerson2.Panel2.Controls.Add(this.txtContactPerson2);
            this.splitContainerContactPerson2.Panel2.Controls.Add(this.cboSalutation2);
            this.splitContainerContactPerson2.Size = new Size(730, 0x18);
            this.splitContainerContactPerson2.SplitterDistance = 0x95;
            this.splitContainerContactPerson2.TabIndex = 0x42;
            this.splitContainerContactPerson2.TabStop = false;
            this.lblContactPerson2.AutoSize = true;
            this.lblContactPerson2.Dock = DockStyle.Fill;
            this.lblContactPerson2.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblContactPerson2.Location = new Point(0, 0);
            this.lblContactPerson2.Name = StringDecoder.Decode("");
            this.lblContactPerson2.Size = new Size(0x59, 13);
            this.lblContactPerson2.TabIndex = 0;
            this.lblContactPerson2.Text = StringDecoder.Decode("QwBvAG4AdABhAGMAdAAgAFAAZQByAHMAbwBuACAAMgA=");
            this.lblMobile2.AutoSize = true;
            this.lblMobile2.Dock = DockStyle.Right;
            this.lblMobile2.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblMobile2.Location = new Point(0x1a3, 0);
            this.lblMobile2.Name = StringDecoder.Decode("");
            this.lblMobile2.Size = new Size(0x37, 13);
            this.lblMobile2.TabIndex = 0;
            this.lblMobile2.Text = StringDecoder.Decode("TQBvAGIAaQBsAGUAIABOAG8A");
            this.txtMobile2.Dock = DockStyle.Right;
            this.txtMobile2.Location = new Point(0x1da, 0);
            this.txtMobile2.Mask = StringDecoder.Decode("KAA5ADkAOQApACAAMAAwADAAMAAwADAAMAA=");
            this.txtMobile2.Name = StringDecoder.Decode("");
            this.txtMobile2.Size = new Size(0x67, 20);
            this.txtMobile2.TabIndex = 0x41;
            this.txtContactPerson2.Dock = DockStyle.Left;
            this.txtContactPerson2.Location = new Point(0x3f, 0);
            this.txtContactPerson2.MaxLength = 0x20;
            this.txtContactPerson2.Name = StringDecoder.Decode("dAB4AHQAQwBvAG4AdABhAGMAdABQAGUAcgBzAG8AbgAyAA==");
            this.txtContactPerson2.Size = new Size(0xfd, 20);
            this.txtContactPerson2.TabIndex = 0x17;
            this.cboSalutation2.Dock = DockStyle.Left;
            this.cboSalutation2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboSalutation2.FormattingEnabled = true;
            this.cboSalutation2.Location = new Point(0, 0);
            this.cboSalutation2.Name = StringDecoder.Decode("YwBiAG8AUwBhAGwAdQB0AGEAdABpAG8AbgAyAA==");
            this.cboSalutation2.Size = new Size(0x3f, 0x15);
            this.cboSalutation2.TabIndex = 0x15;
            this.splitContainerEmail2.Dock = DockStyle.Top;
            this.splitContainerEmail2.Location = new Point(0, 0x169);
            this.splitContainerEmail2.Name = StringDecoder.Decode("cwBwAGwAaQB0AEMAbwBuAHQAYQBpAG4AZQByADUA");
            this.splitContainerEmail2.Panel1.Controls.Add(this.lblEmail2);
            this.splitContainerEmail2.Panel2.Controls.Add(this.txtEmail2);
            this.splitContainerEmail2.Size = new Size(730, 0x15);
            this.splitContainerEmail2.SplitterDistance = 0x97;
            this.splitContainerEmail2.TabIndex = 0x43;
            this.splitContainerEmail2.TabStop = false;
            this.lblEmail2.AutoSize = true;
            this.lblEmail2.Dock = DockStyle.Fill;
            this.lblEmail2.Font = new Font(StringDecoder.Decode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25f);
            this.lblEmail2.Location = new Point(0, 0);
            this.lblEmail2.Name = StringDecoder.Decode("");
            this.lblEmail2.Size = new Size(0x29, 13);
            this.lblEmail2.TabIndex = 0;
            this.lblEmail2.Text = StringDecoder.Decode("");
            this.txtEmail2.Dock = DockStyle.Fill;
            this.txtEmail2.Location = new Point(0, 0);
            this.txtEmail2.MaxLength = 0x20;
            this.txtEmail2.Name = StringDecoder.Decode("dAB4AHQARQBtAGEAaQBsADIA");
            this.txtEmail2.Size = new Size(0x23f, 20);
            this.txtEmail2.TabIndex = 4;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.splitContainerLicenseEdition);
            base.Controls.Add(this.splitContainerPurchaseFromAssociate);
            base.Controls.Add(this.pnlSpacerBottom);
            base.Controls.Add(this.splitContainerPurchaseFrom);
            base.Controls.Add(this.pnlSpacerPurchase);
            base.Controls.Add(this.pnlSpacerWebsite);
            base.Controls.Add(this.splitContainerWebsite);
            base.Controls.Add(this.splitContainerBusiness);
            base.Controls.Add(this.splitContainerEmail2);
            base.Controls.Add(this.splitContainerEmail);
            base.Controls.Add(this.splitContainerFax);
            base.Controls.Add(this.splitContainerTel);
            base.Controls.Add(this.splitContainerContactPerson2);
            base.Controls.Add(this.splitContainerContactPerson);
            base.Controls.Add(this.pnlSpacerContact);
            base.Controls.Add(this.pnlSpacerState);
            base.Controls.Add(this.splitContainerCountry);
            base.Controls.Add(this.pnlSpacerCountry);
            base.Controls.Add(this.splitContainerState);
            base.Controls.Add(this.pnlSpacerCity);
            base.Controls.Add(this.splitContainerCity);
            base.Controls.Add(this.pnlSpacerAdd3);
            base.Controls.Add(this.splitContainerAdd3);
            base.Controls.Add(this.pnlSpacerAdd2);
            base.Controls.Add(this.splitContainerAdd2);
            base.Controls.Add(this.pnlSpacerAdd1);
            base.Controls.Add(this.splitContainerAdd1);
            base.Controls.Add(this.pnlSpacerRegistration);
            base.Controls.Add(this.splitContainerRegistration);
            base.Controls.Add(this.pnlSpacerName);
            base.Controls.Add(this.splitContainerName);
            base.Controls.Add(this.pnlHeaderSpacer);
            base.Controls.Add(this.pnlHeader);
            base.Name = StringDecoder.Decode("TABpAGMAZQBuAHMAZQBJAG4AZgBvAA==");
            base.Size = new Size(730, 0x263);
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.splitContainerName.Panel1.ResumeLayout(false);
            this.splitContainerName.Panel1.PerformLayout();
            this.splitContainerName.Panel2.ResumeLayout(false);
            this.splitContainerName.Panel2.PerformLayout();
            this.splitContainerName.ResumeLayout(false);
            this.splitContainerRegistration.Panel1.ResumeLayout(false);
            this.splitContainerRegistration.Panel1.PerformLayout();
            this.splitContainerRegistration.Panel2.ResumeLayout(false);
            this.splitContainerRegistration.Panel2.PerformLayout();
            this.splitContainerRegistration.ResumeLayout(false);
            this.splitContainerAdd1.Panel1.ResumeLayout(false);
            this.splitContainerAdd1.Panel1.PerformLayout();
            this.splitContainerAdd1.Panel2.ResumeLayout(false);
            this.splitContainerAdd1.Panel2.PerformLayout();
            this.splitContainerAdd1.ResumeLayout(false);
            this.splitContainerAdd2.Panel2.ResumeLayout(false);
            this.splitContainerAdd2.Panel2.PerformLayout();
            this.splitContainerAdd2.ResumeLayout(false);
            this.splitContainerAdd3.Panel2.ResumeLayout(false);
            this.splitContainerAdd3.Panel2.PerformLayout();
            this.splitContainerAdd3.ResumeLayout(false);
            this.splitContainerCity.Panel1.ResumeLayout(false);
            this.splitContainerCity.Panel1.PerformLayout();
            this.splitContainerCity.Panel2.ResumeLayout(false);
            this.splitContainerCity.Panel2.PerformLayout();
            this.splitContainerCity.ResumeLayout(false);
            this.splitContainerState.Panel1.ResumeLayout(false);
            this.splitContainerState.Panel1.PerformLayout();
            this.splitContainerState.Panel2.ResumeLayout(false);
            this.splitContainerState.ResumeLayout(false);
            this.splitContainerCountry.Panel1.ResumeLayout(false);
            this.splitContainerCountry.Panel1.PerformLayout();
            this.splitContainerCountry.Panel2.ResumeLayout(false);
            this.splitContainerCountry.ResumeLayout(false);
            this.splitContainerEmail.Panel1.ResumeLayout(false);
            this.splitContainerEmail.Panel1.PerformLayout();
            this.splitContainerEmail.Panel2.ResumeLayout(false);
            this.splitContainerEmail.Panel2.PerformLayout();
            this.splitContainerEmail.ResumeLayout(false);
            this.splitContainerPurchaseFrom.Panel1.ResumeLayout(false);
            this.splitContainerPurchaseFrom.Panel1.PerformLayout();
            this.splitContainerPurchaseFrom.Panel2.ResumeLayout(false);
            this.splitContainerPurchaseFrom.Panel2.PerformLayout();
            this.splitContainerPurchaseFrom.ResumeLayout(false);
            this.splitContainerLicenseEdition.Panel1.ResumeLayout(false);
            this.splitContainerLicenseEdition.Panel1.PerformLayout();
            this.splitContainerLicenseEdition.Panel2.ResumeLayout(false);
            this.splitContainerLicenseEdition.ResumeLayout(false);
            this.splitContainerFax.Panel1.ResumeLayout(false);
            this.splitContainerFax.Panel1.PerformLayout();
            this.splitContainerFax.Panel2.ResumeLayout(false);
            this.splitContainerFax.Panel2.PerformLayout();
            this.splitContainerFax.ResumeLayout(false);
            this.splitContainerTel.Panel1.ResumeLayout(false);
            this.splitContainerTel.Panel1.PerformLayout();
            this.splitContainerTel.Panel2.ResumeLayout(false);
            this.splitContainerTel.Panel2.PerformLayout();
            this.splitContainerTel.ResumeLayout(false);
            this.splitContainerContactPerson.Panel1.ResumeLayout(false);
            this.splitContainerContactPerson.Panel1.PerformLayout();
            this.splitContainerContactPerson.Panel2.ResumeLayout(false);
            this.splitContainerContactPerson.Panel2.PerformLayout();
            this.splitContainerContactPerson.ResumeLayout(false);
            this.splitContainerBusiness.Panel1.ResumeLayout(false);
            this.splitContainerBusiness.Panel1.PerformLayout();
            this.splitContainerBusiness.Panel2.ResumeLayout(false);
            this.splitContainerBusiness.Panel2.PerformLayout();
            this.splitContainerBusiness.ResumeLayout(false);
            this.splitContainerWebsite.Panel1.ResumeLayout(false);
            this.splitContainerWebsite.Panel1.PerformLayout();
            this.splitContainerWebsite.Panel2.ResumeLayout(false);
            this.splitContainerWebsite.Panel2.PerformLayout();
            this.splitContainerWebsite.ResumeLayout(false);
            this.splitContainerPurchaseFromAssociate.Panel1.ResumeLayout(false);
            this.splitContainerPurchaseFromAssociate.Panel1.PerformLayout();
            this.splitContainerPurchaseFromAssociate.Panel2.ResumeLayout(false);
            this.splitContainerPurchaseFromAssociate.Panel2.PerformLayout();
            this.splitContainerPurchaseFromAssociate.ResumeLayout(false);
            this.splitContainerContactPerson2.Panel1.ResumeLayout(false);
            this.splitContainerContactPerson2.Panel1.PerformLayout();
            this.splitContainerContactPerson2.Panel2.ResumeLayout(false);
            this.splitContainerContactPerson2.Panel2.PerformLayout();
            this.splitContainerContactPerson2.ResumeLayout(false);
            this.splitContainerEmail2.Panel1.ResumeLayout(false);
            this.splitContainerEmail2.Panel1.PerformLayout();
            this.splitContainerEmail2.Panel2.ResumeLayout(false);
            this.splitContainerEmail2.Panel2.PerformLayout();
            this.splitContainerEmail2.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Walks every child of the node selected by xpath and builds a LookupItem from two
        /// attributes: the first read becomes Name, the second becomes Code. The item is routed by
        /// comparing comboBox.Name with the same encoded literals that InitializeComponent assigns
        /// to cboCountry, cboState, cboSalutation, cboSalutation2 and cboBusiness. A combo with any
        /// other name gets nothing.
        /// </summary>
        private void LoadLookup(string path, string xpath, ComboBox comboBox)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities or DTDs referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(path);
            // SelectSingleNode returns null when xpath matches nothing, and ChildNodes then throws
            // NullReferenceException; the caller checks only that the file exists. Each child must
            // be an element carrying both attributes, otherwise indexing Attributes or reading
            // Value throws.
            XmlNodeList nodes = doc.SelectSingleNode(xpath).ChildNodes;
            foreach (XmlNode node in nodes)
            {
                string name = node.Attributes[StringDecoder.Decode("bgBhAG0AZQA=")].Value;
                string code = node.Attributes[StringDecoder.Decode("")].Value;
                LookupItem item = new LookupItem();
                item.Code = code;
                item.Name = name;
                if (comboBox.Name == StringDecoder.Decode("YwBiAG8AQwBvAHUAbgB0AHIAeQA="))
                {
                    this.countries.Add(item);
                    comboBox.Items.Add(name);
                    // Country names also become the license edition choices; this is the only
                    // place in the class that fills cboLicenseEdition.
                    this.cboLicenseEdition.Items.Add(name);
                }
                else if (comboBox.Name == StringDecoder.Decode("YwBiAG8AUwB0AGEAdABlAA=="))
                {
                    // States go only into the cache, not into cboState's Items. Because this combo
                    // stays empty here, the selection block below is skipped for the state load.
                    this.states.Add(item);
                }
                else if (comboBox.Name == StringDecoder.Decode("YwBiAG8AUwBhAGwAdQB0AGEAdABpAG8AbgA="))
                {
                    this.salutations.Add(item);
                    comboBox.Items.Add(name);
                }
                else if (comboBox.Name == StringDecoder.Decode("YwBiAG8AUwBhAGwAdQB0AGEAdABpAG8AbgAyAA=="))
                {
                    this.salutations.Add(item);
                    comboBox.Items.Add(name);
                }
                else if (comboBox.Name == StringDecoder.Decode("YwBiAG8AQgB1AHMAaQBuAGUAcwBzAA=="))
                {
                    this.businessTypes.Add(item);
                    comboBox.Items.Add(name);
                }
            }
            // Setting cboLicenseEdition to index 0 requires it to hold items, and only the country
            // branch provides them. Setting cboCountry's index fires
            // cboCountry_SelectedIndexChanged, which needs the state cache already filled.
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
                this.cboLicenseEdition.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds the lookup file path from appPath, the executing assembly's name and two decoded
        /// fragments. When that file does not exist, nothing is loaded and every combo stays empty.
        /// </summary>
        public void SetAppPath(string path)
        {
            this.appPath = path;
            string configPath = (this.appPath + StringDecoder.Decode("XAA=")) + Assembly.GetExecutingAssembly().GetName().Name + StringDecoder.Decode("LgB4AG0AbAA=");
            if (File.Exists(configPath))
            {
                // States must load before countries. The country load selects its first item, and
                // the resulting SelectedIndexChanged filters the states that are already cached.
                this.LoadLookup(configPath, StringDecoder.Decode("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEwAaQBjAGUAbgBzAGUASQBuAGYAbwAvAHMAdABhAHQAZQA="), this.cboState);
                this.LoadLookup(configPath, StringDecoder.Decode("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEwAaQBjAGUAbgBzAGUASQBuAGYAbwAvAGMAbwB1AG4AdAByAHkA"), this.cboCountry);
                this.LoadLookup(configPath, StringDecoder.Decode("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEwAaQBjAGUAbgBzAGUASQBuAGYAbwAvAFMAYQBsAHUAdABhAHQAaQBvAG4A"), this.cboSalutation);
                // Both salutation combos read the same xpath, each getting its own copy of the
                // items.
                this.LoadLookup(configPath, StringDecoder.Decode("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEwAaQBjAGUAbgBzAGUASQBuAGYAbwAvAFMAYQBsAHUAdABhAHQAaQBvAG4A"), this.cboSalutation2);
                this.LoadLookup(configPath, StringDecoder.Decode("YwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAvAEwAaQBjAGUAbgBzAGUAQQBjAHQAaQB2AGEAdABpAG8AbgAuAFUASQAuAEwAaQBjAGUAbgBzAGUASQBuAGYAbwAvAEkAbgBkAHUAcwB0AHIAeQBUAHkAcABlAA=="), this.cboBusiness);
                // The extra entry is added after the business items. Because cboBusiness is
                // Sorted, it takes its alphabetical place rather than the last one.
                this.cboBusiness.Items.Add(otherBusinessItem);
            }
        }

        /// <summary>
        /// Copies every input into info through its setters. Most values are trimmed, but the
        /// second contact's fields, the associate purchase text and the free-text business type are
        /// passed exactly as typed.
        /// </summary>
        public void GetLicenseActInfoData(ref LicenseActInfo info, ref BRIRITOR.License.LicenseActivation.IProduct product)
        {
            info.SetCompanyName(this.txtName.Text.Trim());
            info.SetRegistrationNo(this.txtRegistration.Text.Trim());
            info.SetRegistrationOption(this.chkRegistration.Checked);
            info.SetAddress1(this.txtAdd1.Text.Trim());
            info.SetAddress2(this.txtAdd2.Text.Trim());
            info.SetAddress3(this.txtAdd3.Text.Trim());
            info.SetCity(this.txtCity.Text.Trim());
            info.SetPostCode(this.txtPostCode.Text.Trim());
            info.SetState(this.cboState.Text.Trim());
            info.SetCountry(this.cboCountry.Text.Trim());
            info.SetContactNo(this.txtContactNo.Text.Trim());
            info.SetContactNoExt(this.txtContactNoExt.Text.Trim());
            info.SetFax(this.txtFax.Text.Trim());
            info.SetMobile(this.txtMobile.Text.Trim());
            // uxOtherBusiness is enabled only while the extra entry is selected, so the free text
            // then replaces the combo text. For example, choosing the extra entry and typing
            // "Logistics" stores "Logistics" as the business type.
            if (!this.uxOtherBusiness.Enabled)
            {
                info.SetBusinessType(this.cboBusiness.Text.Trim());
            }
            else
            {
                info.SetBusinessType(this.uxOtherBusiness.Text);
            }
            info.SetWebsite(this.uxWebsite.Text.Trim());
            info.SetSalutation(this.cboSalutation.Text.Trim());
            info.SetPurchaseFromAssociate(this.txtPurchaseFromAssociate.Text);
            info.SetEmail(this.txtEmail.Text.Trim());
            info.SetContactPerson(this.txtContactPerson.Text.Trim());
            info.SetPurchaseFromPartner(this.txtPurchaseFromPartner.Text.Trim());
            // The activation status is set to 0 whatever info held before.
            info.SetActivationStatus(0);
            info.SetLicenseEdition(this.cboLicenseEdition.Text.Trim());
            info.SetContactPerson2(this.txtContactPerson2.Text);
            info.SetSalutation2(this.cboSalutation2.Text);
            info.SetContactNo2(this.txtContactNo2.Text);
            info.SetContactNoExt2(this.txtContactNoExt2.Text);
            info.SetMobile2(this.txtMobile2.Text);
            info.SetFax2(this.txtFax2.Text);
            info.SetEmail2(this.txtEmail2.Text);
        }

        /// <summary>
        /// Keeps the info reference and fills the controls. Null text values become empty strings.
        /// Each combo changes only when its stored value is already one of its Items; otherwise the
        /// earlier selection stays.
        /// </summary>
        public void SetLicenseActInfoData(ref LicenseActInfo info, ref BRIRITOR.License.LicenseActivation.IProduct product)
        {
            this.licenseActInfo = info;
            this.txtName.Text = (info.GetCompanyName() != null) ? info.GetCompanyName() : "";
            this.txtRegistration.Text = (info.GetRegistrationNo() != null) ? info.GetRegistrationNo() : "";
            this.chkRegistration.Checked = info.GetRegistrationOption();
            this.txtAdd1.Text = (info.GetAddress1() != null) ? info.GetAddress1() : "";
            this.txtAdd2.Text = (info.GetAddress2() != null) ? info.GetAddress2() : "";
            this.txtAdd3.Text = (info.GetAddress3() != null) ? info.GetAddress3() : "";
            this.txtCity.Text = (info.GetCity() != null) ? info.GetCity() : "";
            this.txtPostCode.Text = (info.GetPostCode() != null) ? info.GetPostCode() : "";
            // At this point cboState holds only the states of the currently selected country, so a
            // state from another country is not matched.
            if ((info.GetState() != null) && this.cboState.Items.Contains(info.GetState()))
            {
                this.cboState.Text = info.GetState();
            }
            // Changing cboCountry's selection fires cboCountry_SelectedIndexChanged, which refills
            // cboState and selects its first entry.
            if ((info.GetCountry() != null) && this.cboCountry.Items.Contains(info.GetCountry()))
            {
                this.cboCountry.Text = info.GetCountry();
            }
            this.txtContactNo.Text = (info.GetContactNo() != null) ? info.GetContactNo() : "";
            this.txtContactNo2.Text = (info.GetContactNo2() != null) ? info.GetContactNo2() : "";
            this.txtContactNoExt.Text = (info.GetContactNoExt() != null) ? info.GetContactNoExt() : "";
            this.txtContactNoExt2.Text = (info.GetContactNoExt2() != null) ? info.GetContactNoExt2() : "";
            this.txtFax.Text = (info.GetFax() != null) ? info.GetFax() : "";
            this.txtFax2.Text = (info.GetFax2() != null) ? info.GetFax2() : "";
            this.txtMobile.Text = (info.GetMobile() != null) ? info.GetMobile() : "";
            this.txtMobile2.Text = (info.GetMobile2() != null) ? info.GetMobile2() : "";
            this.txtEmail.Text = (info.GetEmail() != null) ? info.GetEmail() : "";
            this.txtEmail2.Text = (info.GetEmail2() != null) ? info.GetEmail2() : "";
            this.txtContactPerson.Text = (info.GetContactPerson() != null) ? info.GetContactPerson() : "";
            this.txtContactPerson2.Text = (info.GetContactPerson2() != null) ? info.GetContactPerson2() : "";
            this.txtPurchaseFromPartner.Text = (info.GetPurchaseFromPartner() != null) ? info.GetPurchaseFromPartner() : "";
            this.txtPurchaseFromAssociate.Text = (info.GetPurchaseFromAssociate() != null) ? info.GetPurchaseFromAssociate() : "";
            this.uxWebsite.Text = (info.GetWebsite() != null) ? info.GetWebsite() : "";
            // Example: a stored "Retail" that is in the list is simply selected. A stored
            // "Logistics" that is not in the list selects otherBusinessItem, whose handler enables
            // uxOtherBusiness, and then "Logistics" is written into that box.
            if ((info.GetBusinessType() != null) && this.cboBusiness.Items.Contains(info.GetBusinessType()))
            {
                this.cboBusiness.Text = info.GetBusinessType();
            }
            else
            {
                // A null or blank business type leaves the combo unchanged and only writes that
                // value into uxOtherBusiness.
                if ((info.GetBusinessType() != null) && (info.GetBusinessType().Trim().Length > 0))
                {
                    this.cboBusiness.Text = otherBusinessItem;
                }
                // This write comes after the selection, so the handler's enable or clear step runs
                // first and cannot wipe the restored text.
                this.uxOtherBusiness.Text = info.GetBusinessType();
            }
            if ((info.GetSalutation() != null) && this.cboSalutation.Items.Contains(info.GetSalutation()))
            {
                this.cboSalutation.Text = info.GetSalutation();
            }
            if ((info.GetSalutation2() != null) && this.cboSalutation2.Items.Contains(info.GetSalutation2()))
            {
                this.cboSalutation2.Text = info.GetSalutation2();
            }
            if ((info.GetLicenseEdition() != null) && this.cboLicenseEdition.Items.Contains(info.GetLicenseEdition()))
            {
                this.cboLicenseEdition.Text = info.GetLicenseEdition();
            }
        }

        /// <summary>
        /// Checks fields top to bottom. On the first failure it shows an error box captioned
        /// messageTitle, focuses the offending control and returns false. State, country, mobile,
        /// website and the second contact's fields are not checked.
        /// </summary>
        public bool IsValidated()
        {
            if (this.txtName.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAHkAbwB1AHIAIABjAG8AbQBwAGEAbgB5ACAAbgBhAG0AZQAuAA=="), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtName.Focus();
                return false;
            }
            // The registration needs at least 6 characters after trimming; "AB123" (5) fails and
            // "AB1234" passes.
            if (this.txtRegistration.Text.Trim().Length < 6)
            {
                MessageBox.Show(StringDecoder.Decode("SQBuAHYAYQBsAGkAZAAgAGMAbwBtAHAAYQBuAHkAIABSAGUAZwBpAHMAdAByAGEAdABpAG8AbgAgAG4AbwAuAA=="), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtRegistration.Focus();
                return false;
            }
            if (this.txtAdd1.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAEEAZABkAHIAZQBzAHMA"), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtAdd1.Focus();
                return false;
            }
            if (this.txtAdd2.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAEEAZABkAHIAZQBzAHMA"), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtAdd2.Focus();
                return false;
            }
            if (this.txtAdd3.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAEEAZABkAHIAZQBzAHMA"), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtAdd3.Focus();
                return false;
            }
            if (this.txtCity.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAEMAaQB0AHkA"), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtCity.Focus();
                return false;
            }
            if (this.txtPostCode.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAFAAbwBzAHQAYwBvAGQAZQA="), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtPostCode.Focus();
                return false;
            }
            if (this.txtContactPerson.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAEMAbwBuAHQAYQBjAHQAIABQAGUAcgBzAG8AbgA="), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtContactPerson.Focus();
                return false;
            }
            if (this.txtContactNo.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode(""), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtContactNo.Focus();
                return false;
            }
            if (this.txtFax.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAEYAYQB4ACAATgBvAC4A"), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtFax.Focus();
                return false;
            }
            if (this.txtEmail.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode(""), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtEmail.Focus();
                return false;
            }
            // The free-text business type is required only while the extra business entry is
            // selected, which is what enables this box.
            if (this.uxOtherBusiness.Enabled && (this.uxOtherBusiness.Text.Trim().Length == 0))
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAE8AdABoAGUAcgAgAEIAdQBzAGkAbgBlAHMAcwAgAHQAeQBwAGUA"), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.uxOtherBusiness.Focus();
                return false;
            }
            if (this.txtPurchaseFromPartner.Text.Trim().Length == 0)
            {
                MessageBox.Show(StringDecoder.Decode("UABsAGUAYQBzAGUAIABrAGUAeQAgAGkAbgAgAHcAaABlAHIAZQAgAHkAbwB1ACAAcAB1AHIAYwBoAGEAcwBlACAAdABoAGkAcwAgAHAAcgBvAGQAdQBjAHQA"), this.messageTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.txtPurchaseFromPartner.Focus();
                return false;
            }
            return true;
        }

        public void SetPanelVisibility(ref LicenseActInfo info)
        {
        }

        /// <summary>
        /// Lets through backspace and any single character that int.Parse accepts, which means a
        /// lone digit. For example, '7' passes, while 'a' or '-' makes int.Parse throw
        /// FormatException and the catch sets Handled to drop the key. Text assigned in code
        /// bypasses this filter.
        /// </summary>
        private void txtPostCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (e.KeyChar != '\b')
                {
                    int.Parse(e.KeyChar.ToString());
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilds cboState from the cached states. It takes the Code of the first country whose
        /// Name equals the combo text, then adds every state with that Code in cache order. For
        /// example, a country item with Code C1 lists exactly the states coded C1.
        /// </summary>
        private void cboCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            string country = this.cboCountry.Text;
            // Clearing first keeps the previous country's states out of the new list.
            this.cboState.Items.Clear();
            string countryCode = "";
            foreach (LookupItem countryItem in this.countries)
            {
                if (countryItem.Name == country)
                {
                    countryCode = countryItem.Code;
                    break;
                }
            }
            foreach (LookupItem stateItem in this.states)
            {
                if (stateItem.Code == countryCode)
                {
                    this.cboState.Items.Add(stateItem.Name);
                }
            }
            // With no matching states, the combo stays empty and unselected.
            if (this.cboState.Items.Count > 0)
            {
                this.cboState.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Enables uxOtherBusiness only for the extra entry. Any other choice disables it and
        /// clears leftover text, since GetLicenseActInfoData and IsValidated both decide by its
        /// Enabled state.
        /// </summary>
        private void cboBusiness_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cboBusiness.Text == this.otherBusinessItem)
            {
                this.uxOtherBusiness.Enabled = true;
            }
            else
            {
                this.uxOtherBusiness.Enabled = false;
                this.uxOtherBusiness.Text = "";
            }
        }
    }
}
