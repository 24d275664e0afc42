/*
 * Runs a license purchase as a dialog of pages, and builds footer rows from JSON.
 * PurchaseLicenseForm asks each page's OnAccept for the next PurchasePage value and turns it into
 * a page object in GoTo. Before moving on, it pushes the page it leaves onto a stack, together
 * with the title, Accept label and button settings; Back pops the stack to restore them. Success
 * and Failed never become pages: they end the dialog with OK or Abort. FooterLine reads a label, a
 * value, widths, a height and optional TextStyle objects from JSON and builds a two-column table
 * from them, while TextStyle parses font and alignment words into a Font and a ContentAlignment.
 * TableItem copies a JSON string array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineProductStore.Common;
using Jayrock.Json;
using System.Drawing;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    /// <summary>
    /// The purchase dialog: shows one purchase page at a time, beginning with the page the host
    /// names, and moves on to the page that Accept returns. Success closes it with OK, Failed
    /// shows the order's error message and closes it with Abort.
    /// </summary>
    public class PurchaseLicenseForm : Form, IPurchaseFormControl
    {
        /// <summary>
        /// A page left for the next one, with the dialog's settings as that page had them.
        /// </summary>
        private class PageState
        {
            /// <summary>
            /// The page object itself stays alive on the stack rather than being rebuilt, so going
            /// back shows the same control instance.
            /// </summary>
            public PurchasePageBase Page;
            public PurchasePageType PageType;
            public string Title, AcceptButtonLabel;
            public bool EnableAcceptButton, ShowPrintButton;
        }

        private PurchaseInfo _purchaseInfo;
        private PurchasePage _firstPage;
        private PurchasePageBase _currentPage;
        /// <summary>
        /// Holds the pages left by going forward, newest on top; its count is part of the test that
        /// enables Back.
        /// </summary>
        private Stack<PageState> _previousPages = new Stack<PageState>();
        /// <summary>
        /// Keeps the label exactly as it was set, null included, so a restored PageState can put
        /// null back and with it the default button text.
        /// </summary>
        private string _acceptButtonLabel;
        /// <summary>
        /// The field keeps what was set because uxPrint.Visible reads false while the form itself
        /// is not shown.
        /// </summary>
        private bool _showPrintButton;
        private Label uxTitle;
        private Panel uxPagePanel;
        private Button uxPrint;
        private Button uxBack;
        private Button uxAccept;
        private Button uxCancel;

        /// <summary>
        /// Builds the controls at fixed positions but shows no page yet; the first page is created
        /// in OnShown. Print starts hidden and Back starts disabled until a page's settings change
        /// them.
        /// </summary>
        public PurchaseLicenseForm(PurchaseInfo purchaseInfo, PurchasePage firstPage)
        {
            _purchaseInfo = purchaseInfo;
            _firstPage = firstPage;

            uxTitle = new Label() { Location = new Point(12, 12), Size = new Size(496, 24), Name = "uxTitle" };
            uxTitle.Font = new Font(uxTitle.Font.FontFamily, 12, FontStyle.Bold);
            uxPagePanel = new Panel() { Location = new Point(12, 44), Size = new Size(496, 346), Name = "uxPagePanel" };
            uxPrint = new Button() { Location = new Point(12, 400), Text = "&Print", Name = "uxPrint", Visible = false };
            uxBack = new Button() { Location = new Point(205, 400), Text = "< &Back", Name = "uxBack", Enabled = false };
            uxAccept = new Button() { Location = new Point(286, 400), Size = new Size(140, 23), Text = "&Accept", Name = "uxAccept" };
            uxCancel = new Button() { Location = new Point(432, 400), Text = "&Cancel", Name = "uxCancel" };
            uxPrint.Click += new EventHandler(uxPrint_Click);
            uxBack.Click += new EventHandler(uxBack_Click);
            uxAccept.Click += new EventHandler(uxAccept_Click);
            uxCancel.Click += new EventHandler(uxCancel_Click);

            Text = "Purchase License";
            ClientSize = new Size(520, 435);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Controls.AddRange(new Control[] { uxTitle, uxPagePanel, uxPrint, uxBack, uxAccept, uxCancel });
        }

        public PurchasePageBase CurrentPage { get { return _currentPage; } }

        public PurchaseInfo PurchaseInfo { get { return _purchaseInfo; } }

        /// <summary>
        /// Pages set this value. ShowPage reads it after OnActivate to decide whether Back is
        /// enabled, and it is saved and restored with each page.
        /// </summary>
        public PurchasePageType PageType { get; set; }

        /// <summary>
        /// Null gives the button its own text.
        /// </summary>
        public string AcceptButtonLabel
        {
            get { return _acceptButtonLabel; }
            set { _acceptButtonLabel = value; uxAccept.Text = value ?? "&Accept"; }
        }

        public bool EnableAcceptButton
        {
            get { return uxAccept.Enabled; }
            set { uxAccept.Enabled = value; }
        }

        public bool ShowPrintButton
        {
            get { return _showPrintButton; }
            // The chained assignment sets the button's visibility first and then stores the same
            // value in the field.
            set { _showPrintButton = uxPrint.Visible = value; }
        }

        private delegate void SetTitleDelegate(string title);

        /// <summary>
        /// A page may set the title from the busy dialog's worker thread.
        /// </summary>
        public string Title
        {
            get { return uxTitle.Text; }
            set
            {
                if (InvokeRequired)
                {
                    // Invoke runs the lambda on the UI thread and waits for it. There
                    // InvokeRequired is false, so the recursive set writes the label directly.
                    Invoke(new SetTitleDelegate(t => Title = t), value);
                    return;
                }
                uxTitle.Text = value;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The first page is built only once the form is shown, so a first value of Success or
            // Failed closes the dialog at once.
            GoTo(_firstPage);
        }

        /// <summary>
        /// A page that the project doesn't hold goes on to the next one in PurchasePage's order
        /// that it holds.
        /// </summary>
        private void GoTo(PurchasePage page)
        {
            // Setting DialogResult on a modal dialog closes it. Nothing is pushed here, so the
            // current page is left as it was.
            if (page == PurchasePage.Success)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            if (page == PurchasePage.Failed)
            {
                MessageBox.Show(this, _purchaseInfo.ErrorMessage);
                DialogResult = DialogResult.Abort;
                return;
            }

            // Nothing is pushed for the very first page, which keeps Back disabled on it.
            if (_currentPage != null)
            {
                _previousPages.Push(new PageState() { Page = _currentPage, PageType = PageType, Title = Title, AcceptButtonLabel = AcceptButtonLabel,
                    EnableAcceptButton = EnableAcceptButton, ShowPrintButton = ShowPrintButton });
            }
            PurchasePageBase next = null;
            // The loop increments page until one of the three cases below matches, so a value with
            // no case is replaced by the next value in PurchasePage's order that has one.
            for (; next == null; page++)
            {
                switch (page)
                {
                    case PurchasePage.ExtraInfo: next = new PurchasePageExtraInfo(this); break;
                    case PurchasePage.PurchaseSummary: next = new PurchasePagePurchaseSummary(this); break;
                    case PurchasePage.PaymentConfirmation: next = new PurchasePagePaymentConfirmation(this); break;
                }
            }
            // The page is newly built, so it is activated as a forward visit.
            ShowPage(next, false);
        }

        private void ShowPage(PurchasePageBase page, bool backFromNextPage)
        {
            // Clear only detaches the old page from the panel. It is not disposed here because the
            // stack still holds it for Back.
            uxPagePanel.Controls.Clear();
            page.Dock = DockStyle.Fill;
            uxPagePanel.Controls.Add(page);
            _currentPage = page;
            // OnActivate runs before the Back check, so a page that sets PageType while activating
            // decides whether Back applies to it.
            page.OnActivate(backFromNextPage);
            // Example: on the second page with PageType NormalPage the stack holds one entry, so
            // Back is enabled; any other page type disables it even with pages on the stack.
            uxBack.Enabled = _previousPages.Count > 0 && (PageType == PurchasePageType.NormalPage || PageType == PurchasePageType.IntermediatePage);
        }

        private void uxAccept_Click(object sender, EventArgs e)
        {
            // The page decides the next step. If it returns Success or Failed, GoTo ends the
            // dialog instead of showing a page.
            GoTo(_currentPage.OnAccept());
        }

        private void uxBack_Click(object sender, EventArgs e)
        {
            // Back is enabled only while the stack has entries, so Pop always has something to
            // take. The page being left is disposed because nothing refers to it after this; the
            // popped page comes back as the same object.
            _currentPage.Dispose();
            PageState previous = _previousPages.Pop();
            // The settings are restored before ShowPage, so the Back check sees the restored
            // PageType and OnActivate(true) can still change any of them.
            PageType = previous.PageType;
            Title = previous.Title;
            AcceptButtonLabel = previous.AcceptButtonLabel;
            EnableAcceptButton = previous.EnableAcceptButton;
            ShowPrintButton = previous.ShowPrintButton;
            ShowPage(previous.Page, true);
        }

        private void uxCancel_Click(object sender, EventArgs e)
        {
            // With no page shown yet, Cancel always closes the dialog; otherwise the page can keep
            // the dialog open by returning false.
            if (_currentPage == null || _currentPage.OnCancel())
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        private void uxPrint_Click(object sender, EventArgs e)
        {
            // The current page is the root control that gets printed, and the using block disposes
            // the printer even when Print throws.
            using (FormPrinter printer = new FormPrinter() { RootControl = _currentPage })
            {
                try
                {
                    printer.Print();
                }
                catch (Exception ex)
                {
                    // A print error is shown to the user instead of escaping the click handler.
                    MessageBox.Show(this, ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Holds the strings of a JSON object's "values" array, in their original order. The foreach
    /// casts each element to string, so an element that is not a string makes the constructor
    /// throw.
    /// </summary>
    class TableItem
    {
        public string[] ValueArr { get { return _valueArr; } }
        private string[] _valueArr = new string[] { };

        public TableItem(JsonObject jsonObj)
        {
            List<string> values = new List<string>();
            JsonArray valuesJson = WebUtil.GetJsonElement<JsonArray>(jsonObj, "values");
            foreach (string item in valuesJson)
            {
                values.Add(item);
            }
            _valueArr = values.ToArray();
        }

    }
    /// <summary>
    /// A footer row built from JSON: a label and a value side by side, with their column widths,
    /// optional text styles, a row height and an optional cell border.
    /// </summary>
    public class FooterLine
    {
        private string _labelText;
        private int _labelWidth;
        private TextStyle _labelTextStyle;
        private string _valueText;
        private int _valueWidth;
        private TextStyle _valueTextStyle;
        private int _height;
        private bool _border;


        /// <summary>
        /// label, label_width, value, value_width and height are read without a presence check. The
        /// two text styles and border are optional, and border stays false when it is absent.
        /// </summary>
        public FooterLine(JsonObject jsonObj)
        {
            _labelText = WebUtil.GetJsonElement<string>(jsonObj, "label");
            _labelWidth = WebUtil.GetJsonElement<JsonNumber>(jsonObj, "label_width").ToInt32();
            if (jsonObj.Contains("label_text_style"))
            {
                _labelTextStyle = new TextStyle(WebUtil.GetJsonElement<JsonObject>(jsonObj, "label_text_style"));
            }
            _valueText = WebUtil.GetJsonElement<string>(jsonObj, "value");
            _valueWidth = WebUtil.GetJsonElement<JsonNumber>(jsonObj, "value_width").ToInt32();
            if (jsonObj.Contains("value_text_style"))
            {
                _valueTextStyle = new TextStyle( WebUtil.GetJsonElement<JsonObject>(jsonObj, "value_text_style"));
            }
            _height = WebUtil.GetJsonElement<JsonNumber>(jsonObj, "height").ToInt32();
            if (jsonObj.Contains("border"))
            {
                _border = WebUtil.GetJsonElement<bool>(jsonObj, "border");
            }
        }

        /// <summary>
        /// Builds a new one-row, two-column TableLayoutPanel on each call, with the label in column
        /// 0 and the value in column 1.
        /// </summary>
        public Control CreateControlEntry()
        {
            Label labelLabel = new Label()
            {
                Dock = DockStyle.Fill,
                Text = _labelText,
                AutoSize=true,
            };
            // Without a style, the label keeps the default Label alignment and font; the value
            // label below follows the same rule.
            if (_labelTextStyle != null)
            {
                labelLabel.TextAlign = _labelTextStyle.ContentAlignment;
                labelLabel.Font = _labelTextStyle.GetFont(Control.DefaultFont);
            }
            Label labelValue = new Label()
            {
                Dock = DockStyle.Fill,
                Text = _valueText,
                AutoSize = true
            };
            if (_valueTextStyle != null)
            {
                labelValue.TextAlign = _valueTextStyle.ContentAlignment;
                labelValue.Font = _valueTextStyle.GetFont(Control.DefaultFont);
            }
            TableLayoutPanel table = new TableLayoutPanel()
            {
                RowCount = 1,
                ColumnCount = 2,
            };
            table.SuspendLayout();

            // A positive width is in pixels, a negative one is a percentage equal to its
            // magnitude, and zero makes a column zero pixels wide. Example: label_width 120 with
            // value_width -100 gives a fixed 120-pixel label column, and the value column takes
            // the remaining width.
            if (_labelWidth > 0) {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, _labelWidth));
            }
            else if (_labelWidth < 0 ) {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, -_labelWidth));
            }
            else{
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0f));
            }

            if (_valueWidth > 0)
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, _valueWidth));
            }
            else if (_valueWidth < 0)
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, -_valueWidth));
            }
            else
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0f));
            }

            if (_border)
            {
                table.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            }

            table.Margin = new Padding(0, 0, 0, 0);
            table.Controls.Add(labelLabel,0,0);
            table.Controls.Add(labelValue,1, 0);

            // The row height comes straight from JSON, and each docked label fills its cell within
            // it.
            table.Height = _height;

            // Ends the layout suspension started above, so the column styles and cells are laid
            // out once rather than after each change.
            table.ResumeLayout();

            return table;
        }
    }
    /// <summary>
    /// Parses a JSON text style into an optional font name, size and style, plus an alignment that
    /// defaults to top-left and left.
    /// </summary>
    class TextStyle
    {
        private string _fontName;
        private int? _fontSize;
        private FontStyle? _fontStyle;
        
        public ContentAlignment ContentAlignment { get { return _contentAlignment; } }
        private ContentAlignment _contentAlignment = ContentAlignment.TopLeft;

        public HorizontalAlignment HorizontalAlignment { get { return _horizontalAlignment; } }
        private HorizontalAlignment _horizontalAlignment=HorizontalAlignment.Left;


        public TextStyle(JsonObject jsonObj)
        {
            // Each key is optional. An absent font, size or style leaves its field null, so
            // GetFont falls back to the prototype font's value.
            _fontName = WebUtil.GetNullableJsonElement<string>(jsonObj, "font", false);
            if (jsonObj.Contains("size"))
            {
                _fontSize = WebUtil.GetJsonElement<JsonNumber>(jsonObj, "size").ToInt32();
            }
            string fontStyleStr = WebUtil.GetNullableJsonElement<string>(jsonObj, "style", false);
            if (fontStyleStr != null)
            {
                // Words may be separated by commas, bars, plus signs or spaces. For example,
                // "Bold+Italic" gives Bold|Italic, while unknown words and empty pieces are
                // ignored and case does not matter.
                string[] fontStyl= fontStyleStr.Split(new char[]{',','|','+',' '});
                if (fontStyl.Length > 0) {
                    var dct = new Dictionary<string, FontStyle>();
                    dct["bold"] = FontStyle.Bold;
                    dct["italic"] = FontStyle.Italic;
                    dct["underline"] = FontStyle.Underline;
                    dct["strikeout"] = FontStyle.Strikeout;
                    dct["regular"] = FontStyle.Regular;
                    // Starting from Regular makes the style non-null whenever a style string is
                    // present, so even an empty or unknown string yields Regular rather than the
                    // prototype's style.
                    _fontStyle = FontStyle.Regular;
                    foreach (string f in fontStyl)
                    {
                        string fs = f.Trim().ToLower();
                        if (dct.ContainsKey(fs))
                        {
                            _fontStyle = _fontStyle | dct[fs];
                        }
                    }
                }
            }
            string alignStr=WebUtil.GetNullableJsonElement<string>(jsonObj, "alignment", false);
            if (alignStr != null)
            {
                string[] aligTypes=alignStr.Split(new char[] {',','|','+',' '});
                if (aligTypes.Length > 0)
                {
                    // Horizontal codes use the low bits (0, 1, 2) and vertical codes use bits 4
                    // and 5 (0, 16, 32), so OR-ing one code of each kind gives a distinct value
                    // for the switch below.
                    var horizontalAligns = new Dictionary<string, int>();
                    horizontalAligns["left"] = 0 << 0;
                    horizontalAligns["center"] = 1 << 0;
                    horizontalAligns["right"] = 1 << 1;
                    var verticalAligns = new Dictionary<string, int>();
                    verticalAligns["top"] = 0 << 4;
                    verticalAligns["middle"] = 1 << 4;
                    verticalAligns["bottom"] = 1 << 5;
                    // The value 255 marks a direction that was not given. Each direction keeps the
                    // smallest code it meets, so "right left" gives left and "bottom middle" gives
                    // middle.
                    int horizontalCode=255,verticalCode=255;
                    foreach (string aligType in aligTypes)
                    {
                        string atype=aligType.Trim().ToLower();
                        if (horizontalAligns.ContainsKey(atype))
                        {
                            if (horizontalCode > horizontalAligns[atype])
                            {
                                horizontalCode = horizontalAligns[atype];
                            }
                        }
                        else if(verticalAligns.ContainsKey(atype))
                        {
                            if (verticalCode > verticalAligns[atype])
                            {
                                verticalCode = verticalAligns[atype];
                            }
                        }
                        
                    }
                    // A direction that was not given falls back to left or top.
                    if(horizontalCode>= 255) horizontalCode = 0;
                    if(verticalCode>= 255) verticalCode = 0;
                    switch (horizontalCode)
                    {
                        case 0:
                            _horizontalAlignment = HorizontalAlignment.Left; break;
                        case 1:
                            _horizontalAlignment = HorizontalAlignment.Center; break;
                        case 2:
                            _horizontalAlignment = HorizontalAlignment.Right; break;
                        default:
                            break;
                    }

                    // Example: "middle right" gives 2 | 16 = 18, which matches MiddleRight, and
                    // "bottom" alone gives 0 | 32, which matches BottomLeft.
                    switch (horizontalCode | verticalCode)
                    {
                        case 0 << 0 | 0 << 4:
                            _contentAlignment = ContentAlignment.TopLeft;
                            break;
                        case 1 << 0 | 0 << 4:
                            _contentAlignment = ContentAlignment.TopCenter;
                            break;
                        case 2 << 0 | 0 << 4:
                            _contentAlignment = ContentAlignment.TopRight;
                            break;
                        case 0 << 0 | 1 << 4:
                            _contentAlignment = ContentAlignment.MiddleLeft;
                            break;
                        case 1 << 0 | 1 << 4:
                            _contentAlignment = ContentAlignment.MiddleCenter;
                            break;
                        case 2 << 0 | 1 << 4:
                            _contentAlignment = ContentAlignment.MiddleRight;
                            break;
                        case 0 << 0 | 2 << 4:
                            _contentAlignment = ContentAlignment.BottomLeft;
                            break;
                        case 1 << 0 | 2 << 4:
                            _contentAlignment = ContentAlignment.BottomCenter;
                            break;
                        case 2 << 0 | 2 << 4:
                            _contentAlignment = ContentAlignment.BottomRight;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 根据原型字体创建一个个性化的字体
        /// </summary>
        public Font GetFont(Font prototypeFont)
        {
            // Without a font name, the prototype's family is used. A size that was set is passed
            // as a whole number; otherwise the prototype's size is kept unchanged.
            if (String.IsNullOrEmpty(_fontName))
            {
                return new Font(prototypeFont.FontFamily, _fontSize != null ? (int)_fontSize : prototypeFont.Size, _fontStyle != null ? (FontStyle)_fontStyle : prototypeFont.Style);
            }
            else
            {
                return new Font(_fontName, _fontSize != null ? (int)_fontSize : prototypeFont.Size, _fontStyle != null ? (FontStyle)_fontStyle : prototypeFont.Style);
            }
        }
    }
}
