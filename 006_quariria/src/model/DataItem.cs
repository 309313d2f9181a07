using lanvevel;

namespace quariria.model
{
    /// <summary>
    /// One row of a cached list: id, display name and status (0 active, 1 inactive, 2 deleted),
    /// the Dirty flag that setters raise through DoDataChanged, and the tree-grid flags.
    /// </summary>
    public class DataItem : IIdentifiable
    {
        protected int? _id;
        protected string _name = "";
        protected byte _status;
        protected DataList _dataList;
        protected bool _primary, _header, _single, _expanded;

        public int? Id { get { return _id; } set { _id = value; } }

        public string Name
        {
            get { return _name; }
            set { if (value != _name) { _name = value; DoDataChanged(); } }
        }

        public byte Status
        {
            get { return _status; }
            set { if (value != _status) { _status = value; DoDataChanged(); } }
        }

        public bool Dirty { get; set; }

        /// <summary>
        /// The list that holds the item; set when the list adds it.
        /// </summary>
        public DataList DataList { get { return _dataList; } set { _dataList = value; } }

        public bool Primary { get { return _primary; } set { _primary = value; } }
        public bool Header { get { return _header; } set { _header = value; } }
        public bool Single { get { return _single; } set { _single = value; } }
        public bool Expanded { get { return _expanded; } set { _expanded = value; } }

        /// <summary>
        /// Marks rows seen by an incremental load; see DataList.ResetFlagged.
        /// </summary>
        public bool Flagged { get; set; }

        public event DataChangedDelegate DataChanged;

        /// <summary>
        /// Marks the item changed and notifies its list, which tells the grid.
        /// </summary>
        public void DoDataChanged()
        {
            Dirty = true;
            DataChanged?.Invoke();
            _dataList?.DoDataChanged();
        }

        public virtual string[] ToStringArray(int columnMode)
        {
            return new string[] { _name };
        }

        public virtual string ToCell(int columnMode, int columnIndex)
        {
            string[] cells = ToStringArray(columnMode);
            return columnIndex >= 0 && columnIndex < cells.Length ? cells[columnIndex] : "";
        }

        public virtual string ToTabbedString()
        {
            return string.Join("\t", ToStringArray(0));
        }

        public virtual string ToCheckListBoxString()
        {
            return ToString();
        }

        public override string ToString()
        {
            return _name ?? "";
        }

        /// <summary>
        /// Persists the item; lists that are read only keep this empty base.
        /// </summary>
        public virtual void Save()
        {
        }

        /// <summary>
        /// Soft delete: the row stays, marked Deleted, for Save to write.
        /// </summary>
        public virtual bool Delete()
        {
            Status = DataState.Deleted;
            return true;
        }
    }
}
