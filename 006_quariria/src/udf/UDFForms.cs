/*
 * Keeps the loaded user-defined forms as one shared list, built and loaded on the first use of All
 * and reloaded whenever Expired reports a change. Load reads every active row of dbo.u_udc and
 * skips forms the current user may not see. It reuses items already present by id and fills them
 * through the UDFForm setters before each form loads its fields and rules. The list is then sorted
 * by type code and name, which fixes which form the Get lookups return first. Other helpers import
 * a form from XML and collect date and checkbox fields across all forms as Form:Field labels.
 */
using System;
using System.Collections.Generic;
using quariria.model;
using static quariria.viewinterfaces.Statics;
using System.Data.SqlClient;
using lanvevel;

namespace quariria.udf
{
    public class UDFForms : DataList
    {
        /// <summary>
        /// Shared instance behind All; null until the first access.
        /// </summary>
        private static UDFForms _all = null;
        //security defines

        public const int SEC_FULL = 0;          //No insecurities
        /// <summary>
        /// Each flag is a distinct power of two, and UDFForm tests them one at a time through
        /// UDFProperty.CheckRights.
        /// </summary>
        public const int SEC_HIDDEN = 1;        //User cannot see this form
        public const int SEC_DISABLED = 2;      //The desktop is read only
        public const int SEC_DEMO = 4;
        public const int SEC_READONLY = 8;      //Individual fields cannot be edited
        public const int SEC_NOMODIFY = 16;     //User cannot modify previously entered data
        public const int SEC_NOADD = 32;        //User cannot add new data
        public const int SEC_NOADDONFLY = 64;   //User cannot add new data when appointment history is open (e.g. in a consult)
        public const int SEC_NOMODIFYONFLY = 128; //User cannot modify an existing instance of a form when consult is open
        public const int SEC_NODELETE = 256;    //User cannot delete data
        public const int SEC_NOMERGE = 512;     //User cannot import to this desktop

        public static UDFForms All
        {
            get
            {
                // The first access builds the list with no owner and loads it; later accesses
                // reload the same instance only when Expired, so references held elsewhere stay
                // valid.
                if (_all == null)
                {
                    _all = new UDFForms(null);
                    _all.Load();
                }
                else if (_all.Expired == true)
                {
                    _all.Load();
                }
                return _all;
            }
        }

        /// <summary>
        /// Expiry is decided by the base class's CheckLastUpdated over the table names given here,
        /// which list only u_provider.
        /// </summary>
        public override bool Expired
        {
            get
            {
                return CheckLastUpdated(new string[] { "u_provider" });
            }
        }

        public UDFForms(DataItem owner) : base(owner)
        {
        }

        /// <summary>
        /// Runs the base refresh before reloading the rows.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            using (SqlConnection con = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(@"
                    select * from dbo.u_udc where [status] = 0
                ", con))
                {
                    cmd.CommandTimeout = 300;
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            int id = (int)rdr["udcid"];
                            // Forms hidden from the current user are never added, and the rights
                            // key matches the one UDFForm.Rights builds.
                            if (UDFProperty.CheckRights("UDFFORM" + id.ToString(), UDFForms.SEC_HIDDEN) == false)
                            {
                                // Existing items are reused by id, so a reload updates them in
                                // place instead of adding duplicates.
                                UDFForm udfForm = FindById(id);
                                if (udfForm == null)
                                {
                                    udfForm = Add<UDFForm>(id, rdr["name"] == System.DBNull.Value ? "" : (string)rdr["name"]);
                                    udfForm.Dirty = false;
                                }
                                // Type is set before Width and Height because on a new item the
                                // Type setter fills default sizes into the zero dimensions, and
                                // the stored sizes then overwrite them.
                                udfForm.Type = rdr["type"] == System.DBNull.Value ? "" : (string)rdr["type"];
                                udfForm.Width = (int)rdr["width"];
                                udfForm.Height = (int)rdr["height"];
                                udfForm.SummaryNotes = rdr["summarynotes"] == System.DBNull.Value ? "" : (string)rdr["summarynotes"];
                                // The mdtype column is read as a byte and widened to int.
                                udfForm.Mdtype = (byte)rdr["mdtype"];
                                udfForm.FastKey1 = rdr["fastkey1"] == System.DBNull.Value ? "" : (string)rdr["fastkey1"];
                                udfForm.FastKey2 = rdr["fastkey2"] == System.DBNull.Value ? "" : (string)rdr["fastkey2"];
                                // Dirty is cleared only after all setters and the child load have
                                // run.
                                udfForm.Load();
                                udfForm.Dirty = false;
                            }
                        }
                    }
                }
            }
            // Sorting here fixes the order in which the Get lookups below walk the forms.
            Sort();
            DoEndUpdate();
        }

        /// <summary>
        /// The new form has no id until it is saved; setting MDP while width and height are 0 gives
        /// it that type's default size.
        /// </summary>
        public UDFForm New()
        {
            UDFForm udf = Add<UDFForm>(null, "New");
            udf.Type = "MDP";
            return udf;
        }

        /// <summary>
        /// Adds the imported form, saves it as a new row, runs the udfeyegen2update stored
        /// procedure and reloads the whole list; returns the name the form was saved under.
        /// </summary>
        public string ImportFromXMLString(string xmlString)
        {
            UDFForm newUdf = Add<UDFForm>(null, "New");
            newUdf.FromXML(xmlString);
            // The count includes the new form itself, so more than one match means another form
            // already has the name. Example: importing Eye Exam while one Eye Exam exists counts
            // 2, and the current date and time are appended in parentheses.
            int nFound = 0;
            foreach (UDFForm udf in this.List)
            {
                if (udf.Name == newUdf.Name)
                {
                    nFound++;
                }
            }
            if (nFound > 1)
            {
                newUdf.Name = newUdf.Name + "(" + DateTime.Now.ToString() + ")";
            }
            newUdf.Save();
            using (SqlConnection con = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("udfeyegen2update", con))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = 300;
                    cmd.ExecuteScalar();
                }
            }
            Refresh();
            return newUdf.Name;
        }


        public UDFForm FindById(int? id)
        {
            return FindById<UDFForm>(id);
        }

        public UDFForm FindByName(string name)
        {
            return FindByName<UDFForm>(name);
        }


        /// <summary>
        /// Returns the first active MD form, in sorted order, that the current user may both see
        /// and use, or null.
        /// </summary>
        public UDFForm GetMedicalDesktop()
        {
            foreach (UDFForm udf in _list)
            {
                if (udf.Type == "MD" && udf.Status == 0)
                {
                    if (udf.IsVisible() == true && udf.IsEnabled() == true)
                    {
                        return udf;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same lookup for claim desktops with type CL.
        /// </summary>
        public UDFForm GetClaimMedicalDesktop()
        {
            foreach (UDFForm udf in _list)
            {
                if (udf.Type == "CL" && udf.Status == 0)
                {
                    if (udf.IsVisible() == true && udf.IsEnabled() == true)
                    {
                        return udf;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The lookups for PD, PO, CD and VD also require the form to be visible and enabled, but
        /// they do not check Status.
        /// </summary>
        public UDFForm GetPatientDetails()
        {
            foreach (UDFForm udf in _list)
            {
                if (udf.Type == "PD")
                {
                    if (udf.IsVisible() == true && udf.IsEnabled() == true)
                    {
                        return udf;
                    }
                }
            }
            return null;
        }

        public UDFForm GetOrganisationDetails()
        {
            foreach (UDFForm udf in _list)
            {
                if (udf.Type == "PO")
                {
                    if (udf.IsVisible() == true && udf.IsEnabled() == true)
                    {
                        return udf;
                    }
                }
            }
            return null;
        }

        public UDFForm GetPracticeDetails()
        {
            foreach (UDFForm udf in _list)
            {
                if (udf.Type == "CD")
                {
                    if (udf.IsVisible() == true && udf.IsEnabled() == true)
                    {
                        return udf;
                    }

                }
            }
            return null;
        }

        public UDFForm GetProviderDetails()
        {
            foreach (UDFForm udf in _list)
            {
                if (udf.Type == "VD")
                {
                    if (udf.IsVisible() == true && udf.IsEnabled() == true)
                    {
                        return udf;
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first KM form with no rights or status check.
        /// </summary>
        public UDFForm GetMainKiosk()
        {
            foreach (UDFForm form in this)
            {
                if (form.Type == "KM")
                {
                    return form;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every visible and enabled PDM form in sorted order, not just the first one.
        /// </summary>
        public List<UDFForm> GetPatientDetailsTabs()
        {
            List<UDFForm> udfList = new List<UDFForm>();
            foreach (UDFForm udf in _list)
            {
                if (udf.Type == "PDM")
                {
                    if (udf.IsVisible() == true && udf.IsEnabled() == true)
                    {
                        udfList.Add(udf);
                    }
                }
            }
            return udfList;
        }

        /// <summary>
        /// The two columns match the two values UDFForm.ToStringArray returns, and ColumnWidths
        /// gives their widths in the same order.
        /// </summary>
        public override string[] ColumnNames(int columnMode)
        {
            return new string[] { "Name", "Type" };
        }


        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 190, 190 };
        }

        /// <summary>
        /// Orders forms by type code, then by name within a type, with null names placed before any
        /// other name; DoDataChanged is raised afterwards. Example: MD forms come before MDP forms,
        /// and two MDP forms are ordered by name.
        /// </summary>
        public override void Sort()
        {
            _list.Sort((x, y) =>
            {
                if (((UDFForm)x).Type == ((UDFForm)y).Type) {
                    if (x.Name == null)
                    {
                        if (y.Name == null)
                        {
                            return 0;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        if (y.Name == null)
                        {
                            return 1;
                        }
                        else
                        {
                            return x.Name.CompareTo(y.Name);
                        }
                    }
                }
                
                return ((UDFForm)x).Type.CompareTo(((UDFForm)y).Type);
            });
            DoDataChanged();
        }


        /// <summary>
        /// Starts with an empty entry, adds each distinct non-empty group name from every form's
        /// fields, then sorts, so the empty entry comes first.
        /// </summary>
        public List<string> GetGroups()
        {
            List<string> groups = new List<string>();
            groups.Add("");
            foreach (UDFForm udf in List)
            {
                foreach (Field field in udf.Fields.List)
                {
                    if (string.IsNullOrEmpty(field.Group) == false)
                    {
                        if (groups.Contains(field.Group) == false)
                        {
                            groups.Add(field.Group);
                        }
                    }
                }
            }
            groups.Sort();
            return groups;
        }

        /// <summary>
        /// Builds trimmed Form:Field labels for active, named fields of type D, M or T whose table
        /// is master, patient, medical or matern, or starts with dd_mas or dd_med; duplicates are
        /// kept.
        /// </summary>
        public List<string> GetDates()
        {
            List<string> dates = new List<string>();
            foreach (UDFForm udf in List)
            {
                foreach (Field field in udf.Fields.List)
                {
                    if (field.Status == 0)
                    {
                        string tableName = field.TableName.ToLower();
                        if (tableName.StartsWith("dd_mas") || tableName == "master" || tableName == "patient" || tableName.StartsWith("dd_med") || tableName == "medical" || tableName == "matern")
                        {
                            if (field.FieldType == "D" || field.FieldType == "M" || field.FieldType == "T")
                            {
                                if (string.IsNullOrEmpty(field.Name) == false)
                                {
                                    dates.Add(udf.Name.Trim() + ":" + field.Name.Trim());
                                }
                            }
                        }
                    }
                }
            }
            dates.Sort();
            return dates;
        }

        /// <summary>
        /// Looks up a Form:Field label by exact string match among TEXTBOX fields of type D, M or
        /// T, and returns the first hit or null.
        /// </summary>
        public Field FindDateField(string name)
        {
            foreach (UDFForm udf in List)
            {
                foreach (Field field in udf.Fields.List)
                {
                    if (field.FieldClass.ToUpper() == "TEXTBOX")
                    {
                        if (field.FieldType == "D" || field.FieldType == "M" || field.FieldType == "T")
                        {
                            if (udf.Name + ":" + field.Name == name)
                            {
                                return field;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists trimmed Form:Field labels of named CHECKBOX fields on forms whose type starts with
        /// M, after a leading empty entry, then sorts them.
        /// </summary>
        public List<string> GetCheckBoxes()
        {
            List<string> boxes = new List<string>();
            boxes.Add("");
            foreach (UDFForm udf in List)
            {
                if (udf.Type.StartsWith("M"))
                {
                    foreach (Field field in udf.Fields.List)
                    {
                        if (field.FieldClass.ToUpper() == "CHECKBOX")
                        {
                            if (string.IsNullOrEmpty(field.Name) == false)
                            {
                                boxes.Add(udf.Name.Trim() + ":" + field.Name.Trim());
                            }
                        }
                    }
                }
            }
            boxes.Sort();
            return boxes;
        }

        /// <summary>
        /// Finds the first CHECKBOX field on a form whose type starts with M and whose Form:Field
        /// label equals name exactly, or returns null.
        /// </summary>
        public Field FindCheckBoxField(string name)
        {
            foreach (UDFForm udf in List)
            {
                if (udf.Type.StartsWith("M"))
                {
                    foreach (Field field in udf.Fields.List)
                    {
                        if (field.FieldClass.ToUpper() == "CHECKBOX")
                        {
                            if (udf.Name + ":" + field.Name == name)
                            {
                                return field;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
