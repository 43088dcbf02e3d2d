namespace NavisionResAllocForm
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The COM interface of the form. With ClassInterfaceType.None it is the only way a COM client
    /// reaches the class, so it declares every public method and property of the class.
    /// </summary>
    [Guid("d11a63b0-64d4-40e9-bfe8-98607fdf723e"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INavisionResAllocForm
    {
        int ChangesCount();

        void CreateTable();

        void CreateTableColumn(string columnName, string columnCaption, string columnType, string Attributes, string columnComment);

        int ShowForm();

        void AddAvailabilityRecord(string resourceNo, string resourceName, DateTime availabilityDate, double availableHours);

        string GetPrimaryKeyValueFrom(int changeId);

        string GetPrimaryKeyValueTo(int changeId);

        string GetColumnNameFrom(int changeId);

        string GetColumnNameTo(int changeId);

        string GetAction(int changeId);

        string GetValue(int changeId);

        void InitNewRow();

        void SaveRecord();

        void SetRowValue(int columnIndex, string columnValue);

        void SetRowValueByColumnName(string columnName, string columnValue);

        bool AllowDragBetweenColumns { set; }

        bool AllowDragBetweenRows { set; }

        DateTime AllocationDate { get; set; }

        bool CheckAvailability { set; }

        string DetailsButtonText { set; }

        string DetailsFormCaption { set; }

        string DropMode { get; set; }

        string FormCaption { set; }

        bool ShowDetailsButton { set; }

        bool UseEvents { set; }
    }
}
