using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineProductStore.Common;
using ServerResultBase = BRIRITOR.Network.LicenseConnector.ServerResultBase;
using Jayrock.Json;

namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    /// <summary>
    /// A titled table of rows ("title", "items": [{"values": [...]}]) as the store sends it.
    /// </summary>
    public class TableGroup
    {
        private string _title;
        private List<TableItem> _items = new List<TableItem>();

        public TableGroup(JsonObject jsonObj)
        {
            _title = WebUtil.GetNullableJsonElement<string>(jsonObj, "title", false);
            foreach (JsonObject item in WebUtil.GetJsonElement<JsonArray>(jsonObj, "items"))
            {
                _items.Add(new TableItem(item));
            }
        }

        /// <summary>
        /// The title label (when there is a title) and a table with one row per item, its columns
        /// sharing the width evenly.
        /// </summary>
        public Control[] CreateControlEntries()
        {
            List<Control> entries = new List<Control>();
            if (!string.IsNullOrEmpty(_title))
            {
                Label title = new Label() { Text = _title, AutoSize = true };
                title.Font = new Font(Control.DefaultFont, FontStyle.Bold);
                entries.Add(title);
            }

            int columns = 1;
            foreach (TableItem item in _items)
            {
                if (item.ValueArr.Length > columns) columns = item.ValueArr.Length;
            }
            TableLayoutPanel table = new TableLayoutPanel() { ColumnCount = columns, RowCount = _items.Count, AutoSize = true };
            table.SuspendLayout();
            for (int c = 0; c < columns; c++)
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / columns));
            }
            for (int r = 0; r < _items.Count; r++)
            {
                for (int c = 0; c < _items[r].ValueArr.Length; c++)
                {
                    table.Controls.Add(new Label() { Text = _items[r].ValueArr[c], AutoSize = true }, c, r);
                }
            }
            table.ResumeLayout();
            entries.Add(table);
            return entries.ToArray();
        }
    }

    /// <summary>
    /// Tables followed by footer lines ("table_groups", "footer_lines").
    /// </summary>
    public class GroupedTableInfo
    {
        private List<TableGroup> _tableGroupList = new List<TableGroup>();
        private List<FooterLine> _footerLineList = new List<FooterLine>();

        public List<TableGroup> TableGroupList { get { return _tableGroupList; } }

        public List<FooterLine> FooterLineList { get { return _footerLineList; } }

        public GroupedTableInfo(JsonObject jsonObj)
        {
            foreach (JsonObject group in WebUtil.GetJsonElement<JsonArray>(jsonObj, "table_groups"))
            {
                _tableGroupList.Add(new TableGroup(group));
            }
            JsonArray footerLines = WebUtil.GetNullableJsonElement<JsonArray>(jsonObj, "footer_lines", false);
            if (footerLines != null)
            {
                foreach (JsonObject footerLine in footerLines)
                {
                    _footerLineList.Add(new FooterLine(footerLine));
                }
            }
        }
    }

    /// <summary>
    /// A store reply that carries a grouped table in "grouped_table_info".
    /// </summary>
    public class GroupedTableInfoServerResult : ServerResultBase
    {
        private GroupedTableInfo _groupedTableInfo;

        public GroupedTableInfo GroupedTableInfo { get { return _groupedTableInfo; } }

        public GroupedTableInfoServerResult(string serverResult)
            : base(serverResult)
        {
            _groupedTableInfo = new GroupedTableInfo(WebUtil.GetJsonElement<JsonObject>(JsonObj, "grouped_table_info"));
        }
    }

    /// <summary>
    /// The store's answer to a submitted order: the serial number and activation code bought, and
    /// the order as recorded.
    /// </summary>
    public class SubmitOrderServerResult : GroupedTableInfoServerResult
    {
        private string _productSno;
        private string _activationCode;

        public string ProductSno { get { return _productSno; } }

        public string ActivationCode { get { return _activationCode; } }

        public SubmitOrderServerResult(string serverResult)
            : base(serverResult)
        {
            _productSno = WebUtil.GetJsonElement<string>(JsonObj, "product_sno");
            _activationCode = WebUtil.GetJsonElement<string>(JsonObj, "activation_code");
        }
    }
}
