/*
 * Hosts a modal grid that lets a COM client lay out a table of resource allocations and change it
 * by editing cells or by dragging a cell's value onto another cell. The host first calls
 * CreateTable, then CreateTableColumn once per column, adds availability rows, and fills data rows
 * with InitNewRow, SetRowValue and SaveRecord before calling ShowForm. While the dialog is open,
 * mouse-down, mouse-move, drag and edit handlers share the remembered source cell, its key and the
 * drop mode. Each change is either raised through DataChanged or appended to an in-memory change
 * log that the host reads back by index after ShowForm returns. When availability checking is on,
 * each column's comment names a resource whose remaining hours are eight minus that column's
 * total.
 */
namespace NavisionResAllocForm
{
    using GlassPanel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Exposed to COM under the given ProgId, with no generated class interface; DataChanged
    /// reaches COM clients through the named source interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("NavisionResAllocForm.INavisionResAllocFormEvent, NavisionResAllocForm"), ProgId("NavisionResAllocForm")]
    public class NavisionResAllocForm : Form, INavisionResAllocForm
    {
        /// <summary>
        /// Per-column settings keyed by column name, one entry for each CreateTableColumn call;
        /// every grid handler looks up the column under the pointer here by its DataPropertyName,
        /// so each grid column must have an entry.
        /// </summary>
        private Dictionary<string, DataColumnInfo> colDefs = new Dictionary<string, DataColumnInfo>();
        private IContainer components = null;
        private DataGridView dataGridView1;
        private ComboBox cbAction;
        private HorizontalGlassPanel dragPanelFX;
        private Label label1;
        /// <summary>
        /// Row being filled by SetRowValue calls; it belongs to no table until SaveRecord adds it.
        /// </summary>
        private DataRow currentRow;
        private DataTable dataTable;
        /// <summary>
        /// Change log used when UseEvents is false; each row is one edit or drop, read back by the
        /// Get* methods using a zero-based row index.
        /// </summary>
        private DataTable changes;
        /// <summary>
        /// Remaining hours per resource, keyed by ResourceNo, which matches the ColumnComment of
        /// the hours columns.
        /// </summary>
        private DataTable resourceAvailability;
        private Label allocDateLabel;
        /// <summary>
        /// These hold the last change while it is raised or logged; fromPrimaryKeyValue is set on
        /// the first press of a drag source, and the To value is set when the drop or edit
        /// completes.
        /// </summary>
        private string changedPrimaryKeyFrom;
        private string changedPrimaryKeyTo;
        private string changedColumnNameFrom;
        private string changedColumnNameTo;
        private string changedValue;
        private string fromPrimaryKeyValue;
        private string toPrimaryKeyValue;
        /// <summary>
        /// Guards SetRowValue and SetRowValueByColumnName; true only between InitNewRow and
        /// SaveRecord.
        /// </summary>
        private bool currentRowInstantiated = false;
        /// <summary>
        /// Set when a second press on the same cell arms a drag; the next mouse move over a column
        /// starts it and clears the flag.
        /// </summary>
        private bool mouseIsDown = false;
        private bool useEvents = false;
        private bool cellIsReadyToDrag = false;
        /// <summary>
        /// Source cell of a drag, where -1 means no cell has been pressed yet; a press on a
        /// different cell replaces both indices.
        /// </summary>
        private int prevCellColumnIndex = -1;
        private int prevCellRowIndex = -1;
        private string dataToDragDrop = string.Empty;
        /// <summary>
        /// Must be one of "Add", "Replace" or "Split", the same strings as the combo box items,
        /// because the handlers compare against these literals.
        /// </summary>
        private string dropMode = "Replace";
        private DateTime _allocDate = DateTime.Today;
        private bool allowDragBetweenColumns = true;
        private bool allowDragBetweenRows = true;
        private bool checkAvailability = true;
        private bool showDetailsButton = true;
        private string detailsButtonText = "Details";
        private string detailsFormCaption = "Details";
        private Button button1;
        private Button button2;
        /// <summary>
        /// Delegate list behind DataChanged; it is invoked only when useEvents is true.
        /// </summary>
        private DataChangedEvent dataChanged;

        /// <summary>
        /// CreateTable must be called after construction and before any other member, because the
        /// data table, change log and availability table are created there.
        /// </summary>
        public NavisionResAllocForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns 0 after a session run with UseEvents set, since those changes are raised rather
        /// than logged.
        /// </summary>
        public int ChangesCount()
        {
            return this.changes.Rows.Count;
        }

        /// <summary>
        /// Calling this again discards all columns, rows, changes and availability records, so it
        /// starts a fresh session. EntryNo counts from 1 in the order changes are logged; the Get*
        /// accessors use the zero-based row position instead, so the first change has EntryNo 1 at
        /// index 0.
        /// </summary>
        public void CreateTable()
        {
            this.dataTable = new DataTable();
            this.colDefs.Clear();
            this.changes = new DataTable("Changes");
            this.changes.Columns.Add(new DataColumn("EntryNo", typeof(int)));
            this.changes.Columns["EntryNo"].AutoIncrement = true;
            this.changes.Columns["EntryNo"].AutoIncrementSeed = 1L;
            this.changes.Columns["EntryNo"].AutoIncrementStep = 1L;
            this.changes.Columns.Add(new DataColumn("PrimaryKeyFrom", typeof(string)));
            this.changes.Columns.Add(new DataColumn("PrimaryKeyTo", typeof(string)));
            this.changes.Columns.Add(new DataColumn("ColumnNameFrom", typeof(string)));
            this.changes.Columns.Add(new DataColumn("ColumnNameTo", typeof(string)));
            this.changes.Columns.Add(new DataColumn("Action", typeof(string)));
            this.changes.Columns.Add(new DataColumn("Value", typeof(string)));
            this.changes.PrimaryKey = new DataColumn[] { this.changes.Columns["EntryNo"] };
            this.resourceAvailability = new DataTable("ResourceAvailability");
            this.resourceAvailability.Columns.Add(new DataColumn("ResourceNo", typeof(string)));
            this.resourceAvailability.Columns["ResourceNo"].Caption = "No.";
            this.resourceAvailability.Columns.Add(new DataColumn("ResourceName", typeof(string)));
            this.resourceAvailability.Columns["ResourceName"].Caption = "Name";
            this.resourceAvailability.Columns.Add(new DataColumn("AvailabilityDate", typeof(DateTime)));
            this.resourceAvailability.Columns["AvailabilityDate"].Caption = "Date";
            this.resourceAvailability.Columns.Add(new DataColumn("AvailableHours", typeof(double)));
            this.resourceAvailability.Columns["AvailableHours"].Caption = "Hours Available";
            this.resourceAvailability.PrimaryKey = new DataColumn[] { this.resourceAvailability.Columns["ResourceNo"] };
        }

        /// <summary>
        /// columnType is passed to Type.GetType, so it needs a name that method resolves, such as
        /// "System.Double"; the same string is later compared with "System.Double",
        /// "System.Decimal", "System.Int32" and "System.String" when a drop writes a value.
        /// Attributes are matched case-insensitively as substrings, so "Editable,AllowDrag" yields
        /// editable and draggable but not sizeable, frozen or key. Adding a column name twice
        /// throws. columnComment carries the resource number used for the availability checks.
        /// </summary>
        public void CreateTableColumn(string columnName, string columnCaption, string columnType, string Attributes, string columnComment)
        {
            Type type = Type.GetType(columnType);
            this.dataTable.Columns.Add(new DataColumn(columnName, type));
            this.dataTable.Columns[columnName].Caption = columnCaption;
            this.colDefs.Add(columnName, new DataColumnInfo(columnName, columnType, columnComment, Attributes.ToLower().IndexOf("sizeable") > -1, Attributes.ToLower().IndexOf("editable") > -1, Attributes.ToLower().IndexOf("frozen") > -1, Attributes.ToLower().IndexOf("allowdrag") > -1, Attributes.ToLower().IndexOf("primarykey") > -1));
        }

        /// <summary>
        /// The cell's own row and column serve as both source and target. A direct edit is logged or
        /// raised as a "Replace" of that cell with its new text, whatever the drop mode.
        /// </summary>
        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // An edit has no separate target, so the edited row is both the source and the target
            // key.
            this.toPrimaryKeyValue = this.GetPrimaryKeyValue(this.dataGridView1.Rows[e.RowIndex]);
            this.fromPrimaryKeyValue = this.GetPrimaryKeyValue(this.dataGridView1.Rows[e.RowIndex]);
            this.changedColumnNameFrom = this.dataGridView1.Columns[e.ColumnIndex].DataPropertyName;
            this.changedColumnNameTo = this.dataGridView1.Columns[e.ColumnIndex].DataPropertyName;
            this.changedPrimaryKeyFrom = this.fromPrimaryKeyValue;
            this.changedPrimaryKeyTo = this.toPrimaryKeyValue;
            this.changedValue = this.dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
            // Commits the edit so the bound DataTable holds the new value before the column total
            // is computed below.
            this.dataGridView1.EndEdit();
            if (this.useEvents)
            {
                if (this.dataChanged != null)
                {
                    this.dataChanged(this.changedPrimaryKeyFrom, this.changedPrimaryKeyTo, this.changedColumnNameFrom, this.changedColumnNameTo, this.changedValue, "Replace");
                }
            }
            else
            {
                DataRow row = this.changes.NewRow();
                row[1] = this.changedPrimaryKeyFrom;
                row[2] = this.changedPrimaryKeyTo;
                row[3] = this.changedColumnNameFrom;
                row[4] = this.changedColumnNameTo;
                row[5] = "Replace";
                row[6] = this.changedValue;
                this.changes.Rows.Add(row);
            }
            // This recomputes the edited column's resource as eight hours minus the column total, where
            // a column of empty cells totals 0. A column whose comment is no loaded resource number
            // is skipped.
            if (this.checkAvailability)
            {
                // The column total is taken from the DataTable, so it covers all rows rather than
                // only those shown. For example, cells of 3 and 2 hours leave 8 - 5 = 3 available.
                DataColumnInfo info = this.colDefs[this.dataGridView1.Columns[e.ColumnIndex].DataPropertyName];
                DataRow resource = this.resourceAvailability.Rows.Find(info.ColumnComment);
                if (resource != null)
                {
                    resource.BeginEdit();
                    resource["AvailableHours"] = 8.0 - this.GetHours(this.dataTable.Compute("SUM([" + info.ColumnName + "])", ""));
                    resource.EndEdit();
                }
            }
            this.dataGridView1.EndEdit();
        }

        /// <summary>
        /// A drag needs two presses on the same cell: the first only records the cell and its key,
        /// and the second arms the drag. Presses on headers, with an index of -1, and on columns
        /// without AllowDrag leave the remembered cell unchanged.
        /// </summary>
        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            int columnIndex = e.ColumnIndex;
            int rowIndex = e.RowIndex;
            if ((rowIndex != -1) && (columnIndex != -1))
            {
                DataColumnInfo info = this.colDefs[this.dataGridView1.Columns[columnIndex].DataPropertyName];
                if (!info.AllowDrag)
                {
                    return;
                }
                // A press on the remembered cell arms a drag; a press on any other draggable cell
                // becomes the new candidate source and needs another press before it can be
                // dragged.
                if ((columnIndex == this.prevCellColumnIndex) && (rowIndex == this.prevCellRowIndex))
                {
                    this.cellIsReadyToDrag = true;
                }
                else
                {
                    this.cellIsReadyToDrag = false;
                    this.prevCellRowIndex = rowIndex;
                    this.prevCellColumnIndex = columnIndex;
                    this.fromPrimaryKeyValue = this.GetPrimaryKeyValue(this.dataGridView1.Rows[rowIndex]);
                }
                if (this.cellIsReadyToDrag)
                {
                    this.mouseIsDown = true;
                    // The drag payload is the text of the grid's current cell, taken as a string
                    // so DragEnter's string-format test accepts it.
                    this.dataToDragDrop = this.dataGridView1.CurrentCell.Value.ToString();
                    // e.X and e.Y are relative to the cell; the panel is placed in the form's coordinates.
                    Rectangle cell = this.dataGridView1.GetCellDisplayRectangle(columnIndex, rowIndex, false);
                    this.dragPanelFX.Location = this.PointToClient(this.dataGridView1.PointToScreen(new Point(cell.X + e.X, cell.Y + e.Y)));
                    // The panel follows the pointer over the grid, so it is brought above the grid
                    // before it is shown.
                    this.dragPanelFX.BringToFront();
                    this.dragPanelFX.PanelText = this.dataGridView1.Rows[rowIndex].Cells[columnIndex].Value.ToString();
                    this.dragPanelFX.Visible = true;
                }
            }
        }

        /// <summary>
        /// A drop moves the dragged value into the target cell and clears the source cell, then
        /// logs or raises the change and, across columns, recomputes both resources' hours. Drops
        /// off the cells or on the source cell itself change nothing.
        /// </summary>
        private void dataGridView1_DragDrop(object sender, DragEventArgs e)
        {
            this.dragPanelFX.Visible = false;
            Point client = this.dataGridView1.PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo info = this.dataGridView1.HitTest(client.X, client.Y);
            int columnIndex = info.ColumnIndex;
            int rowIndex = info.RowIndex;
            if ((columnIndex == -1) || (rowIndex == -1))
            {
                return;
            }
            if ((rowIndex != this.prevCellRowIndex) || (columnIndex != this.prevCellColumnIndex))
            {
                DataColumnInfo targetInfo = this.colDefs[this.dataGridView1.Columns[columnIndex].DataPropertyName];
                // The target column must allow dragging, and a drop into another column is taken
                // only when AllowDragBetweenColumns is set.
                if (targetInfo.AllowDrag && (this.allowDragBetweenColumns || (columnIndex == this.prevCellColumnIndex)))
                {
                    if (!this.allowDragBetweenRows && (rowIndex != this.prevCellRowIndex))
                    {
                        return;
                    }
                    // The view is indexed with grid row numbers, so its row order is assumed to be
                    // the grid's display order.
                    DataView defaultView = ((DataTable) this.dataGridView1.DataSource).DefaultView;
                    // The value dropped is the text placed on the drag by MouseMove, not re-read
                    // from the source cell.
                    string data = (string) e.Data.GetData(DataFormats.StringFormat);
                    DataRow row = null;
                    if (this.checkAvailability)
                    {
                        row = this.resourceAvailability.Rows.Find(targetInfo.ColumnComment);
                        if (row == null)
                        {
                            MessageBox.Show($"Resource {targetInfo.ColumnComment} not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                        // The drag payload is the source cell's text, so it must parse as a number
                        // here. For example, in "Add" mode, dropping 3 onto a cell holding 2 tests
                        // 5 against the target resource's remaining hours; an empty cell holds 0.
                        double hours = Convert.ToDouble(data);
                        switch (this.dropMode)
                        {
                            case "Add":
                                hours += this.GetHours(defaultView[rowIndex][columnIndex]);
                                break;
                        }
                        // Moving within the same column keeps the hours on the same resource, so
                        // the capacity test is needed only when the target is another resource's
                        // column.
                        if (columnIndex != this.prevCellColumnIndex)
                        {
                            if (hours > Convert.ToDouble(row["AvailableHours"]))
                            {
                                MessageBox.Show("No more hours available for selected resource.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                        }
                    }
                    if ((rowIndex != -1) && (columnIndex != -1))
                    {
                        // Numeric targets receive the value as a double, which the DataTable
                        // converts to the column's type; the source cell is then set to 0, so in
                        // "Add" mode dropping 3 on 2 gives 5 and leaves 0 behind.
                        if ((targetInfo.ColumnDataTypeName == "System.Double") || (targetInfo.ColumnDataTypeName == "System.Decimal") || (targetInfo.ColumnDataTypeName == "System.Int32"))
                        {
                            defaultView[rowIndex].BeginEdit();
                            switch (this.dropMode)
                            {
                                case "Replace":
                                    defaultView[rowIndex][columnIndex] = Convert.ToDouble(data);
                                    break;

                                case "Add":
                                    defaultView[rowIndex][columnIndex] = this.GetHours(defaultView[rowIndex][columnIndex]) + Convert.ToDouble(data);
                                    break;
                            }
                            defaultView[rowIndex].EndEdit();
                            defaultView[this.prevCellRowIndex].BeginEdit();
                            defaultView[this.prevCellRowIndex][this.prevCellColumnIndex] = 0;
                            defaultView[this.prevCellRowIndex].EndEdit();
                        }
                        // Text targets take the dragged text as is and the source cell is emptied.
                        if (targetInfo.ColumnDataTypeName == "System.String")
                        {
                            defaultView[rowIndex].BeginEdit();
                            defaultView[rowIndex][columnIndex] = data;
                            defaultView[rowIndex].EndEdit();
                            defaultView[this.prevCellRowIndex].BeginEdit();
                            defaultView[this.prevCellRowIndex][this.prevCellColumnIndex] = string.Empty;
                            defaultView[this.prevCellRowIndex].EndEdit();
                        }
                        // The target row's key is read from the row dropped on.
                        this.toPrimaryKeyValue = this.GetPrimaryKeyValue(this.dataGridView1.Rows[rowIndex]);
                        // The source column is the remembered press cell, which may differ from
                        // the target column when dragging across columns is allowed.
                        this.changedColumnNameFrom = this.dataGridView1.Columns[this.prevCellColumnIndex].DataPropertyName;
                        this.changedColumnNameTo = this.dataGridView1.Columns[columnIndex].DataPropertyName;
                        this.changedPrimaryKeyFrom = this.fromPrimaryKeyValue;
                        this.changedPrimaryKeyTo = this.toPrimaryKeyValue;
                        this.changedValue = data;
                        this.dragPanelFX.Visible = false;
                        if (this.useEvents)
                        {
                            if (this.dataChanged != null)
                            {
                                this.dataChanged(this.changedPrimaryKeyFrom, this.changedPrimaryKeyTo, this.changedColumnNameFrom, this.changedColumnNameTo, this.changedValue, this.dropMode);
                            }
                        }
                        else
                        {
                            DataRow change = this.changes.NewRow();
                            change[1] = this.changedPrimaryKeyFrom;
                            change[2] = this.changedPrimaryKeyTo;
                            change[3] = this.changedColumnNameFrom;
                            change[4] = this.changedColumnNameTo;
                            change[5] = this.dropMode;
                            change[6] = data;
                            this.changes.Rows.Add(change);
                        }
                        // Both resources are recomputed from their full column totals after the
                        // move. For example, moving 3 hours from a column totalling 5 to one
                        // totalling 2 gives the source 8 - 2 = 6 and the target 8 - 5 = 3.
                        if ((columnIndex != this.prevCellColumnIndex) && this.checkAvailability)
                        {
                            DataColumnInfo fromInfo = this.colDefs[this.changedColumnNameFrom];
                            DataRow fromResource = this.resourceAvailability.Rows.Find(fromInfo.ColumnComment);
                            fromResource.BeginEdit();
                            fromResource["AvailableHours"] = 8.0 - Convert.ToDouble(this.dataTable.Compute("SUM([" + fromInfo.ColumnName + "])", ""));
                            fromResource.EndEdit();
                            DataColumnInfo toInfo = this.colDefs[this.changedColumnNameTo];
                            DataRow toResource = this.resourceAvailability.Rows.Find(toInfo.ColumnComment);
                            toResource.BeginEdit();
                            toResource["AvailableHours"] = 8.0 - Convert.ToDouble(this.dataTable.Compute("SUM([" + toInfo.ColumnName + "])", ""));
                            toResource.EndEdit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The effect chosen here decides whether the grid shows a move cursor and whether a drop
        /// can follow; it applies the same column and row rules that DragDrop checks, judged at the
        /// point where the drag enters.
        /// </summary>
        private void dataGridView1_DragEnter(object sender, DragEventArgs e)
        {
            Point client = this.dataGridView1.PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo info = this.dataGridView1.HitTest(client.X, client.Y);
            int columnIndex = info.ColumnIndex;
            int rowIndex = info.RowIndex;
            if ((columnIndex == -1) || (rowIndex == -1))
            {
                e.Effect = DragDropEffects.None;
            }
            else if (!this.colDefs[this.dataGridView1.Columns[columnIndex].DataPropertyName].AllowDrag)
            {
                e.Effect = DragDropEffects.None;
            }
            else if (!(this.allowDragBetweenColumns || (columnIndex == this.prevCellColumnIndex)))
            {
                e.Effect = DragDropEffects.None;
            }
            else if (!(this.allowDragBetweenRows || (rowIndex == this.prevCellRowIndex)))
            {
                e.Effect = DragDropEffects.None;
            }
            else if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Gives visual feedback only: the panel turns red where a drop would be refused by the
        /// column, row or AllowDrag rules and green elsewhere. It does not test the availability of
        /// hours, so a green drop can still be refused in DragDrop.
        /// </summary>
        private void dataGridView1_DragOver(object sender, DragEventArgs e)
        {
            Point client = this.dataGridView1.PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo info = this.dataGridView1.HitTest(client.X, client.Y);
            int columnIndex = info.ColumnIndex;
            int rowIndex = info.RowIndex;
            DataColumnInfo targetInfo = (columnIndex == -1) ? null : this.colDefs[this.dataGridView1.Columns[columnIndex].DataPropertyName];
            if ((targetInfo == null) || !targetInfo.AllowDrag || (rowIndex == -1))
            {
                this.dragPanelFX.GlassColor = Color.Red;
            }
            else if (!(this.allowDragBetweenColumns || (columnIndex == this.prevCellColumnIndex)))
            {
                this.dragPanelFX.GlassColor = Color.Red;
            }
            else if (!(this.allowDragBetweenRows || (rowIndex == this.prevCellRowIndex)))
            {
                this.dragPanelFX.GlassColor = Color.Red;
            }
            else
            {
                this.dragPanelFX.GlassColor = Color.Green;
            }
            // Places the panel 5 pixels below and right of the pointer, converting the screen
            // position by way of the grid's offset within the form so that it lands near the
            // pointer.
            this.dragPanelFX.Location = this.dataGridView1.PointToClient(new Point((Control.MousePosition.X + this.dataGridView1.Location.X) + 5, (Control.MousePosition.Y + this.dataGridView1.Location.Y) + 5));
        }

        /// <summary>
        /// DoDragDrop blocks until the drop or cancel finishes, so DragDrop has already run by the
        /// time the flags below are reset.
        /// </summary>
        private void dataGridView1_MouseMove(object sender, MouseEventArgs e)
        {
            DataGridView.HitTestInfo info = this.dataGridView1.HitTest(e.X, e.Y);
            int columnIndex = info.ColumnIndex;
            int rowIndex = info.RowIndex;
            // mouseIsDown is reset after one DoDragDrop, so each armed press yields at most one drag.
            if (columnIndex != -1)
            {
                if (this.mouseIsDown)
                {
                    this.dataGridView1.DoDragDrop(this.dataToDragDrop, DragDropEffects.Move);
                    this.cellIsReadyToDrag = false;
                }
                this.mouseIsDown = false;
            }
        }

        /// <summary>
        /// Grid columns are rebuilt from the DataTable on each call, taking header text from the
        /// column caption and frozen, read-only and resizable settings from CreateTableColumn. The
        /// call blocks while the dialog is open and returns the number of logged changes once it
        /// closes.
        /// </summary>
        public int ShowForm()
        {
            this.dataGridView1.Columns.Clear();
            foreach (DataColumn column in this.dataTable.Columns)
            {
                int index = this.dataGridView1.Columns.Add(column.ColumnName, column.Caption);
                this.dataGridView1.Columns[index].DataPropertyName = column.ColumnName;
                this.dataGridView1.Columns[index].HeaderText = column.Caption;
                DataColumnInfo info = this.colDefs[column.ColumnName];
                this.dataGridView1.Columns[index].Frozen = info.Frozen;
                this.dataGridView1.Columns[index].ReadOnly = !info.Editable;
                // Columns not marked sizeable keep the grid's default resizing.
                if (info.Sizeable)
                {
                    this.dataGridView1.Columns[index].Resizable = DataGridViewTriState.True;
                }
            }
            this.dataGridView1.DataSource = this.dataTable;
            this.ShowDialog();
            return this.ChangesCount();
        }

        /// <summary>
        /// Values are stored in the column order set up by CreateTable. A second record with the
        /// same resourceNo breaks the table's primary key and is refused, so each resource has
        /// exactly one row.
        /// </summary>
        public void AddAvailabilityRecord(string resourceNo, string resourceName, DateTime availabilityDate, double availableHours)
        {
            DataRow row = this.resourceAvailability.NewRow();
            row[0] = resourceNo;
            row[1] = resourceName;
            row[2] = availabilityDate;
            row[3] = availableHours;
            this.resourceAvailability.Rows.Add(row);
        }

        [DllImport("User32.dll", EntryPoint="PostThreadMessage")]
        private static extern bool PostThreadMessage(int idThread, int Msg, int wParam, int lParam);

        /// <summary>
        /// Opens the availability details modally over this form and disposes it on close.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            using (ResourceDetaisForm form = new ResourceDetaisForm())
            {
                form.Text = this.detailsFormCaption;
                form.ResourceDetails = this.resourceAvailability;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Ignored while the form is hidden, so only the user's choices in the open dialog change
        /// the mode here; the DropMode setter and the Load handler assign it themselves.
        /// </summary>
        private void cbAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                switch (this.cbAction.SelectedIndex)
                {
                    case 0:
                        this.dropMode = "Add";
                        break;

                    case 1:
                        this.dropMode = "Replace";
                        break;

                    case 2:
                        this.dropMode = "Split";
                        break;
                }
            }
        }

        /// <summary>
        /// Runs before an edited value is stored; when availability checking is on, it rejects a
        /// value that needs more hours than the column's resource has left. For example, in
        /// "Replace" mode with 2 in the cell, typing 5 tests an increase of 3; if only 1 hour
        /// remains, the edit is cancelled and the old value is restored.
        /// </summary>
        private void dataGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataColumnInfo info = this.colDefs[this.dataGridView1.Columns[e.ColumnIndex].DataPropertyName];
            if (info == null)
            {
                this.dataGridView1.Rows[e.RowIndex].ErrorText = "";
            }
            else if (info.ColumnComment == "")
            {
                this.dataGridView1.Rows[e.RowIndex].ErrorText = "";
            }
            else
            {
                DataRow row;
                if (this.checkAvailability)
                {
                    row = this.resourceAvailability.Rows.Find(info.ColumnComment);
                    DataView defaultView = ((DataTable) this.dataGridView1.DataSource).DefaultView;
                    double current = this.GetHours(defaultView[e.RowIndex][e.ColumnIndex]);
                    double hours;
                    // An empty entry lowers the hours, and other text that is no number is refused by
                    // the grid when it stores the cell, so neither is tested against the hours.
                    if (!double.TryParse(Convert.ToString(e.FormattedValue), out hours))
                    {
                        this.dataGridView1.Rows[e.RowIndex].ErrorText = "";
                        return;
                    }
                    // An unchanged value passes without the capacity test, so re-confirming a cell
                    // never fails on a full resource. An empty cell holds 0.
                    if (current == hours)
                    {
                        this.dataGridView1.Rows[e.RowIndex].ErrorText = "";
                        return;
                    }
                    if (row == null)
                    {
                        this.dataGridView1.Rows[e.RowIndex].ErrorText = "";
                        return;
                    }
                    switch (this.dropMode)
                    {
                        case "Add":
                            hours += current;
                            break;

                        // Otherwise the typed number replaces the cell. The remaining hours already
                        // leave out its current value, so only the increase is tested.
                        default:
                            hours -= current;
                            break;
                    }
                    if (hours > Convert.ToDouble(row["AvailableHours"]))
                    {
                        MessageBox.Show("No more hours available for selected resource.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        this.dataGridView1.CancelEdit();
                        e.Cancel = true;
                        return;
                    }
                    this.dataGridView1.Rows[e.RowIndex].ErrorText = "";
                }
            }
        }

        /// <summary>
        /// An hours cell or column total that is empty holds 0 hours.
        /// </summary>
        private double GetHours(object value)
        {
            return Convert.IsDBNull(value) ? 0.0 : Convert.ToDouble(value);
        }

        /// <summary>
        /// Joins the cells of every primary-key column with commas, in the order the dictionary
        /// yields them; keys "R1" and "10000" give "R1,10000". With no key columns the result is an
        /// empty string.
        /// </summary>
        private string GetPrimaryKeyValue(DataGridViewRow dataRow)
        {
            string str = string.Empty;
            foreach (DataColumnInfo info in this.colDefs.Values)
            {
                if (info.IsPrimaryKey)
                {
                    str = str + dataRow.Cells[info.ColumnName].Value.ToString() + ",";
                }
            }
            if (str != string.Empty)
            {
                return str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// changeId is a zero-based position in the change log, from 0 to ChangesCount() - 1, not
        /// the EntryNo value.
        /// </summary>
        public string GetPrimaryKeyValueFrom(int changeId)
        {
            return this.changes.Rows[changeId][1].ToString();
        }

        public string GetPrimaryKeyValueTo(int changeId)
        {
            return this.changes.Rows[changeId][2].ToString();
        }

        public string GetColumnNameFrom(int changeId)
        {
            return this.changes.Rows[changeId][3].ToString();
        }

        public string GetColumnNameTo(int changeId)
        {
            return this.changes.Rows[changeId][4].ToString();
        }

        public string GetAction(int changeId)
        {
            return this.changes.Rows[changeId][5].ToString();
        }

        public string GetValue(int changeId)
        {
            return this.changes.Rows[changeId][6].ToString();
        }

        /// <summary>
        /// Starts a new data row, which SetRowValue calls fill before SaveRecord adds it to the
        /// table; each SaveRecord needs its own InitNewRow.
        /// </summary>
        public void InitNewRow()
        {
            this.currentRow = this.dataTable.NewRow();
            this.currentRowInstantiated = true;
        }

        public void SaveRecord()
        {
            this.dataTable.Rows.Add(this.currentRow);
            this.currentRowInstantiated = false;
        }

        /// <summary>
        /// Values arrive as strings and are converted by the DataRow to the column's type; calls
        /// made when no row is open are ignored.
        /// </summary>
        public void SetRowValue(int columnIndex, string columnValue)
        {
            if (this.currentRowInstantiated)
            {
                this.currentRow[columnIndex] = columnValue;
            }
        }

        public void SetRowValueByColumnName(string columnName, string columnValue)
        {
            if (this.currentRowInstantiated)
            {
                this.currentRow[columnName] = columnValue;
            }
        }

        /// <summary>
        /// Write-only settings like this one are read later by the drag, validation and display
        /// handlers, so they must be set before ShowForm to take effect for the session.
        /// </summary>
        public bool AllowDragBetweenColumns
        {
            set
            {
                this.allowDragBetweenColumns = value;
            }
        }

        public bool AllowDragBetweenRows
        {
            set
            {
                this.allowDragBetweenRows = value;
            }
        }

        /// <summary>
        /// Shown on the form's label when it loads, so it should be set before ShowForm.
        /// </summary>
        public DateTime AllocationDate
        {
            get
            {
                return this._allocDate;
            }
            set
            {
                this._allocDate = value;
            }
        }

        public bool CheckAvailability
        {
            set
            {
                this.checkAvailability = value;
            }
        }

        public string DetailsButtonText
        {
            set
            {
                this.detailsButtonText = value;
            }
        }

        public string DetailsFormCaption
        {
            set
            {
                this.detailsFormCaption = value;
            }
        }

        /// <summary>
        /// Setting the mode also moves the combo box to the matching item; a value outside the
        /// three names is stored but leaves the combo box where it was.
        /// </summary>
        public string DropMode
        {
            get
            {
                return this.dropMode;
            }
            set
            {
                this.dropMode = value;
                switch (this.dropMode)
                {
                    case "Add":
                        this.cbAction.SelectedIndex = 0;
                        break;

                    case "Replace":
                        this.cbAction.SelectedIndex = 1;
                        break;

                    case "Split":
                        this.cbAction.SelectedIndex = 2;
                        break;
                }
            }
        }

        public string FormCaption
        {
            set
            {
                this.Text = value;
            }
        }

        /// <summary>
        /// The combo box starts on the drop mode in force, "Replace" unless the host set DropMode.
        /// The allocation date is shown as set before the dialog opened.
        /// </summary>
        private void NavisionResAllocForm_Load(object sender, EventArgs e)
        {
            this.cbAction.SelectedIndex = this.cbAction.Items.IndexOf(this.dropMode);
            this.allocDateLabel.Text = "Allocation Date: " + this._allocDate.ToShortDateString();
        }

        /// <summary>
        /// ShowDetailsButton and DetailsButtonText are applied only when the form is first shown, so
        /// setting them later has no effect on an open dialog.
        /// </summary>
        private void NavisionResAllocForm_Shown(object sender, EventArgs e)
        {
            this.button2.Visible = this.showDetailsButton;
            this.button2.Text = this.detailsButtonText;
        }

        public bool ShowDetailsButton
        {
            set
            {
                this.showDetailsButton = value;
            }
        }

        /// <summary>
        /// When set, edits and drops are raised through DataChanged and not logged, so ChangesCount
        /// and the Get* accessors see none of them.
        /// </summary>
        public bool UseEvents
        {
            set
            {
                this.useEvents = value;
            }
        }

        /// <summary>
        /// Adding and removing handlers lock on the form instance, so subscriptions from different
        /// threads do not lose each other.
        /// </summary>
        public event DataChangedEvent DataChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.dataChanged = (DataChangedEvent) Delegate.Combine(this.dataChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.dataChanged = (DataChangedEvent) Delegate.Remove(this.dataChanged, value);
            }
        }

        /// <summary>
        /// Releases the designer component container, then the form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the grid events that carry editing and drag-and-drop, makes the Close button the
        /// form's cancel button so it ends ShowDialog, and adds the hidden drag panel before the
        /// grid so it is drawn above the grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.cbAction = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.allocDateLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.dragPanelFX = new GlassPanel.HorizontalGlassPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowDrop = true;
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(13, 42);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView1.Size = new System.Drawing.Size(685, 287);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseDown);
            this.dataGridView1.DragOver += new System.Windows.Forms.DragEventHandler(this.dataGridView1_DragOver);
            this.dataGridView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseMove);
            this.dataGridView1.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView1_CellValidating);
            this.dataGridView1.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellEndEdit);
            this.dataGridView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.dataGridView1_DragEnter);
            this.dataGridView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.dataGridView1_DragDrop);
            // 
            // cbAction
            // 
            this.cbAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAction.FormattingEnabled = true;
            this.cbAction.Items.AddRange(new object[] {
            "Add",
            "Replace",
            "Split"});
            this.cbAction.Location = new System.Drawing.Point(74, 12);
            this.cbAction.Name = "cbAction";
            this.cbAction.Size = new System.Drawing.Size(121, 21);
            this.cbAction.TabIndex = 1;
            this.cbAction.SelectedIndexChanged += new System.EventHandler(this.cbAction_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Operation";
            // 
            // allocDateLabel
            // 
            this.allocDateLabel.AutoSize = true;
            this.allocDateLabel.Location = new System.Drawing.Point(201, 15);
            this.allocDateLabel.Name = "allocDateLabel";
            this.allocDateLabel.Size = new System.Drawing.Size(83, 13);
            this.allocDateLabel.TabIndex = 4;
            this.allocDateLabel.Text = "Allocation Date:";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(623, 337);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "&Close";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Location = new System.Drawing.Point(501, 337);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(116, 23);
            this.button2.TabIndex = 6;
            this.button2.Text = "Availability &Details";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // dragPanelFX
            // 
            this.dragPanelFX.AlphaLevel = 40;
            this.dragPanelFX.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dragPanelFX.GlassColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.dragPanelFX.Location = new System.Drawing.Point(630, 12);
            this.dragPanelFX.Name = "dragPanelFX";
            this.dragPanelFX.PanelText = "Text";
            this.dragPanelFX.PanelTextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.dragPanelFX.Size = new System.Drawing.Size(68, 27);
            this.dragPanelFX.TabIndex = 2;
            this.dragPanelFX.Visible = false;
            // 
            // NavisionResAllocForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(710, 372);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.allocDateLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dragPanelFX);
            this.Controls.Add(this.cbAction);
            this.Controls.Add(this.dataGridView1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "NavisionResAllocForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.Shown += new System.EventHandler(this.NavisionResAllocForm_Shown);
            this.Load += new System.EventHandler(this.NavisionResAllocForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
