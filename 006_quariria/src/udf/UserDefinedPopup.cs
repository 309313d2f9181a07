/*
 * Caches the user-defined popup lists from the dbo.r_udp rows whose status is 0; each popup keeps
 * a comma-separated item string together with its split array. UserDefinedPopups.All builds one
 * shared list on first use and calls Load again on that same instance whenever it reports Expired.
 * Load stamps LastLoaded before reading, reuses an existing item with the same id and otherwise
 * adds a new one. Save on an item writes its item list back together with the current user name
 * and the server time.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;

using quariria.model;

namespace quariria.udf
{
    public class UserDefinedPopups : DataList
    {
        #region Private Methods

        private static UserDefinedPopups _all;

        #endregion Private Methods

        #region Properties

        /// <summary>
        /// Static property for global reference
        /// </summary>
        public static UserDefinedPopups All
        {
            get
            {
                // The first access creates and loads the list. Later accesses reload the same
                // instance in place once Expired is true, so existing references see the refreshed
                // items.
                if (_all == null)
                {
                    _all = new UserDefinedPopups(null);
                    _all.Load();
                }
                else
                    if (_all.Expired)
                        _all.Load();

                return _all;
            }
        }

        #endregion Properties

        #region Constructor

        public UserDefinedPopups(DataItem owner)
            : base(owner)
        {
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Runs the base refresh first, then reads the rows again through Load.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        public void Load()
        {
            // Stamped before the query runs, so the cache age is counted from the start of the
            // load.
            LastLoaded = DateTime.Now;   // Timestamp Cache

            DoBeginUpdate();

            lanvevel.DatabaseExtensions.with("select * from dbo.r_udp where [status] = 0", "", (IDataReader r) =>
            {
                // Matching by id updates existing items in place; the list is not cleared, so
                // items already present stay in it.
                UserDefinedPopup item = FindById(lanvevel.DatabaseExtensions.to<int>("udpid", r));
                if (item == null)
                {
                    item = Add<UserDefinedPopup>(lanvevel.DatabaseExtensions.to<int>("udpid", r), lanvevel.DatabaseExtensions.to<string>("name", r) ?? "");
                    // Dirty is cleared after Add and again after ItemList is set, so items just
                    // read from the database are not left flagged as changed.
                    item.Dirty = false;
                }

                item.ItemList = lanvevel.DatabaseExtensions.to<string>("itemlist", r) ?? "";

                item.Dirty = false;
            });

            DoEndUpdate();
        }

        /// <summary>
        /// Find reference to UserDefinedPopup by id
        /// </summary>
        /// <param name="id">id of item to find</param>
        /// <returns>UserDefinedPopup or null if not found</returns>
        public UserDefinedPopup FindById(int? id)
        {
            return FindById<UserDefinedPopup>(id);
        }

        /// <summary>
        /// Find reference to UserDefinedPopup by name
        /// </summary>
        /// <param name="name">name of item to find</param>
        /// <returns>UserDefinedPopup or null if not found</returns>
        public UserDefinedPopup FindByName(string name)
        {
            return FindByName<UserDefinedPopup>(name);
        }

        #endregion Public Methods
    }

    public class UserDefinedPopup : DataItem
    {
        #region Private Properties

        private string _itemList;
        /// <summary>
        /// The split form of _itemList, rebuilt whenever ItemList changes; it stays null until the
        /// first assignment.
        /// </summary>
        private string[] _items;

        #endregion Private Properties

        #region Properties

        public string ItemList
        {
            get { return _itemList; }
            set
            {
                if (value != _itemList)
                {
                    _itemList = value;
                    // Entries are not trimmed: "a, b" gives "a" and " b", and "" gives a single
                    // empty entry. A null value throws here.
                    _items = _itemList.Split(',');
                    DoDataChanged();
                }
            }
        }

        public string[] Items { get { return _items; } }

        #endregion Properties

        #region Public Methods

        public override void Save()
        {
            // Only updates an existing row by id: it writes the item list, the connector's user
            // name as modifier and the server's getdate() as the update time. There is no insert
            // path.
            lanvevel.DatabaseExtensions.with("update dbo.r_udp set [itemlist] = @itemlist, [modifier] = @user, [updated] = getdate() where [udpid] = @id", "@itemlist varchar(max), @user varchar(max), @id int", _itemList, lanvevel.DatabaseConnector.UserName, _id);
        }

        #endregion Public Methods
    }
}
