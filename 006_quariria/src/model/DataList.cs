using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using lanvevel;
using quariria.viewinterfaces;

namespace quariria.model
{
    /// <summary>
    /// A list of DataItems with an index by id, the base of every cached list (Users.All,
    /// Providers.All …). The static All getters reload a list when Expired says so; the grid that
    /// shows a list asks it for columns, filters and colours through the virtual members.
    /// </summary>
    public class DataList : IEnumerable
    {
        /// <summary>
        /// How long a loaded list stays current when its class has no better test.
        /// </summary>
        private static readonly TimeSpan ExpiryTime = TimeSpan.FromMinutes(5);

        protected DataItem _owner;
        protected List<DataItem> _list = new List<DataItem>();
        private readonly Dictionary<int?, DataItem> _idHash = new Dictionary<int?, DataItem>();
        private int _updating;
        private int _selectedIndex = -1;

        public DataList(DataItem owner)
        {
            _owner = owner;
        }

        public event DataChangedDelegate DataChanged;
        public event ColumnsChangedDelegate ColumnsChanged;
        public event BeginUpdateDelegate BeginUpdate;
        public event EndUpdateDelegate EndUpdate;
        public event SelectedChangedDelegate SelectedChanged;

        public DataItem Owner { get { return _owner; } }

        public List<DataItem> List { get { return _list; } }

        /// <summary>
        /// The items by id, kept in step with List by Add, Clear and RefreshHash; Add on it throws
        /// for an id already there.
        /// </summary>
        public Dictionary<int?, DataItem> IdHash { get { return _idHash; } }

        public DataItem this[int index] { get { return _list[index]; } }

        public virtual int Count { get { return _list.Count; } }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #region loading and expiry

        /// <summary>
        /// Stamped by the loaders before they read.
        /// </summary>
        public DateTime LastLoaded { get; set; }

        /// <summary>
        /// When CheckLastUpdated found a change: the time of the load before it, so that a loader
        /// can read only the rows changed since then.
        /// </summary>
        public DateTime? LastUpdated { get; protected set; }

        public virtual bool Expired
        {
            get { return DateTime.Now - LastLoaded > ExpiryTime; }
        }

        /// <summary>
        /// True when a row of any of the tables was updated (its [updated] column) after the list
        /// was loaded.
        /// </summary>
        protected bool CheckLastUpdated(params string[] tables)
        {
            string sql = "select max([updated]) as [updated] from (" + string.Join(" union all ", tables.Select(t => "select max([updated]) as [updated] from [dbo].[" + t.Replace("]", "]]") + "]")) + ") u";
            DateTime? updated = DatabaseExtensions.Scaler<DateTime?>(sql, null);
            if (updated == null || updated.Value <= LastLoaded) return false;
            LastUpdated = LastLoaded;
            return true;
        }

        /// <summary>
        /// Marks the data as needing to be loaded again; the overrides then load.
        /// </summary>
        public virtual void Refresh()
        {
            LastLoaded = DateTime.MinValue;
        }

        public virtual void Load()
        {
        }

        public void Clear()
        {
            _list.Clear();
            _idHash.Clear();
            DoDataChanged();
        }

        /// <summary>
        /// Rebuilds IdHash from List, after a save gave an item its id.
        /// </summary>
        public void RefreshHash()
        {
            _idHash.Clear();
            foreach (DataItem item in _list)
                if (item.Id.HasValue) _idHash[item.Id] = item;
        }

        public void ResetFlagged()
        {
            foreach (DataItem item in _list) item.Flagged = false;
        }

        #endregion

        #region notifications

        public void DoBeginUpdate()
        {
            if (_updating++ == 0) BeginUpdate?.Invoke();
        }

        public void DoEndUpdate()
        {
            if (_updating > 0 && --_updating == 0)
            {
                EndUpdate?.Invoke();
                DataChanged?.Invoke();
            }
        }

        /// <summary>
        /// Tells the grid; held back between DoBeginUpdate and DoEndUpdate.
        /// </summary>
        public void DoDataChanged()
        {
            if (_updating == 0) DataChanged?.Invoke();
        }

        public void DoColumnsChanged()
        {
            ColumnsChanged?.Invoke();
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { if (value != _selectedIndex) { _selectedIndex = value; SelectedChanged?.Invoke(); } }
        }

        #endregion

        #region adding and finding

        public T Add<T>(int? id, string name) where T : DataItem, new()
        {
            T item = new T();
            item.Id = id;
            item.Name = name ?? "";
            return Add(item);
        }

        public T Add<T>(int? id) where T : DataItem, new()
        {
            return Add<T>(id, "");
        }

        public T Add<T>() where T : DataItem, new()
        {
            return Add<T>(null, "");
        }

        /// <summary>
        /// Appends the item and indexes it by id when it has one.
        /// </summary>
        public T Add<T>(T item) where T : DataItem
        {
            item.DataList = this;
            _list.Add(item);
            if (item.Id.HasValue) _idHash[item.Id] = item;
            DoDataChanged();
            return item;
        }

        public T FindById<T>(int? id) where T : DataItem
        {
            DataItem item;
            return id.HasValue && _idHash.TryGetValue(id, out item) ? item as T : null;
        }

        public T FindByName<T>(string name) where T : DataItem
        {
            return (T)_list.Find(i => i is T && string.Equals(i.Name, name, StringComparison.CurrentCultureIgnoreCase));
        }

        public T FindByItem<T>(T item) where T : DataItem
        {
            return item == null ? null : (T)_list.Find(i => i == item || (item.Id.HasValue && i.Id == item.Id && i is T));
        }

        /// <summary>
        /// Adds items that stay owned by the list they came from, as a filtered copy holds them.
        /// </summary>
        public void AddItems(IEnumerable<DataItem> items)
        {
            foreach (DataItem item in items)
            {
                _list.Add(item);
                if (item.Id.HasValue) _idHash[item.Id] = item;
            }
            DoDataChanged();
        }

        public bool Contains(int? id)
        {
            return _list.Exists(i => i.Id == id);
        }

        /// <summary>
        /// The ids wrapped in commas, e.g. ",3,7,", for "in (0" + IDList + "0)" and for
        /// Contains("," + id + ",").
        /// </summary>
        public string IDList
        {
            get { return "," + string.Concat(_list.Where(i => i.Id.HasValue).Select(i => i.Id + ",")); }
        }

        /// <summary>
        /// Orders the items by their display text.
        /// </summary>
        public virtual void Sort()
        {
            _list.Sort((x, y) => string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase));
            DoDataChanged();
        }

        #endregion

        #region filtering

        /// <summary>
        /// Case-insensitive: the text to match at the start.
        /// </summary>
        public Regex MatchesRegex(string match)
        {
            return new Regex("^" + Regex.Escape(match ?? ""), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A new list of the same items that pass; this base matches the display text.
        /// </summary>
        public virtual DataList Filter(string type, string match)
        {
            Regex regex = MatchesRegex(match);
            DataList result = new DataList(null);
            result.AddItems(_list.Where(i => regex.IsMatch(i.ToString())));
            return result;
        }

        /// <summary>
        /// Filter's result, or null when nothing passes.
        /// </summary>
        public DataList Match(string type, string match)
        {
            DataList result = Filter(type, match);
            return result != null && result.Count > 0 ? result : null;
        }

        /// <summary>
        /// "Group:option,option;Group2:…" for the grid's filter menus.
        /// </summary>
        public virtual string AvailableFilterTypes() { return ""; }

        /// <summary>
        /// Comma list of the types a typed text filters on, e.g. "Name,Code".
        /// </summary>
        public virtual string AvailableTextFilterTypes() { return "Name"; }

        #endregion

        #region adding on the fly

        /// <summary>
        /// The host's dialog that adds a new entry of this list's kind.
        /// </summary>
        public IAddOnFly AddOnFly { get; set; }

        /// <summary>
        /// Shows the add dialog; the new item's id, or null when nothing was added.
        /// </summary>
        public virtual int? ShowAddOnFly(string text)
        {
            return null;
        }

        public virtual bool DisplayNewButton()
        {
            return AddOnFly != null;
        }

        #endregion

        #region grid layout

        public virtual string[] ColumnNames(int columnMode) { return new string[] { "Name" }; }
        public virtual int[] ColumnWidths(int columnMode) { return new int[] { 240 }; }
        public virtual ColumnType[] ColumnTypes(int columnMode) { return ColumnNames(columnMode).Select(c => ColumnType.Text).ToArray(); }
        public virtual bool ColumnAlignRight(int column) { return false; }
        public virtual bool ColumnFrozen(int column) { return false; }
        public virtual bool RowFrozen(int row) { return false; }
        public virtual int GetRowHeight(int row) { return 0; }
        public virtual float[] GetTabStops() { return new float[0]; }
        public virtual Colour GetBackColour(int column, int row) { return SystemColours.Window; }
        public virtual Colour GetForeColour(int column, int row) { return SystemColours.WindowText; }

        /// <summary>
        /// Index of the first row whose text starts with the given text, or -1.
        /// </summary>
        public virtual int FindText(string text)
        {
            Regex regex = MatchesRegex(text);
            return _list.FindIndex(i => regex.IsMatch(i.ToString()));
        }

        #endregion
    }
}
