/*
 * Holds the in-memory models for user-defined form configuration: a sortable list of preset fields
 * filtered by country when built, per-provider overrides kept in dbo.u_udcfieldprovover, and
 * ordered IF/THEN rules kept in dbo.u_udfrule. Each list derives from DataList and each item from
 * DataItem. Lists load rows for their Owner's id. On save, items insert when their id is unset or
 * below 1 and otherwise update, taking the foreign key from the owning list's Owner.Id. Rules keep
 * a contiguous Sort order that Rules.Sort renumbers after every change, round-trip through rule1
 * XML elements, and test field values numerically, as dates or as text.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

using quariria;
using quariria.model;
using quariria.viewinterfaces;

namespace quariria.udf
{
	public partial class PresetFields : DataList
	{
		/// <summary>
		/// Returns the first preset whose Name and Category both match, ignoring case and leading
		/// or trailing spaces on both sides, so "  Weight " in "vitals" matches Name "WEIGHT",
		/// Category "Vitals". Both arguments and every stored Name and Category must be non-null,
		/// because ToUpper is called on each.
		/// </summary>
		public PresetField FindByNameAndCategory(string name, string category)
		{
			return (PresetField)_list.Find(dataItem =>
			{
				var df = (PresetField)dataItem;
				return (df.Name.ToUpper().Trim() == name.ToUpper().Trim() && df.Category.ToUpper().Trim() == category.ToUpper().Trim());
			});
		}

		#region Interface Methods

		/// <summary>
		/// Orders presets by Category, then by Name within a category, with a null treated as an
		/// empty string so it sorts before any text; for example ("Labs","Zinc") comes before
		/// ("Vitals","Height"). DoDataChanged is raised after every sort.
		/// </summary>
		public override void Sort()
		{
			_list.Sort(delegate(DataItem x, DataItem y)
			{
				PresetField ix = (PresetField)x;
				PresetField iy = (PresetField)y;

				// string.CompareTo uses the current culture's ordering, so the result can differ
				// from plain ordinal order for accented or mixed-case text.
				var c = (ix.Category ?? "").CompareTo(iy.Category ?? "");
				if (c == 0)
					c = (ix.Name ?? "").CompareTo(iy.Name ?? "");

				return c;
			});
			DoDataChanged();
		}

		#endregion
	}

	public class PresetField : DataItem
	{
		#region Privates

        /// <summary>
        /// Text fields start as "" rather than null, so a preset skipped by the country test in the
        /// constructor still returns empty strings from its properties.
        /// </summary>
        private string _module = "";
        private string _category = "";
        private string _tableName = "";
        private string _fieldName = "";
        private string _fieldclass = "";
        private string _fieldType = "";
        /// <summary>
        /// Stays null until the constructor or the UPDID setter supplies a value.
        /// </summary>
        private int? _updID = null;
        private string _listItems = "";

		#endregion

		#region Properties

		/// <summary>
		/// Each setter in this region assigns and raises DoDataChanged only when the new value
		/// differs, so assigning the current value again sends no change notification.
		/// </summary>
		public string Module
		{
			get { return _module; }
            set { if (value != _module) { _module = value; DoDataChanged(); } }
		}

		public string Category
		{
			get { return _category; }
            set { if (value != _category) { _category = value; DoDataChanged(); } }
		}

		public string TableName
		{
			get { return _tableName; }
            set { if (value != _tableName) { _tableName = value; DoDataChanged(); } }
		}

        public string FieldName
        {
            get { return _fieldName; }
            set { if (value != _fieldName) { _fieldName = value; DoDataChanged(); } }
        }

        public string FieldClass
        {
            get { return _fieldclass; }
            set { if (value != _fieldclass) { _fieldclass = value; DoDataChanged(); } }
        }

        public string FieldType
        {
            get { return _fieldType; }
            set { if (value != _fieldType) { _fieldType = value; DoDataChanged(); } }
        }

        public int? UPDID
        {
            get { return _updID; }
            // For the nullable id, != treats null and a number as different and two nulls as
            // equal, so switching between null and a value notifies, while null to null does not.
            set { if (value != _updID) { _updID = value; DoDataChanged();}}
        }

        public string ListItems
        {
            get { return _listItems; }
            set { if (value != _listItems) { _listItems = value; DoDataChanged(); } }
        }

		#endregion

        #region Constructor

		public PresetField() { }

		/// <summary>
		/// The fields are filled only when countries is empty or contains the current country
		/// value. For any other country the preset keeps its empty defaults and its name is left
		/// unset. Contains is a substring test, so "X,Y" matches a current country of "X" or "Y".
		/// countries must not be null, since Contains is called on it whenever it is not "".
		/// </summary>
		public PresetField(string module, string countries, string category, string name, string tableName, string fieldName, string fieldclass, string fieldType, int? udpID, string listItems)
		{
			if (countries == "" || countries.Contains(Statics.Property.Get("{CURRENTCOUNTRY}")))
			{
				// Fields are written directly rather than through the properties, so construction
				// raises no DoDataChanged.
				_module = module;
				_category = category;
				_name = name;
				_tableName = tableName;
				_fieldName = fieldName;
				_fieldclass = fieldclass;
				_fieldType = fieldType;
				_updID = udpID;
                _listItems = listItems;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// A preset skipped by the country test shows the unset inherited name.
		/// </summary>
		public override string ToString()
		{
			return _name;
		}

		#endregion
	}

	// Provider Overrides
	public class ProviderOverrides : DataList
	{
		public ProviderOverrides(DataItem owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Wraps the id in a bare DataItem whose only set member is Id, so overrides for a field
		/// can be loaded and saved from its id alone.
		/// </summary>
		public ProviderOverrides(int ownerid)
			: base(new DataItem() { Id = ownerid })
		{
		}

		/// <summary>
		/// Clears first so a repeated load does not duplicate entries. Rows are read only when the
		/// owner has an id, otherwise the list stays empty. Each dbo.u_udcfieldprovover row for
		/// that field id becomes a ProviderOverride keyed by its own row id.
		/// </summary>
		public void Load()
		{
			Clear();

			if (Owner.Id.HasValue)
			{
				lanvevel.DatabaseExtensions.with(@"select [udcfieldprovoverid], [fk_provider_providerid], [items], [default] from dbo.u_udcfieldprovover where [fk_udcfield_udcfieldid] = @udcid", "@udcid int", (IDataReader r) =>
				{
					// The item is created with the row id and an empty name.
					var item = Add<ProviderOverride>(lanvevel.DatabaseExtensions.to<int>("udcfieldprovoverid", r), "");
					item.ProviderId = lanvevel.DatabaseExtensions.to<int>("fk_provider_providerid", r);
					item.Items = lanvevel.DatabaseExtensions.to<string>("items", r);
					item.Default = lanvevel.DatabaseExtensions.to<int>("default", r);
				}, Owner.Id);

				// ProviderOverrides does not override Sort, so this uses the ordering inherited
				// from DataList.
				Sort();
			}
		}

		/// <summary>
		/// Each override that has Dirty set decides for itself whether to insert or update.
		/// </summary>
		public void Save()
		{
			foreach (ProviderOverride p in _list)
				if (p.Dirty)
					p.Save();
		}

		/// <summary>
		/// Returns the first override for the provider, or null when none matches.
		/// </summary>
		public ProviderOverride FindByProviderId(int providerId)
		{
			return _list.OfType<ProviderOverride>().FirstOrDefault(po => po.ProviderId == providerId);
		}
	}

	/// <summary>
	/// One dbo.u_udcfieldprovover row: the items text and default for one provider. Its setters
	/// only assign and raise no change notification.
	/// </summary>
	public class ProviderOverride : DataItem
	{
		private int _providerId;
		private string _items;
		private int _default;

		public int ProviderId
		{
			get { return _providerId; }
			set { _providerId = value; }
		}

		public string Items
		{
			get { return _items; }
			set { _items = value; }
		}

		public int Default
		{
			get { return _default; }
			set { _default = value; }
		}

		/// <summary>
		/// An id that is null or below 1 marks a row not yet stored, so it is inserted and the new
		/// id read back; any other id updates the existing row. Both paths take the field id from
		/// the owning list's Owner, so the override must belong to a list before saving.
		/// </summary>
		public override void Save()
		{
			if (!_id.HasValue || _id < 1)
			{
				lanvevel.DatabaseExtensions.with(@"
                    insert into dbo.u_udcfieldprovover
                        ([fk_udcfield_udcfieldid], [fk_provider_providerid], [items], [default])
                    values
                        (@fk_udcfield_udcfieldid, @fk_provider_providerid, @items, @default)
                    select scope_identity()
                ", "@fk_udcfield_udcfieldid int, @fk_provider_providerid int, @items varchar(max), @default varchar(max)", r =>
				{
					// scope_identity() returns a numeric value, hence Convert.ToInt32 rather than
					// a direct cast.
					_id = Convert.ToInt32(r.GetValue(0));
				}, DataList.Owner.Id, _providerId, _items, _default);

				// The list's hash is refreshed only on insert, the one path where this item's id
				// changes.
				if (DataList != null)
					DataList.RefreshHash();
			}
			else
			{
				lanvevel.DatabaseExtensions.with(@"
                    update dbo.u_udcfieldprovover set
                        [fk_udcfield_udcfieldid] = @fk_udcfield_udcfieldid,
                        [fk_provider_providerid] = @fk_provider_providerid,
                        [items] = @items,
                        [default] = @default
                    where
                        [udcfieldprovoverid] = @id
                ", "@fk_udcfield_udcfieldid int, @fk_provider_providerid int, @items varchar(max), @default varchar(max), @id int", DataList.Owner.Id, _providerId, _items, _default, _id);
			}
		}
	}

    // Rules
	public class Rules : DataList
	{
		#region Constructors

        public Rules(DataItem owner)
            : base(owner)
        {
        }

		#endregion

        #region Methods

        /// <summary>
        /// Appends an active rule (Status 0) at the end. Sort() numbers rules from 0, so Count is
        /// never below an existing Sort value, the new rule sorts last and is then renumbered. With
        /// rules at 0, 1 and 2, the new one ends at 3.
        /// </summary>
        public Rule Add(int? id)
        {
            Rule r = Add<Rule>(id, "");
            r.Status = 0;  // Active
            r.Sort = Count;
            Sort();
            return r;
        }

        /// <summary>
        /// Deleting only marks Status 2 and the rule stays in the list. Save writes the status,
        /// ToXML and Current leave the rule out, and Evaluate treats it as passing.
        /// </summary>
        public void Delete(Rule rule)
        {
            rule.Status = 2; // Deleted
            Sort();
        }

        /// <summary>
        /// Swaps Sort values with the previous rule and re-sorts. This exchanges their positions
        /// because Sort() keeps each value equal to the list index. Moving the rule at index 2
        /// gives it Sort 1 and the former index-1 rule Sort 2. At index 0, or when IndexOf returns
        /// -1, nothing is swapped, but the list is still re-sorted.
        /// </summary>
        public void MoveUp(Rule rule)
        {
            var idx = _list.IndexOf(rule);
            if (idx > 0)
            {
                var tmp = rule.Sort;
                rule.Sort = ((Rule)_list[idx - 1]).Sort;
                ((Rule)_list[idx - 1]).Sort = tmp;
            }
            Sort();
        }

        /// <summary>
        /// Mirrors MoveUp, swapping with the next rule; the last rule keeps its place, though the
        /// list is still re-sorted.
        /// </summary>
        public void MoveDown(Rule rule)
        {
            var idx = _list.IndexOf(rule);
            if (idx < Count - 1)
            {
                var tmp = rule.Sort;
                rule.Sort = ((Rule)_list[idx + 1]).Sort;
                ((Rule)_list[idx + 1]).Sort = tmp;
            }
            Sort();
        }

        /// <summary>
        /// Loads only active rows (status 0) for the owner id, in the table's sort order. When the
        /// owner id is null, the list is cleared and nothing is read.
        /// </summary>
        public void Load()
        {
            Clear();

            if (Owner.Id != null)
            {
                lanvevel.DatabaseExtensions.with("select * from dbo.u_udfrule where [fk_udc_udcid] = @id and [status] = 0 order by [sort]", "@id int", (IDataReader r) =>
                {
                    var rule = Add<Rule>(lanvevel.DatabaseExtensions.to<int>("udfruleid", r), "");
                    rule.Field = lanvevel.DatabaseExtensions.to<string>("field", r);
                    rule.Operator = lanvevel.DatabaseExtensions.to<string>("operator", r);
                    // A database null becomes "" so the string tests in Evaluate get a non-null
                    // value.
                    rule.Value = lanvevel.DatabaseExtensions.to<string>("value", r) ?? "";  // can be empty
                    rule.Action = lanvevel.DatabaseExtensions.to<string>("action", r);
                    rule.Control = lanvevel.DatabaseExtensions.to<string>("control", r);
                    rule.Status = lanvevel.DatabaseExtensions.to<byte>("status", r);

                    // Numbering by Count in read order keeps the query's order whatever numbers
                    // the sort column held; the Sort() call below then renumbers from 0.
                    rule.Sort = Count;
                }, Owner.Id);
                Sort();
            }

        }

        /// <summary>
        /// Saves every rule, including ones marked deleted, so their status 2 reaches the database;
        /// each rule inserts or updates according to its id.
        /// </summary>
        public void Save()
        {
            foreach (Rule rule in _list)
                rule.Save();
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Orders rules by their Sort value, then renumbers them 0 to Count-1, closing any gaps.
        /// Rules holding 5, 2 and 9 are ordered 2, 5, 9 and renumbered 0, 1, 2. That renumbering is
        /// what lets MoveUp and MoveDown treat Sort as a list index.
        /// </summary>
        public override void Sort()
        {
            _list.Sort(delegate(DataItem x, DataItem y)
            {
                Rule rx = (Rule)x;
                Rule ry = (Rule)y;

                return rx.Sort.CompareTo(ry.Sort);
            });

            for (int i = 0; i < Count; i++)
                ((Rule)_list[i]).Sort = i;

            DoDataChanged();
        }

        #endregion

        #region XML Methods

        /// <summary>
        /// Replaces the list with the rules in the rule1 child elements. Each rule starts from
        /// Add(null) as active with no id, so its first Save inserts it. It then takes the XML sort
        /// value, and the final Sort() orders and renumbers the rules. A rule1 element without a
        /// sort child throws, because the explicit int conversion needs a value.
        /// </summary>
        public void FromXML(XElement rulesElement)
        {
            Clear();
            foreach (XElement ruleElement in rulesElement.Elements("rule1"))
            {
                Rule rule = Add(null);
                rule.FromXML(ruleElement);
            }
            Sort();
        }

        /// <summary>
        /// Emits one rule1 element per active rule; rules marked deleted are dropped, so FromXML on
        /// this output restores only active rules.
        /// </summary>
        public XElement ToXML()
        {
            XElement rulesElement = new XElement("rules");
            foreach (Rule rule in List)
                if (rule.Status == 0)  // only output active rules
                    rulesElement.Add(rule.ToXML());
            return rulesElement;
        }

        #endregion

        /// <summary>
        /// Returns a separate Rules list for the same owner that holds only active rules, in this
        /// list's current order.
        /// </summary>
        public Rules Current()
        {
            Rules rules = new Rules(Owner);

            foreach (Rule rule in _list)
                if (rule.Status == 0)  // only output active rules
                    rules.Add<Rule>(rule);

            return rules;
        }

        #region View Methods
        /// <summary>
        /// Seven empty headers, one per cell of Rule.ToStringArray: "IF", field, operator, value,
        /// "THEN", action, control.
        /// </summary>
        public override string[] ColumnNames(int columnMode)
        {
            return new string[] { "", "", "", "", "", "", "" };
        }

        /// <summary>
        /// One width per cell of Rule.ToStringArray, in the same order.
        /// </summary>
        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 30, 220, 110, 120, 60, 110, 180 };
        }
        #endregion
	}

	public class Rule : DataItem
	{
		#region Privates

        /// <summary>
        /// The rule's position in the owning Rules list, kept equal to its list index by
        /// Rules.Sort.
        /// </summary>
        private int _sort = 0;
        private string _field;
        private string _operator;
        private string _value;
        private string _action;
        private string _control;

		#endregion

		#region Properties

        /// <summary>
        /// Because this setter never calls DoDataChanged, the renumbering in Rules.Sort raises no
        /// per-rule change event.
        /// </summary>
        public int Sort
        {
            get { return _sort; }
            set { if (value != _sort) { _sort = value; } }  // no change event
        }

        public string Field
        {
            get { return _field; }
            set { if (value != _field) { _field = value; DoDataChanged(); } }
        }

        public string Operator
        {
            get { return _operator; }
            set { if (value != _operator) { _operator = value; DoDataChanged(); } }
        }

        public string Value
        {
            get { return _value; }
            set { if (value != _value) { _value = value; DoDataChanged(); } }
        }

        public string Action
        {
            get { return _action; }
            set { if (value != _action) { _action = value; DoDataChanged(); } }
        }

        public string Control
        {
            get { return _control; }
            set { if (value != _control) { _control = value; DoDataChanged(); } }
        }

		#endregion

		#region Public Methods

        /// <summary>
        /// Inserts when the id is null or below 1 and reads the new id back; otherwise it updates
        /// every column by id. _status comes from DataItem and the owner id from the containing
        /// list, so the rule must belong to a Rules list.
        /// </summary>
        public override void Save()
        {
            if (!_id.HasValue || _id < 1)
            {
                lanvevel.DatabaseExtensions.with(@"
                    insert into dbo.u_udfrule
                        ([sort], [field], [operator], [value], [action], [control], [fk_udc_udcid], [status])
                    values
                        (@sort, @field, @operator, @value, @action, @control, @udcid, @status)
                    select scope_identity()
                ", "@sort int, @field varchar(max), @operator varchar(max), @value varchar(max), @action varchar(max), @control varchar(max), @udcid int, @status tinyint", r =>
                {
                    _id = Convert.ToInt32(r.GetValue(0));
                }, _sort, _field, _operator, _value, _action, _control, DataList.Owner.Id, _status);

                // The hash is refreshed after the id changes from unset to the database value.
                if (DataList != null)
                    DataList.RefreshHash();

            }
            else
            {
                lanvevel.DatabaseExtensions.with(@"
                    update dbo.u_udfrule set
                        [sort] = @sort,
                        [field] = @field,
                        [operator] = @operator,
                        [value] = @value,
                        [action] = @action,
                        [control] = @control,
                        [fk_udc_udcid] = @udcid,
                        [status] = @status
                    where
                        [udfruleid] = @id
                ", "@sort int, @field varchar(max), @operator varchar(max), @value varchar(max), @action varchar(max), @control varchar(max), @udcid int, @status tinyint, @id int", _sort, _field, _operator, _value, _action, _control, DataList.Owner.Id, _status, _id);
            }
        }

        public bool ParseDate(string text, out DateTime dt)
        {
            if (DateTime.TryParse(text, out dt))
                return true;

            // text may be simple function of "Today" with + or - (i.e. today+10)
            text = text.ToLower().Replace(" ", "");

            // "Today + 10" becomes "today+10", giving today plus 10 days. If the number does not
            // parse, it still returns true with today's date.
            if (text.StartsWith("today+"))
            {
                // DateTime.Today carries no time of day, so the result is always midnight.
                dt = DateTime.Today;
                int days = 0;
                // Split keeps only the text after the first sign, so "today+5+2" adds 5 days.
                if (int.TryParse(text.Split('+')[1], out days))
                    dt = dt.AddDays(days);
                return true;
            }
            else if (text.StartsWith("today-"))
            {
                dt = DateTime.Today;
                int days = 0;
                // For "today-3", the part after the minus is 3, which is negated, giving the date
                // three days ago.
                if (int.TryParse(text.Split('-')[1], out days))
                    dt = dt.AddDays(-days);
                return true;
            }

            // Text matching neither form returns false, with dt left at the DateTime.MinValue that
            // the failed TryParse assigned.
            return false;
        }

        /// <summary>
        /// Rules with any status other than 0 always pass; for an active rule, a null field value
        /// fails. The four comparison operators first try both sides as decimals, then both as
        /// dates through ParseDate, and compare text only when neither pair parses. For example,
        /// "10" greater than "9.5" is true numerically, though as text "10" sorts before "9.5". An
        /// unrecognised operator leaves the result false.
        /// </summary>
        public bool Evaluate(string fieldValue)
        {
            if (_status == 0)
            {
                bool ok = false;

                if (fieldValue != null)
                {
                    decimal dfv = 0.0M, drv = 0.0M;
                    DateTime dtfv = DateTime.MinValue, dtrv = DateTime.MinValue;

                    // attempt to convert values to numerics or dates first
                    if (_operator == "equals")
                    {
                        // In the text fallback, equality is exact, except that "1" and "YES" (any
                        // case, spaces trimmed) count as equal in either order.
                        if (decimal.TryParse(fieldValue, out dfv)
                            && decimal.TryParse(_value, out drv))
                        {
                            // numeric comparison
                            ok = dfv == drv;
                        }
                        else if (ParseDate(fieldValue, out dtfv) && ParseDate(_value, out dtrv))
                        {
                            // date comparison using Ticks (whole time) not just the DateTime.Date because if the type
                            // is a Date or Time there could be more accurate times stored
                            ok = dtfv.Ticks == dtrv.Ticks;
                        }
                        else
                        {
                            // just do string compare
                            ok = 
                                fieldValue == _value ||
                                fieldValue.Trim().ToUpper() == "1" &&  _value.Trim().ToUpper() == "YES" ||
                                fieldValue.Trim().ToUpper() == "YES" &&  _value.Trim().ToUpper() == "1";
                        }
                    }
                    else if (_operator == "not equal to")
                    {
                        // Here the text fallback is plain inequality, without the "1"/"YES"
                        // equivalence used by equals.
                        if (decimal.TryParse(fieldValue, out dfv)
                            && decimal.TryParse(_value, out drv))
                        {
                            // numeric comparison
                            ok = dfv != drv;
                        }
                        else if (ParseDate(fieldValue, out dtfv) && ParseDate(_value, out dtrv))
                        {
                            // date comparison using Ticks (whole time) not just the DateTime.Date because if the type
                            // is a Date or Time there could be more accurate times stored
                            ok = dtfv.Ticks != dtrv.Ticks;
                        }
                        else
                        {
                            // just do string compare
                            ok = fieldValue != _value;
                        }
                    }
                    else if (_operator == "greater than")
                    {
                        // The text fallback uses culture-aware string.CompareTo, not ordinal
                        // comparison.
                        if (decimal.TryParse(fieldValue, out dfv)
                            && decimal.TryParse(_value, out drv))
                        {
                            // numeric comparison
                            ok = dfv > drv;
                        }
                        else if (ParseDate(fieldValue, out dtfv) && ParseDate(_value, out dtrv))
                        {
                            // date comparison using Ticks (whole time) not just the DateTime.Date because if the type
                            // is a Date or Time there could be more accurate times stored
                            ok = dtfv.Ticks > dtrv.Ticks;
                        }
                        else
                        {
                            // just do string compare
                            ok = fieldValue.CompareTo(_value) > 0;
                        }
                    }
                    else if (_operator == "less than")
                    {
                        // Mirrors greater than. The text operators after this branch are
                        // case-sensitive, and "in" trims both the list entries and the field
                        // value, so a rule value "red, blue" matches a field value "blue ".
                        if (decimal.TryParse(fieldValue, out dfv)
                            && decimal.TryParse(_value, out drv))
                        {
                            // numeric comparison
                            ok = dfv < drv;
                        }
                        else if (ParseDate(fieldValue, out dtfv) && ParseDate(_value, out dtrv))
                        {
                            // date comparison using Ticks (whole time) not just the DateTime.Date because if the type
                            // is a Date or Time there could be more accurate times stored
                            ok = dtfv.Ticks < dtrv.Ticks;
                        }
                        else
                        {
                            // just do string compare
                            ok = fieldValue.CompareTo(_value) < 0;
                        }
                    }
                    else if (_operator == "begins with")
                        ok = fieldValue.StartsWith(_value);
                    else if (_operator == "ends with")
                        ok = fieldValue.EndsWith(_value);
                    else if (_operator == "contains")
                        ok = fieldValue.Contains(_value);
                    else if (_operator == "in")
                        ok = _value.Split(',').Any(v => v.Trim() == fieldValue.Trim());
                }

                return ok;
            }
            else
                return true;
        }

		#endregion

        #region XML Methods

        /// <summary>
        /// Writes the private fields directly, so no change events fire. The operator is read from
        /// an element named operation, matching ToXML. A missing string element gives null, while a
        /// missing sort element throws.
        /// </summary>
        public void FromXML(XElement ruleElement)
        {
            _sort = (int)ruleElement.Element("sort");
            _field = (string)ruleElement.Element("field");
            _operator = (string)ruleElement.Element("operation");
            _value = (string)ruleElement.Element("value");
            _action = (string)ruleElement.Element("action");
            _control = (string)ruleElement.Element("control");
        }

        /// <summary>
        /// Uses the same element names FromXML reads, so a rule round-trips; the id and status are
        /// not written.
        /// </summary>
        public XElement ToXML()
        {
            return new XElement("rule1",
                    new XElement("sort", _sort),
                    new XElement("field", _field),
                    new XElement("operation", _operator),
                    new XElement("value", _value),
                    new XElement("action", _action),
                    new XElement("control", _control)
            );
        }

        #endregion

        #region Overrides

        /// <summary>
        /// A rule displays as its Sort position.
        /// </summary>
        public override string ToString()
        {
            return _sort.ToString();
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Seven display cells, matching the seven entries of Rules.ColumnNames and ColumnWidths.
        /// </summary>
        public override string[] ToStringArray(int columnMode)
        {
            return new string[] { "IF", _field, _operator, _value, "THEN", _action, _control };
        }

        #endregion
	}

    #region Extensions

    /// <summary>
    /// Maps TimeFrame values to one-letter codes and back: Dates to A, Days to D, Weeks to W,
    /// Months to M. Any other enum value gives "A". Any other code, including lowercase letters or
    /// null, gives Dates, so only these four values round-trip exactly.
    /// </summary>
    public static class TimeFrameExtension
    {
        public static string toString(this TimeFrame timeFrame)
        {
            switch (timeFrame)
            {
                case TimeFrame.Dates:
                    return "A";

                case TimeFrame.Days:
                    return "D";

                case TimeFrame.Weeks:
                    return "W";

                case TimeFrame.Months:
                    return "M";

                default:
                    return "A";
            }
        }

        public static TimeFrame toTimeFrame(this string timeFrame)
        {
            switch (timeFrame)
            {
                case "A":
                    return TimeFrame.Dates;

                case "D":
                    return TimeFrame.Days;

                case "W":
                    return TimeFrame.Weeks;

                case "M":
                    return TimeFrame.Months;

                default:
                    return TimeFrame.Dates;
            }
        }
    }

    #endregion

}
