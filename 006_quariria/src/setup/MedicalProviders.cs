/*
 * Builds the list of users who may act as medical providers, narrowed by per-group and per-user
 * settings stored encrypted in the security table. Load reads those rows into throwaway SecGroups
 * and Users lists that serve only as status holders keyed by id. It then walks the shared
 * Users.All and keeps each user flagged as a medical provider unless its group or its own setting
 * rules it out. The list holds the same User objects as Users.All, and filtering returns a plain
 * Users list. All caches one instance, reloading it when Expired.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using quariria.model;

namespace quariria.setup
{
    public class MedicalProviders : DataList
    {
        static MedicalProviders _all = null;
        public new static MedicalProviders All { 
            get
            {
                if (_all == null)
                {
                    _all = new MedicalProviders(null); _all.Load();
                }
                else if (_all.Expired) _all.Load();
                return _all;
            }
        }


        public MedicalProviders(DataItem owner) : base(owner)
        {

        }
        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            // Unlike the loaders that update in place, this empties the list each time, so a user
            // who no longer qualifies disappears on reload.
            Clear();
            // Scratch stores only: each Add below creates an empty-named item just to carry the
            // decrypted status for that group or user id.
            SecGroups sgs = new SecGroups(null);
            Users users = new Users(null);
            // Read from security table menukey = 'MEDDSK'
            string sql = "\r\n\t                select     \r\n\t\t                [fk_uoption_uoptionid], [fk_secgroup_secgroupid], [value]\r\n\t                from         \r\n\t\t                dbo.u_securitysql\r\n\t                where\r\n\t                    [fk_menukey_menukey] = 'MEDDSK'\r\n                ";
            
            using (SqlConnection connection = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
            {
                connection.Open();
                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = 300;
                    using (var reader = command.ExecuteReader())
                    {
                        
                        while (reader.Read())
                        {
                            // Rows with a null value are skipped, so neither their group nor their
                            // user gets an entry, and the later checks treat them as having no
                            // setting.
                            if (reader["value"] != DBNull.Value)
                            {
                                int? uid = (reader["fk_uoption_uoptionid"] != DBNull.Value ? (int?)reader["fk_uoption_uoptionid"] : null);
                                int? secgroupid = (reader["fk_secgroup_secgroupid"] != DBNull.Value ? (int?)reader["fk_secgroup_secgroupid"] : null);
                                // The decrypted text has to parse as a whole number from 0 to 255;
                                // Byte.Parse throws otherwise and the whole load fails.
                                byte status = Byte.Parse(SecureData.DecryptString((string)reader["value"]));

                                // A row can carry a group id, a user id or both, and the same
                                // status is recorded for each id present.
                                if (secgroupid.HasValue)
                                {
                                    SecGroup sg = sgs.Add(secgroupid, "");
                                    sg.Status = status;
                                }
                                if (uid.HasValue)
                                {
                                    User u = users.Add(uid, "");
                                    u.Status = status;
                                }
                            }
                        }
                    }
                }
            }
            foreach (User u in Users.All)
            {
                if (u.IsMedicalProvider)
                {
                    bool add = true;
                    // The group check runs first and the user check second, so a user's own row
                    // overrides the group: a group status of 3 sets add to false, but a user row
                    // with status 8 sets it back to true. A user matching neither row keeps add as
                    // true and is included.
                    if (u.SecGroup != null)
                    {
                        SecGroup sg = sgs.FindById(u.SecGroup.Id);
                        if (sg != null)
                        {
                            add = sg.Status == 0 || sg.Status == 8; // status 0 are both enabled and diabled records, so cannot tell, so always add
                        }
                    }
                    User msr = users.FindById(u.Id);
                    if (msr != null)
                    {
                        add = msr.Status == 0 || msr.Status == 8; // status 0 are both enabled and diabled records, so cannot tell, so always add
                    }
                    if (add)
                    {
                        List.Add(u);
                        IdHash.Add(u.Id, u);
                    }
                }
            }
            DoEndUpdate();
        }


        /// <summary>
        /// Items here are Users, so they are found as Users.
        /// </summary>
        public User FindById(int? id)
        {
            return FindById<User>(id);
        }

        public User FindByName(string name)
        {
            return FindByName<User>(name);
        }


        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,Initials";
        }

        /// <summary>
        /// Returns a Users list rather than MedicalProviders; "Name" matches against UserName,
        /// which is surname then first names, and "Initials" against Initials. There is no fallback
        /// on ToString, so an unrecognised type matches nothing.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex reg = MatchesRegex(match);
            Users match_user = new Users(null);
            foreach (User user in List)
            {
                bool isMatched = false;
                if (type == "Status")
                {
                    if (match == "Active") { isMatched = user.Status == 0; }
                    else if (match == "Inactive") { isMatched = user.Status != 0; }
                }
                else if (type == "Name")
                {
                    isMatched = reg.IsMatch(user.UserName);
                }
                else if (type == "Initials")
                {
                    isMatched = reg.IsMatch(user.Initials);
                }
                if (isMatched)
                {
                    match_user.List.Add(user);
                    match_user.IdHash.Add(user.Id, user);
                }
            }

            return match_user;
        }

        /// <summary>
        /// Two columns, in the same order as the Name and Initials values that User.ToStringArray
        /// supplies.
        /// </summary>
        public override string[] ColumnNames(int columnMode) => new string[] { "Name", "Initials" };
        public override int[] ColumnWidths(int columnMode) => new int[] { 240, 160 };
    }
}
