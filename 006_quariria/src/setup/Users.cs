/*
 * Loads user accounts from the allusersselect procedure into a list keyed by id, resolving each
 * user's security group and provider through the shared SecGroups.All and Providers.All lists, so
 * loading users can also trigger loading those. All caches one list and reloads it when Expired,
 * while GetUserById builds a separate list for a single id. Besides lookups and filters, it checks
 * whether active users share a provider by name. The nested Factory writes lock state and
 * passwords straight to the user table without touching any cached User.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using quariria.model;
using lanvevel;

namespace quariria.setup
{
    public class Users : DataList
    {
        static Users _all = null;
        public new static Users All
        {
            get
            {
                if (_all == null)
                {
                    _all = new Users(null); _all.Load();
                }
                else if (_all.Expired) _all.Load();
                return _all;
            }
        }

        /// <summary>
        /// Loads into a fresh list rather than the shared one, so the cached All is neither used
        /// nor updated; returns the first item read, or null when nothing comes back.
        /// </summary>
        public static User GetUserById(int userId)
        {
            Users u = new Users(null);
            u.Load(userId);
            return u.Count > 0 ? (User)u[0] : null;
        }

        public Users(DataItem owner) : base(owner)
        {
            
        }
        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Rows are matched to existing items by uoptionid and updated in place; nothing is
        /// cleared, so users already in the list but absent from the result stay. Dirty is cleared
        /// again after the field updates so the freshly read values count as unchanged.
        /// </summary>
        public void Load(int? userId = null)
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            "allusersselect @id".with("@id int", (r) =>
            {
                User user = FindById("uoptionid".to<int>(r));
                if (user == null)
                {
                    user = Add("uoptionid".to<int>(r), "username".to<string>(r) ?? "");
                    user.Dirty = false;
                }
                user.Initials = "initials".to<string>(r) ?? "";
                user.Password = "password".to<string>(r) ?? "";
                user.Firstnames = "firstnames".to<string>(r) ?? "";
                user.Surname = "surname".to<string>(r) ?? "";
                user.Email = "email".to<string>(r) ?? "";
                user.Preset = "preset".to<byte>(r);
                // Both lookups go through shared caches, so SecGroup and Provider can end up null;
                // MedicalProviders.Load checks SecGroup for null before using it.
                user.SecGroup = SecGroups.All.FindById("fk_group_secgroupid".to<int>(r));
                user.Provider = Providers.All.FindById("fk_provider_providerid".to<int>(r));
                // Only an isprovider value of exactly 1 marks a medical provider; every other byte
                // gives false.
                user.IsMedicalProvider = "isprovider".to<byte>(r) == 1;
                user.Status = "status".to<byte>(r);
                user.HPIINumber = "hpiinumber".to<string>(r) ?? "";
                user.AccountLocked = "actlocked".to<bool>(r);
                user.Dirty = false;

            }, userId);
            Sort();
            DoEndUpdate();
        }

        public User Add(int? id, string name)
        {
            return Add<User>(id, name);
        }

        public User FindById(int? id)
        {
            return FindById<User>(id);
        }

        /// <summary>
        /// Case-insensitive exact match on initials. A null argument, or a user whose Initials is
        /// null, throws at ToUpper.
        /// </summary>
        public User FindByInitials(string initials)
        {
            User user = (User)_list.Find(item =>
            {
                return ((User)item).Initials.ToUpper() == initials.ToUpper();
            }
            );
            return user;
        }

        /// <summary>
        /// A provider counts as used when some other active user (status 0, id not equal to
        /// exceptUserId) links a provider with the same surname and first names. The match is by
        /// name, not by object, so two distinct Provider records with equal names count. A null
        /// provider always gives false.
        /// </summary>
        public bool ProviderUsed(Provider provider, int exceptUserId) // find if this provider has been used by another user who is an active provider
        {
            bool used = false;
            if (provider != null)
            {
                foreach (User user in List)
                {
                    if (user.Status == 0 && user.Id != exceptUserId)
                    {
                        if (user.Provider != null)
                        {
                            if (user.Provider.Surname == provider.Surname && user.Provider.Firstnames == provider.Firstnames)
                            {
                                used = true;
                            }
                        }
                    }
                }
            }
            
            return used;
        }

        /// <summary>
        /// Each active user is checked against all the others, so both users sharing a provider
        /// name are returned; users 4 and 9 linked to same-named providers both appear. The nested
        /// scan grows with the square of the list size, and a user with a null Id would throw at
        /// Value.
        /// </summary>
        public List<User> FindDuplicateProviders()
        {
            List<User> duplicateProviders = new List<User>();
            foreach (User user in List)
            {
                if (user.Status == 0)
                {
                    if (ProviderUsed(user.Provider, user.Id.Value))
                    {
                        duplicateProviders.Add(user);
                    }
                }
            }
            return duplicateProviders;

        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,Initials";
        }

        

        /// <summary>
        /// Builds a separate Users list of the same objects, added to both List and IdHash; an
        /// unrecognised type, or a Status match other than Active or Inactive, matches nothing.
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

        public override string[] ColumnNames(int columnMode) => new string[] { "Name", "Initials" };
        public override int[] ColumnWidths(int columnMode) => new int[] { 240, 160 };

        #region factory methods

        public static class Factory
        {
            /// <summary>
            /// Writes locked straight to ActLocked; the default 1 locks and 0 unlocks. Cached User
            /// objects keep their old AccountLocked until the list is reloaded.
            /// </summary>
            public static void LockUnlockUser(int uoptionid, byte locked = 1)
            {
                string sql;
                sql = "UPDATE dbo.u_uoption SET [ActLocked] = @locked WHERE uoptionID = @id;";
                lanvevel.DatabaseExtensions.Update(sql, lanvevel.DatabaseExtensions.NewParameter("@locked", SqlDbType.Bit, locked, -1, ParameterDirection.Input), lanvevel.DatabaseExtensions.NewParameter("@id", SqlDbType.Int, uoptionid, -1, ParameterDirection.Input));
            }

            /// <summary>
            /// Stores the password text exactly as passed in, with no encryption done here; updated
            /// is set to the server's time and modifier is written to the modifier column.
            /// </summary>
            public static void SavePassword(int uoptionid, string encryptedPwd, string modifier)
            {
                string sql;
                sql = "UPDATE dbo.u_uoption SET [password] = @pwd, [updated] = GETDATE(), [modifier] = @initials WHERE uoptionID = @id;";
                lanvevel.DatabaseExtensions.Update(sql,
                    lanvevel.DatabaseExtensions.Varchar("@pwd", encryptedPwd, -1, ParameterDirection.Input),
                    lanvevel.DatabaseExtensions.Varchar("@initials", modifier, -1, ParameterDirection.Input),
                    lanvevel.DatabaseExtensions.NewParameter("@id", SqlDbType.Int, uoptionid, -1, ParameterDirection.Input));
            }
        }

        #endregion
    }

}
