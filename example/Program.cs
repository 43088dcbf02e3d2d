/*
 * Builds a jobs-by-resources table in the form, records each resource's remaining hours, applies
 * captions and the command-line options, and shows the dialog. Rows are filled by column position,
 * so the columns must be created in the same order as the job array's fields. Afterwards each
 * returned change is read back by its index and printed in the same format as a live event.
 */
namespace Example
{
    using System;
    using NavisionResAllocForm;
    using ResAllocForm = NavisionResAllocForm.NavisionResAllocForm;

    /// <summary>
    /// Plays the ERP client's part: fills the dialog with jobs by resources, shows it, and prints
    /// what the user changed. "events" as an argument reports the changes as they happen; "Add",
    /// "Replace" or "Split" sets the drop mode.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Index i of both arrays describes the same resource.
        /// </summary>
        private static readonly string[] resourceNos = { "R1", "R2", "R3" };
        private static readonly string[] resourceNames = { "Anna", "Ben", "Carl" };
        /// <summary>
        /// Each row holds one value per table column in creation order: job number, description,
        /// then the hours for R1, R2 and R3, as text.
        /// </summary>
        private static readonly string[,] jobs = {
            { "J1", "Roof repair", "2", "3", "0" },
            { "J2", "Kitchen", "1", "1", "4" },
            { "J3", "Garden fence", "0", "2", "1" },
        };

        /// <summary>
        /// Windows Forms drag and drop needs a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            ResAllocForm form = new ResAllocForm();
            form.CreateTable();
            form.CreateTableColumn("JobNo", "Job No.", "System.String", "PrimaryKey,Frozen", "");
            form.CreateTableColumn("Description", "Description", "System.String", "Sizeable", "");
            for (int i = 0; i < resourceNos.Length; i++)
            {
                form.CreateTableColumn(resourceNos[i], resourceNames[i], "System.Double", "Sizeable,Editable,AllowDrag", resourceNos[i]);
            }
            for (int row = 0; row < jobs.GetLength(0); row++)
            {
                form.InitNewRow();
                for (int column = 0; column < jobs.GetLength(1); column++)
                {
                    form.SetRowValue(column, jobs[row, column]);
                }
                form.SaveRecord();
            }
            for (int i = 0; i < resourceNos.Length; i++)
            {
                double total = 0.0;
                for (int row = 0; row < jobs.GetLength(0); row++)
                {
                    // Resource i's hours sit at array column i + 2, after the key and description.
                    // For R2: 3 + 1 + 2 = 6, so 8.0 - 6 = 2.0 hours are recorded as available.
                    total += Convert.ToDouble(jobs[row, i + 2]);
                }
                form.AddAvailabilityRecord(resourceNos[i], resourceNames[i], DateTime.Today, 8.0 - total);
            }
            form.FormCaption = "Resource Allocation";
            form.AllocationDate = DateTime.Today;
            form.DetailsFormCaption = "Resource Availability";
            form.DetailsButtonText = "Resource &Hours";
            // Arguments are applied in order, so if several drop modes are given, the last one is
            // the one set.
            foreach (string arg in args)
            {
                if (arg == "events")
                {
                    form.UseEvents = true;
                    form.DataChanged += new DataChangedEvent(PrintChange);
                }
                else
                {
                    form.DropMode = arg;
                }
            }
            int count = form.ShowForm();
            Console.WriteLine("ShowForm returned " + count);
            // Changes are numbered 0 to count - 1, and each field is fetched separately by that
            // number.
            for (int i = 0; i < count; i++)
            {
                PrintChange(form.GetPrimaryKeyValueFrom(i), form.GetPrimaryKeyValueTo(i), form.GetColumnNameFrom(i), form.GetColumnNameTo(i), form.GetValue(i), form.GetAction(i));
            }
        }

        private static void PrintChange(string primaryKeyFrom, string primaryKeyTo, string columnNameFrom, string columnNameTo, string value, string action)
        {
            Console.WriteLine($"{primaryKeyFrom} -> {primaryKeyTo}, {columnNameFrom} -> {columnNameTo}: {action} {value}");
        }
    }
}
