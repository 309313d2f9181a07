/*
 * Holds towns from the 2009 town table with state, postcode and STD code, and offers lookups and
 * text filters for finding a suburb. Load updates rows in place by id, trimming state, postcode
 * and STD so the exact comparisons in the finders line up. The filter methods each return a new
 * Towns2009 holding the same Town objects. A static map from state abbreviation to area code is
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using quariria.helpers;
using quariria.model;
using lanvevel;

namespace quariria.setup
{
    public class Towns2009 : DataList
    {
        public Towns2009(DataItem owner) : base(owner)
        {
            // The map is static, so only the first constructed instance fills it; without the
            // Count check a second construction would throw on the duplicate keys.
            if (AusSTDCodes.Count == 0)
            {
                AusSTDCodes.Add("NSW", "02");
                AusSTDCodes.Add("ACT", "02");
                AusSTDCodes.Add("VIC", "03");
                AusSTDCodes.Add("TAS", "03");
                AusSTDCodes.Add("QLD", "07");
                AusSTDCodes.Add("SA", "08");
                AusSTDCodes.Add("WA", "08");
                AusSTDCodes.Add("NT", "08");
            }
        }

        public static Dictionary<string, string> AusSTDCodes = new Dictionary<string, string>();

        public Town Add(int? id, string name)
        {
            Town t = Add<Town>(id, name);
            return t;
        }

        public Town FindById(int? id)
        {
            return FindById<Town>(id);
        }

        public Town FindByName(string name)
        {
            return FindByName<Town>(name);
        }

        /// <summary>
        /// Suburb is compared trimmed and case-insensitively; state and postcode are compared
        /// case-insensitively but untrimmed, so a caller's " 2000" will not match a loaded "2000".
        /// A null argument throws when ToUpper is called on it.
        /// </summary>
        public Town FindByNameStatePostCode(string suburb, string state, string postcode)
        {
            Town town = (Town)_list.Find(item =>
            {
                Town t = (Town)item;
                return t.Name.ToUpper().Trim() == suburb.ToUpper().Trim() && t.State.ToUpper() == state.ToUpper() && t.Postcode.ToUpper() == postcode.ToUpper();
            });
            return town;
        }


        public void Load()
        {
            DoBeginUpdate();
            // Only status 0 rows are read, sorted by name; the list is not cleared first, so towns
            // present from an earlier load stay.
            string sql = "select town2009id, [name], [state], [postcode], [std], [country], [fk_country_countryid] from [r_town2009] where [status] = 0 order by [name]";
            sql.with("", (r) =>
            {
                Town i = FindById("town2009id".to<int?>(r));
                if (i == null)
                {
                    i = Add("town2009id".to<int?>(r), "name".to<string>(r) ?? "");
                }
                i.State = ("state".to<string>(r) ?? "").Trim();
                i.Postcode = ("postcode".to<string>(r) ?? "").Trim();
                i.Std = ("std".to<string>(r) ?? "").Trim();
            });

            DoEndUpdate();
        }

        /// <summary>
        /// A town is kept when any token matches, so tokens combine as OR. Common abbreviations are
        /// expanded first: Filter("mt", "ida") keeps towns whose upper-cased name contains "MOUNT"
        /// or "IDA". Because "st" is always rewritten to "street", it never matches the bare
        /// letters ST. With no tokens at all, no town is kept.
        /// </summary>
        public Towns2009 Filter(params string[] str)
        {
            Towns2009 ftowns = new Towns2009(null);
            foreach (Town town in _list)
            {
                bool match = false;
                foreach (string token in str)
                {
                    string s = "";
                    switch (token.ToLower())
                    {
                        case "sth":
                            s = "south";
                            break;
                        case "st":
                            s = "street";
                            break;
                        case "nth":
                            s = "north";
                            break;
                        case "mt":
                            s = "mount";
                            break;
                        default:
                            s = token;
                            break;
                    }
                    if (town.Name.ToUpper().Contains(s.ToUpper().Trim()))
                    {
                        match = true;
                    }
                }

                if (match)
                {
                    ftowns.Add(town);
                }
            }
            return ftowns;
        }

        /// <summary>
        /// Numeric input is matched exactly against the postcode, so "2000" keeps only towns with
        /// that postcode; any other text is a case-insensitive prefix of the name, so "par" keeps
        /// names starting with "PAR".
        /// </summary>
        public Towns2009 FilterByName(string str)
        {
            Towns2009 ftowns = new Towns2009(null);
            if (str.isNumber())
            {
                foreach (Town town in _list)
                {
                    if (town.Postcode == str.Trim())
                    {
                        ftowns.Add(town);
                    }
                }

            }
            else
            {
                foreach (Town town in _list)
                {
                    if (town.Name.ToUpper().StartsWith(str.ToUpper().Trim()))
                    {
                        ftowns.Add(town);
                    }
                }
            }
            return ftowns;
        }

        public override string[] ColumnNames(int columnMode) => new string[] { "Suburb/City", "State", "Postcode" };
        public override int[] ColumnWidths(int columnMode) => new int[] { 240, 80, 80 };

        /// <summary>
        /// Every row gets the same height of 18, whatever j is.
        /// </summary>
        public override int GetRowHeight(int j)
        {
            return 18;
        }
    }
}
