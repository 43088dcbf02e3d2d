/*
 * Holds one column's definition as a fixed set of values. The constructor stores each argument
 * once, and the read-only properties hand them back unchanged, so an instance cannot change after
 * it is built.
 */
namespace NavisionResAllocForm
{
    /// <summary>
    /// The definition of one table column as CreateTableColumn received it: the resource number of
    /// an hours column is its comment.
    /// </summary>
    public class DataColumnInfo
    {
        private string columnName;
        /// <summary>
        /// A type name kept as a string; nothing here resolves it to a Type.
        /// </summary>
        private string columnDataTypeName;
        private string columnComment;
        private bool sizeable;
        private bool editable;
        private bool frozen;
        private bool allowDrag;
        private bool isPrimaryKey;

        /// <summary>
        /// Arguments are stored as given with no checks. Null strings stay null, and the flags are
        /// independent, so nothing here rejects combinations such as an editable primary key.
        /// </summary>
        public DataColumnInfo(string columnName, string columnDataTypeName, string columnComment, bool sizeable, bool editable, bool frozen, bool allowDrag, bool isPrimaryKey)
        {
            this.columnName = columnName;
            this.columnDataTypeName = columnDataTypeName;
            this.columnComment = columnComment;
            this.sizeable = sizeable;
            this.editable = editable;
            this.frozen = frozen;
            this.allowDrag = allowDrag;
            this.isPrimaryKey = isPrimaryKey;
        }

        public string ColumnName
        {
            get
            {
                return this.columnName;
            }
        }

        public string ColumnDataTypeName
        {
            get
            {
                return this.columnDataTypeName;
            }
        }

        public string ColumnComment
        {
            get
            {
                return this.columnComment;
            }
        }

        /// <summary>
        /// These flags only report what the constructor stored; acting on them is left to the code
        /// that reads them.
        /// </summary>
        public bool Sizeable
        {
            get
            {
                return this.sizeable;
            }
        }

        public bool Editable
        {
            get
            {
                return this.editable;
            }
        }

        public bool Frozen
        {
            get
            {
                return this.frozen;
            }
        }

        public bool AllowDrag
        {
            get
            {
                return this.allowDrag;
            }
        }

        public bool IsPrimaryKey
        {
            get
            {
                return this.isPrimaryKey;
            }
        }
    }
}
