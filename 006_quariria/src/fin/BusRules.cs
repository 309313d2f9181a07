/*
 * Keeps the financial business rules in a list loaded by a stored procedure, with a shared lazily
 * built instance and filtering for list views. Load clears the list and then creates or updates
 * one BusRule per result row. It resets Dirty after each row so that a fresh load does not count
 * as an edit. BusRule properties raise a change notification only when the value really changes.
 * Two helper checks classify a rule by its Class text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using quariria.model;
using quariria.setup;
using lanvevel;

namespace quariria.fin
{
    public class BusRules : DataList
    {
        /// <summary>
        /// Created and loaded on first access to All, and never reloaded by that getter afterwards;
        /// Refresh reloads it.
        /// </summary>
        private static BusRules _all;

        public static BusRules All
        {
            get
            {
                if (_all == null)
                {
                    _all = new BusRules(null);
                    _all.Load();
                }

                return _all;
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            Load();
        }

        public void Load()
        {
            // DoBeginUpdate here is paired with DoEndUpdate at the end of the method, so list
            // change handling is grouped around the whole reload.
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            this.Clear();

            using (SqlConnection cn = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                cn.Open();

                using (SqlCommand cmd = new SqlCommand("financialbusrulesget", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The timeout is in seconds, five minutes.
                    cmd.CommandTimeout = 300;

                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            int id = (int)rd["busruleid"];
                            // If a row's id is already in the list, that entry is updated rather
                            // than added again. A repeated id in the result set therefore ends up
                            // with the values of its last row.
                            BusRule e = (BusRule)this.FindById(id);

                            if (e == null)
                            {
                                e = this.Add(id, rd["name"] == DBNull.Value ? "" : (string)rd["name"]);
                                e.Dirty = false;
                            }

                            e.Description = (rd["describe"] == DBNull.Value ? "" : (string)rd["describe"]);
                            e.Class = (rd["class"] == DBNull.Value ? "" : (string)rd["class"]);
                            // The direct short cast needs the column to come back as a 16-bit
                            // integer; any other boxed numeric type throws on unboxing.
                            e.Mode = (rd["mode"] == DBNull.Value ? (short)0 : (short)rd["mode"]);
                            e.Flavour = (rd["flavour"] == DBNull.Value ? "" : (string)rd["flavour"]);
                            // This is set again after the setters, because each setter calls
                            // DoDataChanged when a value differs.
                            e.Dirty = false;
                        }
                    }
                }
            }

            this.Sort();
            this.DoEndUpdate();
        }

        public BusRules(DataItem owner) : base(owner)
        {
        }



        public BusRule Add(int? id, string name)
        {
            return this.Add<BusRule>(id, name);
        }

        public BusRule FindById(int? id)
        {
            return this.FindById<BusRule>(id);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,Description";
        }

        /// <summary>
        /// Returns a new list with no owner that holds the same BusRule objects, not copies. Status
        /// "Active" keeps rules whose Status is 0, and "Inactive" keeps all other rules. When the
        /// chosen test fails, a rule is still kept if its ToString text begins with match, a
        /// case-sensitive prefix test. For example, match "Ad" keeps a rule whose text starts with
        /// "Ad" even under a Description filter.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            var regex = this.MatchesRegex(match);

            BusRules busRules = new BusRules(null);

            foreach (BusRule busRule in this.List)
            {
                bool include = false;

                if (type == "Status")
                {
                    if (match == "Active")
                        include = busRule.Status == 0;
                    else if (match == "Inactive")
                        include = busRule.Status != 0;
                }
                else if (type == "Name")
                {
                    include = regex.IsMatch(busRule.Name);
                }
                else if (type == "Description")
                {
                    include = regex.IsMatch(busRule.Description);
                }

                if (!include)
                    include = busRule.ToString().StartsWith(match);

                if (include)
                {
                    busRules.List.Add(busRule);
                    busRules.IdHash.Add(busRule.Id, busRule);
                }
            }

            return busRules;
        }

        public override string[] ColumnNames(int columnMode)
        {
            // Paired by position with ToStringArray, so the rule's name is shown under the "Code"
            // heading.
            return new string[] { "Code", "Description" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 180, 800 };
        }
    }

    public class BusRule : DataItem
    {
        protected string _description;
        protected string _class;
        protected Int16 _mode;
        protected string _flavour;
        protected string _reason;

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if ((value == this._description))
                    return;
                this._description = value;
                this.DoDataChanged();
            }
        }

        public string Class
        {
            get
            {
                return this._class;
            }
            set
            {
                if ((value == this._class))
                    return;
                this._class = value;
                this.DoDataChanged();
            }
        }

        public Int16 Mode
        {
            get
            {
                return this._mode;
            }
            set
            {
                if ((value == this._mode))
                    return;
                this._mode = value;
                this.DoDataChanged();
            }
        }

        public string Flavour
        {
            get
            {
                return this._flavour;
            }
            set
            {
                if ((value == this._flavour))
                    return;
                this._flavour = value;
                this.DoDataChanged();
            }
        }

        public string Reason
        {
            get
            {
                return this._reason;
            }
            set
            {
                if ((value == this._reason))
                    return;
                this._reason = value;
                this.DoDataChanged();
            }
        }

        /// <summary>
        /// Upper-casing makes the test case-insensitive; the rule matches either of the two class
        /// names.
        /// </summary>
        public bool IsClaim()
        {
            return _class.ToUpper() == "BUSRULEGETCLAIM" || _class.ToUpper() == "BUSRULEDIACLAIM";
        }

        public bool IsShouldHaveAnInjury()
        {
            return _class.ToLower() == "busruleshouldinjury";
        }

        public override string[] ToStringArray(int columnMode)
        {
            return new string[] { this._name, this._description };
        }
    }

    /// <summary>
    /// Behaves exactly like BusRules, but is built with an owning item.
    /// </summary>
    public class ItemBusRules : BusRules
    {
        public ItemBusRules(quariria.model.DataItem owner)
            : base(owner)
        {
        }
    }
}
