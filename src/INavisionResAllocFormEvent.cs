namespace NavisionResAllocForm
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The COM source interface named by the form's ComSourceInterfaces attribute: COM clients
    /// receive DataChanged through it.
    /// </summary>
    [Guid("b8ebf298-6cf2-45b9-bad8-d1f17db66796"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INavisionResAllocFormEvent
    {
        [DispId(1)]
        void DataChanged(string primaryKeyFrom, string primaryKeyTo, string columnNameFrom, string columnNameTo, string value, string action);
    }
}
