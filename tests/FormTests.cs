/*
 * Drives the allocation form through xUnit on a real message loop. NewForm fills the form with the
 * calls a host would make, and Show opens it modally and runs one step from its Shown event.
 * WhenModal polls with a timer for a message box or details dialog that a step opens, and closes
 * it so the step can return. Drags reach the grid's protected handlers by reflection. Parallel
 * runs are off for the assembly, so only one dialog and its timer are live at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NavisionResAllocForm;
using Xunit;
using ResAllocForm = NavisionResAllocForm.NavisionResAllocForm;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the real dialog as ShowForm sets it up: each test acts on the open form from a Shown
/// handler and closes it. Jobs J1 and J2 by resources R1 and R2, and J3 with no hours; R1 has 2 hours
/// left, R2 4.
/// </summary>
public class FormTests
{
    /// <summary>
    /// The only availability date; details rows are compared with its default ToString, the text
    /// Convert.ToString gives for a DateTime cell.
    /// </summary>
    private static readonly DateTime Date = new DateTime(2026, 12, 14);

    private static ResAllocForm NewForm()
    {
        ResAllocForm form = new ResAllocForm();
        form.CreateTable();
        // Arguments are name, caption, type name, comma-separated flags and a resource number; the
        // first test shows PrimaryKey,Frozen without Editable giving a frozen read-only key
        // column, and Sizeable making R2 resizable.
        form.CreateTableColumn("No", "Job No.", "System.String", "PrimaryKey,Frozen", "");
        form.CreateTableColumn("Description", "Description", "System.String", "Sizeable,Editable,AllowDrag", "");
        form.CreateTableColumn("R1", "Anna", "System.Double", "Editable,AllowDrag", "R1");
        form.CreateTableColumn("R2", "Ben", "System.Double", "Sizeable,Editable,AllowDrag", "R2");
        // Cells are set half by index and half by name, and the text reaches the double columns as
        // numbers: J1 gets R1 2 and R2 3, J2 gets R1 4 and R2 1.
        foreach (string[] values in new[] { new[] { "J1", "Roof", "2", "3" }, new[] { "J2", "Kitchen", "4", "1" } })
        {
            form.InitNewRow();
            form.SetRowValue(0, values[0]);
            form.SetRowValueByColumnName("Description", values[1]);
            form.SetRowValueByColumnName("R1", values[2]);
            form.SetRowValue(3, values[3]);
            form.SaveRecord();
        }
        // J3 sets only its key, so its other cells stay empty for the tests that edit or drop onto
        // them.
        form.InitNewRow();
        form.SetRowValue(0, "J3");
        form.SaveRecord();
        // Only one record per resource is accepted; SameResourceTwiceThrows adds R1 again and
        // expects ConstraintException.
        form.AddAvailabilityRecord("R1", "Anna", Date, 2.0);
        form.AddAvailabilityRecord("R2", "Ben", Date, 4.0);
        return form;
    }

    /// <summary>Shows the dialog, runs act on it once it is open, closes it and returns ShowForm's count.</summary>
    private static int Show(ResAllocForm form, Action<DataGridView> act)
    {
        // An exception from the Shown handler is kept here and rethrown with its original stack
        // after ShowForm returns, so it fails the test.
        Exception error = null;
        form.Shown += delegate
        {
            DataGridView grid = (DataGridView) form.Controls["dataGridView1"];
            try
            {
                act(grid);
            }
            catch (Exception ex)
            {
                // A failed step may leave an edit open that would keep the dialog from closing.
                error = ex;
                grid.CancelEdit();
            }
            // Close runs after failures too; without it ShowForm would never return and the test
            // would hang.
            form.Close();
        };
        // ShowForm blocks until the form closes; the tests match its result against the logged
        // changes.
        int count = form.ShowForm();
        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
        return count;
    }

    /// <summary>Runs act; inspects and closes a modal form that it opens, and tells whether one opened.</summary>
    private static bool WhenModal(Action act, Action<Form> inspect)
    {
        // Forms open before act are remembered, so the first new visible form is taken to be the
        // one act opened.
        List<Form> before = Application.OpenForms.Cast<Form>().ToList();
        Form opened = null;
        Exception error = null;
        // A Windows Forms timer ticks on the UI thread inside the modal loop that act starts, so
        // the handler runs while act is still blocked.
        Timer timer = new Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            opened = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
            if (opened != null)
            {
                timer.Stop();
                try
                {
                    inspect(opened);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // Closing the new form ends the modal call inside act, so act can return.
                opened.Close();
            }
        };
        timer.Start();
        act();
        timer.Dispose();
        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
        return opened != null;
    }

    private static void Edit(DataGridView grid, int row, int column, string text)
    {
        grid.CurrentCell = grid[column, row];
        grid.BeginEdit(true);
        // EditingControl is null when no edit could begin, as on the read-only key column, so Edit
        // then throws.
        grid.EditingControl.Text = text;
        // EndEdit commits through the form's checks, so a refused value shows its message box
        // here, and callers cancel the edit afterwards.
        grid.EndEdit();
    }

    private static void Call(DataGridView grid, string method, EventArgs e)
    {
        // The protected handler is picked by the exact runtime type of e; with no matching
        // overload GetMethod returns null and the call throws.
        typeof(DataGridView).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(grid, new object[] { e });
    }

    private static Point Center(DataGridView grid, int row, int column)
    {
        Rectangle cell = grid.GetCellDisplayRectangle(column, row, false);
        return new Point(cell.X + (cell.Width / 2), cell.Y + (cell.Height / 2));
    }

    /// <summary>
    /// Clicks the source cell and presses on it again, then drops its text on the target cell: the
    /// drag takes the second press's release. Mono begins an edit on that press, where Windows waits
    /// for the click that the drag takes, so the edit is cancelled.
    /// </summary>
    private static void Drag(DataGridView grid, int fromRow, int fromColumn, int toRow, int toColumn)
    {
        Point from = Center(grid, fromRow, fromColumn);
        MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0);
        Call(grid, "OnMouseDown", press);
        Call(grid, "OnMouseUp", press);
        Call(grid, "OnMouseDown", press);
        // Drag event coordinates are in screen space, unlike the client-space mouse arguments
        // above, hence PointToScreen.
        Point to = grid.PointToScreen(Center(grid, toRow, toColumn));
        // The dropped text is the source value passed through Convert.ToString, so an empty DBNull
        // cell drops an empty string.
        DataObject data = new DataObject(DataFormats.StringFormat, Convert.ToString(grid[fromColumn, fromRow].Value));
        Call(grid, "OnDragDrop", new DragEventArgs(data, 0, to.X, to.Y, DragDropEffects.Move, DragDropEffects.Move));
        grid.CancelEdit();
    }

    /// <summary>The logged change at a position: keys, column names, action and value.</summary>
    private static string[] Change(ResAllocForm form, int position)
    {
        // The order matches the arrays the tests compare: from and to key, from and to column,
        // action, value.
        return new[] { form.GetPrimaryKeyValueFrom(position), form.GetPrimaryKeyValueTo(position), form.GetColumnNameFrom(position), form.GetColumnNameTo(position), form.GetAction(position), form.GetValue(position) };
    }

    /// <summary>Opens the details dialog and returns its title, then its headers and rows as text.</summary>
    private static List<string> Details(ResAllocForm form)
    {
        List<string> seen = new List<string>();
        // PerformClick blocks while the details dialog is open, so the dialog is read inside
        // inspect: seen[0] is the title, seen[1] the headers, then the rows.
        WhenModal(() => ((Button) form.Controls["button2"]).PerformClick(), details =>
        {
            DataGridView grid = details.Controls.OfType<DataGridView>().Single();
            seen.Add(details.Text);
            seen.Add(string.Join("|", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)));
            foreach (DataGridViewRow row in grid.Rows)
            {
                seen.Add(string.Join("|", row.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value))));
            }
        });
        return seen;
    }

    [Fact]
    public void ShowFormBuildsOneGridColumnPerTableColumnAndBindsTheRows()
    {
        ResAllocForm form = NewForm();
        Show(form, grid =>
        {
            Assert.Equal(new[] { "Job No.", "Description", "Anna", "Ben" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(new[] { true, false, false, false }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Frozen));
            Assert.Equal(new[] { true, false, false, false }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.ReadOnly));
            Assert.Equal(DataGridViewTriState.True, grid.Columns[3].Resizable);
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal("Kitchen", grid[1, 1].Value);
            Assert.Equal(1.0, grid[3, 1].Value);
        });
    }

    [Fact]
    public void SameResourceTwiceThrows()
    {
        ResAllocForm form = NewForm();
        Assert.Throws<ConstraintException>(() => form.AddAvailabilityRecord("R1", "Anna", Date, 8.0));
    }

    [Fact]
    public void OpensWithTheHostsCaptionDateDropModeAndButtonText()
    {
        ResAllocForm form = NewForm();
        form.FormCaption = "Allocation";
        form.AllocationDate = Date;
        form.DropMode = "Add";
        form.DetailsButtonText = "Hours";
        Show(form, grid =>
        {
            Assert.Equal("Allocation", form.Text);
            Assert.Equal("Allocation Date: " + Date.ToShortDateString(), form.Controls["allocDateLabel"].Text);
            Assert.Equal("Add", form.DropMode);
            Assert.Equal("Add", form.Controls["cbAction"].Text);
            Assert.Equal("Hours", form.Controls["button2"].Text);
        });
    }

    [Fact]
    public void EditIsLoggedAsReplaceAndLeavesEightMinusTheColumnTotal()
    {
        ResAllocForm form = NewForm();
        form.DetailsFormCaption = "Availability";
        List<string> details = null;
        int count = Show(form, grid =>
        {
            // Lowering J2 from 4 to 3 fits though R1 has only 2 hours left; J3's cell is empty.
            Assert.False(WhenModal(() => Edit(grid, 1, 2, "3"), box => { }));
            // J3's empty cell counts as no hours, so entering 1 uses 1 of R1's 2 hours.
            Edit(grid, 2, 2, "1");
            details = Details(form);
        });
        Assert.Equal(2, count);
        Assert.Equal("Replace", form.GetAction(1));
        // R1's column ends at 2 + 3 + 1 = 6 hours, so 8 - 6 = 2 remain, as at the start; seen[2]
        // is the first details row.
        Assert.Equal("R1|Anna|" + Date + "|2", details[2]);
    }

    [Fact]
    public void EditOverTheRemainingHoursIsRefused()
    {
        ResAllocForm form = NewForm();
        string title = null;
        int count = Show(form, grid =>
        {
            // Add mode tests 2 + 1 against R1's 2 hours left.
            ((ComboBox) form.Controls["cbAction"]).SelectedIndex = 0;
            WhenModal(() => Edit(grid, 0, 2, "1"), box => title = box.Text);
            grid.CancelEdit();
            // After the refusal and the cancel the cell still holds 2 and nothing was logged, so
            // ShowForm returns 0.
            Assert.Equal(2.0, grid[2, 0].Value);
        });
        Assert.Equal("Error", title);
        Assert.Equal(0, count);
    }

    [Fact]
    public void DragMovesHoursToAnotherJobAndResourceWithinItsRemainingHours()
    {
        ResAllocForm form = NewForm();
        List<string> details = null;
        string title = null;
        int count = Show(form, grid =>
        {
            // 3 hours of J1 / R2 do not fit into R1's 2 hours left.
            WhenModal(() => Drag(grid, 0, 3, 1, 2), box => title = box.Text);
            Assert.Equal(new object[] { 2.0, 3.0, 4.0, 1.0 }, new[] { grid[2, 0].Value, grid[3, 0].Value, grid[2, 1].Value, grid[3, 1].Value });
            // J2/R2 moves its 1 hour onto J1/R1 in Replace mode: the target goes from 2 to 1 and
            // the source to 0.
            Drag(grid, 1, 3, 0, 2);
            Assert.Equal(new object[] { 1.0, 3.0, 4.0, 0.0 }, new[] { grid[2, 0].Value, grid[3, 0].Value, grid[2, 1].Value, grid[3, 1].Value });
            details = Details(form);
            // Add onto J3's empty cell, then text between rows of a text column.
            ((ComboBox) form.Controls["cbAction"]).SelectedIndex = 0;
            // J1/R1 now holds 1, which Add puts onto J3's empty R1 cell within R1's 3 remaining
            // hours, leaving J1/R1 at 0.
            Drag(grid, 0, 2, 2, 2);
            form.CheckAvailability = false;
            Drag(grid, 0, 1, 1, 1);
            Assert.Equal(new object[] { "", "Roof", 0.0, 1.0 }, new[] { grid[1, 0].Value, grid[1, 1].Value, grid[2, 0].Value, grid[2, 2].Value });
        });
        Assert.Equal("Error", title);
        // Each accepted drag logs one entry and the refused first drag logs none.
        Assert.Equal(3, count);
        Assert.Equal(new[] { "J2", "J1", "R2", "R1", "Replace", "1" }, Change(form, 0));
        // Details were read after the second drag: R1 holds 1 + 4 = 5, leaving 8 - 5 = 3, and R2
        // holds 3 + 0 = 3, leaving 5.
        Assert.Equal(new[] { "R1|Anna|" + Date + "|3", "R2|Ben|" + Date + "|5" }, details.Skip(2));
    }

    [Fact]
    public void OperationBoxSetsTheDropMode()
    {
        ResAllocForm form = NewForm();
        Show(form, grid =>
        {
            ComboBox operation = (ComboBox) form.Controls["cbAction"];
            operation.SelectedIndex = 0;
            Assert.Equal("Add", form.DropMode);
            operation.SelectedIndex = 2;
            Assert.Equal("Split", form.DropMode);
        });
    }

    [Fact]
    public void DetailsListEachResourceUnderItsCaptions()
    {
        ResAllocForm form = NewForm();
        form.DetailsFormCaption = "Availability";
        List<string> details = null;
        Show(form, grid => details = Details(form));
        // The details headers are the availability table's captions, not its column names.
        Assert.Equal(new[] { "Availability", "No.|Name|Date|Hours Available", "R1|Anna|" + Date + "|2", "R2|Ben|" + Date + "|4" }, details);
    }

    [Fact]
    public void ChangesAreReadBackByZeroBasedPosition()
    {
        ResAllocForm form = NewForm();
        Show(form, grid =>
        {
            Edit(grid, 0, 2, "1");
            // A column that is no resource is logged and leaves the availability alone.
            Edit(grid, 1, 1, "Attic");
        });
        Assert.Equal(2, form.ChangesCount());
        Assert.Equal(new[] { "J1", "J1", "R1", "R1", "Replace", "1" }, Change(form, 0));
        Assert.Equal(new[] { "J2", "J2", "Description", "Description", "Replace", "Attic" }, Change(form, 1));
    }

    [Fact]
    public void UseEventsRaisesDataChangedAndLogsNothing()
    {
        ResAllocForm form = NewForm();
        List<string> raised = new List<string>();
        form.UseEvents = true;
        form.DropMode = "Add";
        form.DataChanged += (keyFrom, keyTo, columnFrom, columnTo, value, action) => raised.Add(string.Join("|", keyFrom, keyTo, columnFrom, columnTo, value, action));
        int count = Show(form, grid => Edit(grid, 1, 3, "2"));
        // A typed edit is reported as Replace even with DropMode Add, and with UseEvents on
        // nothing is logged, so ShowForm returns 0.
        Assert.Equal(new[] { "J2|J2|R2|R2|2|Replace" }, raised);
        Assert.Equal(0, count);
    }

    [Fact]
    public void ComInterfacesCoverThePublicSurface()
    {
        Type type = typeof(ResAllocForm);
        InterfaceMapping map = type.GetInterfaceMap(typeof(INavisionResAllocForm));
        // Property accessors count as public methods; apart from the _DataChanged handlers, each
        // must implement INavisionResAllocForm.
        IEnumerable<MethodInfo> publicMembers = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => !m.Name.EndsWith("_DataChanged"));
        Assert.Empty(publicMembers.Except(map.TargetMethods));
        string sourceName = type.GetCustomAttribute<ComSourceInterfacesAttribute>().Value;
        Type source = Type.GetType(sourceName, true);
        Assert.Equal(ComInterfaceType.InterfaceIsIDispatch, source.GetCustomAttribute<InterfaceTypeAttribute>().Value);
        // The dispatch interface's DataChanged must take the same parameter types, in the same
        // order, as the DataChangedEvent delegate.
        Assert.Equal(typeof(DataChangedEvent).GetMethod("Invoke").GetParameters().Select(p => p.ParameterType), source.GetMethod("DataChanged").GetParameters().Select(p => p.ParameterType));
    }
}
