using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;
using TALLENEX.Shared.StruCad;
using TALLENEX.Shared.Utility;

namespace TALLENEX.Applications.StruWalker.Controls.Forms
{
    /// <summary>
    /// Asks which name and data type each user property of an SDS2 export gets. The rows of UltraDataSource1 hold the
    /// XML element name, the attribute name (editable) and the caption of the data type (one of mDataTypes' keys).
    /// </summary>
    public class SDS2UserPropertiesImportForm : Form
    {
        public UltraDataSource UltraDataSource1 = new UltraDataSource();

        /// <summary>
        /// The data type of each caption the type column offers.
        /// </summary>
        public Dictionary<string, Type> mDataTypes = new Dictionary<string, Type>
        {
            { StruCadSystemStrings.StringCaption, typeof(string) },
            { "Boolean", typeof(bool) },
            { "Integer", typeof(int) },
            { "Float", typeof(float) },
            { "Length", typeof(Length) },
            { "Area", typeof(Area) },
            { "Volume", typeof(Volume) },
            { "Mass", typeof(Mass) },
            { "Date", typeof(DateTime) },
        };

        DataGridView mGrid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };

        /// <summary>
        /// The captions dropped down under a clicked Data type cell: Mono's DataGridView does not drop down a combo box
        /// cell and blanks it.
        /// </summary>
        internal ContextMenuStrip mTypeMenu = new ContextMenuStrip();

        public SDS2UserPropertiesImportForm()
        {
            Text = "User properties";
            Width = 500;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;
            mGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Property", ReadOnly = true });
            mGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Attribute name" });
            DataGridViewComboBoxColumn typeColumn = new DataGridViewComboBoxColumn { HeaderText = "Data type", ReadOnly = true };
            typeColumn.Items.AddRange(mDataTypes.Keys.ToArray());
            mGrid.Columns.Add(typeColumn);
            foreach (string caption in mDataTypes.Keys)
            {
                mTypeMenu.Items.Add(caption, null, (sender, e) => mGrid.Rows[(int)mTypeMenu.Tag].Cells[2].Value = caption);
            }
            mGrid.CellClick += (sender, e) =>
            {
                if (e.ColumnIndex == 2 && e.RowIndex >= 0)
                {
                    System.Drawing.Rectangle cell = mGrid.GetCellDisplayRectangle(2, e.RowIndex, false);
                    mTypeMenu.Tag = e.RowIndex;
                    mTypeMenu.Show(mGrid, cell.Left, cell.Bottom);
                }
            };

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(mGrid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (UltraDataRow row in UltraDataSource1.Rows)
            {
                mGrid.Rows.Add(row[0], row[1], row[2]);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (DialogResult == DialogResult.OK)
            {
                mGrid.EndEdit();
                for (int i = 0; i < mGrid.Rows.Count; ++i)
                {
                    UltraDataSource1.Rows[i][1] = mGrid.Rows[i].Cells[1].Value;
                    UltraDataSource1.Rows[i][2] = mGrid.Rows[i].Cells[2].Value;
                }
            }
        }
    }
}
