namespace NavisionResAllocForm
{
    /// <summary>
    /// Raised for each change while UseEvents is set: the row keys and column names the hours moved
    /// from and to, the value, and the action (the drop mode).
    /// </summary>
    public delegate void DataChangedEvent(string primaryKeyFrom, string primaryKeyTo, string columnNameFrom, string columnNameTo, string value, string action);
}
