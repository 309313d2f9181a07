/*
 * Holds one user-defined form and moves it between the dbo.u_udc table and an XML form. Its state
 * is the type code, size, summary notes, fast keys, and the Fields and Rules collections it owns.
 * Property setters raise DoDataChanged only when a value actually changes, while FromXML writes
 * the backing fields directly and raises nothing. Save writes the form row first, inserting when
 * there is no positive id and updating otherwise, then saves Fields and Rules; Load reloads only
 * those two collections. Permission checks go through UDFProperty.CheckRights with a key built
 * from the form id, and the field-count helpers read their figures from dbo.s_info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quariria.model;
using lanvevel;
using static quariria.viewinterfaces.Statics;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace quariria.udf
{
    public class UDFForm : DataItem
    {
        /// <summary>
        /// Short type code such as MD, MDP, PD or CD; FromXML maps long type names to these codes
        /// before storing them here.
        /// </summary>
        private String _type;

        public string Type
        {
            set
            {
                if (value != _type)
                {
                    _type = value;
                    // When the new code names a known type and either dimension is still zero,
                    // both width and height are taken from that type's defaults, and a form that
                    // already has a full size keeps it. Example: a fresh form at 0 by 0 that is
                    // set to MDP takes the MDP type's width and height.
                    UDFType udft = UDFTypes.All.FindByCode(_type);
                    if (udft != null)
                    {
                        if(_width==0 || _height==0)
                        {
                            _width = udft.Width;
                            _height = udft.Height;
                        }
                    }
                    DoDataChanged();
                }
            }
            get
            {
                return _type;
            }
        }

        private string _summaryNotes = "";
        public string SummaryNotes
        {
            set
            {
                if (value != _summaryNotes)
                {
                    _summaryNotes = value;
                    DoDataChanged();
                }
            }
            get
            {
                return _summaryNotes;
            }
        }

        private Fields _fields = null;
        public Fields Fields { get { return _fields; } }

        private Rules _rules = null;
        public Rules Rules { get { return _rules; } }

        private int _mdType = 0;
        public int Mdtype
        {
            set
            {
                if (value != _mdType)
                {
                    _mdType = value;
                    DoDataChanged();
                }
            }
            get
            {
                return _mdType;
            }
        }

        private int _width = 0;
        public int Width
        {
            set
            {
                if (value != _width)
                {
                    _width = value;
                    DoDataChanged();
                }
            }
            get
            {
                return _width;
            }
        }

        private int _height = 0;
        public int Height
        {
            set
            {
                if (value != _height)
                {
                    _height = value;
                    DoDataChanged();
                }
            }
            get
            {
                return _height;
            }
        }

        private string _fastKey1 = "";
        public string FastKey1
        {
            set
            {
                if (value != _fastKey1)
                {
                    _fastKey1 = value;
                    DoDataChanged();
                }
            }
            get
            {
                return _fastKey1;
            }
        }

        private string _fastKey2 = "";
        public string FastKey2
        {
            set
            {
                if (value != _fastKey2)
                {
                    _fastKey2 = value;
                    DoDataChanged();
                }
            }
            get
            {
                return _fastKey2;
            }
        }

        /// <summary>
        /// Starts true and is set to true again by Load, Save and FromXML; the setter only stores
        /// the value and raises no change event, and nothing in this class sets it to false.
        /// </summary>
        private bool _changed = true;
        public bool Changed
        {
            set
            {
                _changed = value;
            }
            get
            {
                return _changed;
            }
        }

        /// <summary>
        /// Both constructors create the child collections with this form as owner before anything
        /// else, because FromXML fills them.
        /// </summary>
        public UDFForm()
        {
            _fields = new Fields(this);
            _rules = new Rules(this);
        }
        public UDFForm(string xml)
        {
            _fields = new Fields(this);
            _rules = new Rules(this);
            FromXML(xml);
        }

        /// <summary>
        /// Reloads only the child fields and rules; the form's own columns are set by UDFForms.Load
        /// through the property setters.
        /// </summary>
        public void Load()
        {
            _fields.Load();
            _rules.Load();
            _changed = true;
        }

        /// <summary>
        /// Returns the form name and the display name of its type, or Unknown when the code is not
        /// in UDFTypes.All; the two entries line up with UDFForms.ColumnNames.
        /// </summary>
        public override string[] ToStringArray(int columnMode)
        {
            string type = "Unknown";
            UDFType udft = UDFTypes.All.FindByCode(_type);
            if (udft != null)
            {
                type = udft.Name;
            }
            return new string[] { _name, type };
        }

        public override void Save()
        {
            // A null or non-positive id means the form has no row yet, so it is inserted and the
            // value from scope_identity becomes its id.
            if (_id == null || _id < 1)
            {
                using (SqlConnection con = new SqlConnection(DatabaseConnector.ConnectionString()))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(@"
                        insert into dbo.u_udc
                        (
                            [name], [summarynotes], [status], [type], [mdtype], [width], [height], [fastkey1], [fastkey2], [creator], [created], [modifier], [updated]
                        )
                        values
                        (
                            @name, @summarynotes, @status, @type, @mdtype, @width, @height, @fastkey1, @fastkey2, @user, getdate(), @user, getdate()
                        )
                        select scope_identity()
                    ", con))
                    {
                        cmd.CommandTimeout = 300;
                        cmd.Parameters.AddWithValue("name", _name);
                        cmd.Parameters.AddWithValue("summarynotes", _summaryNotes);
                        cmd.Parameters.AddWithValue("status", _status);
                        cmd.Parameters.AddWithValue("type", _type);
                        cmd.Parameters.AddWithValue("mdtype", _mdType);
                        cmd.Parameters.AddWithValue("width", _width);
                        cmd.Parameters.AddWithValue("height", _height);
                        cmd.Parameters.AddWithValue("fastkey1", _fastKey1);
                        cmd.Parameters.AddWithValue("fastkey2", _fastKey2);
                        cmd.Parameters.AddWithValue("user", DatabaseConnector.UserName);
                        _id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                // The id has just changed from unset to a database value, so the owning list, if
                // there is one, gets RefreshHash called.
                if (DataList != null)
                {
                    DataList.RefreshHash();
                }
            }
            else
            {
                // Existing rows are updated in full by udcid, while creator and created keep the
                // values written on insert.
                using (SqlConnection con = new SqlConnection(DatabaseConnector.ConnectionString()))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(@"
                        update dbo.u_udc set
                            [name] = @name,
                            [summarynotes] = @summarynotes,
                            [status] = @status,
                            [type] = @type,
                            [mdtype] = @mdtype,
                            [width] = @width,
                            [height] = @height,
                            [fastkey1] = @fastkey1,
                            [fastkey2] = @fastkey2,
                            [modifier] = @user, 
                            [updated] = getdate()
                        where
                            [udcid] = @id
                    ", con))
                    {
                        cmd.CommandTimeout = 300;
                        cmd.Parameters.AddWithValue("id", _id);
                        cmd.Parameters.AddWithValue("name", _name);
                        cmd.Parameters.AddWithValue("summarynotes", _summaryNotes);
                        cmd.Parameters.AddWithValue("status", _status);
                        cmd.Parameters.AddWithValue("type", _type);
                        cmd.Parameters.AddWithValue("mdtype", _mdType);
                        cmd.Parameters.AddWithValue("width", _width);
                        cmd.Parameters.AddWithValue("height", _height);
                        cmd.Parameters.AddWithValue("fastkey1", _fastKey1);
                        cmd.Parameters.AddWithValue("fastkey2", _fastKey2);
                        cmd.Parameters.AddWithValue("user", DatabaseConnector.UserName);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            // Child collections are saved after the form row, so on insert the form already holds
            // its new id when Fields and Rules save.
            _fields.Save();
            _rules.Save();
            _changed = true;
        }

        /// <summary>
        /// Drops unsaved edits by reloading fields and rules, then refreshing the owning list from
        /// the database.
        /// </summary>
        public void Cancel()
        {
            Load();
            DataList.Refresh();
        }

        public void FromXML(string xml)
        {
            // Characters 0x19 and 0x00 are not allowed in XML 1.0 and would make XElement.Parse
            // throw, so they are replaced with spaces first.
            XElement elem1 = XElement.Parse(xml.Replace((char)0x0019, ' ').Replace((char)0x0000, ' '));
            _name = (string)elem1.Element("name");
            _summaryNotes = (string)elem1.Element("summarynotes");
            // A missing mdtype element becomes 0; the int cast would throw on a missing element,
            // so presence is checked first.
            if (elem1.Element("mdtype") == null)
            {
                _mdType = 0;
            }
            else
            {
                _mdType = (int)elem1.Element("mdtype");
            }
            _type = ((string)elem1.Element("typename")).Trim();
            // Type names longer than three characters are long display names and are mapped to
            // short codes, while codes of three characters or fewer pass through, as do long names
            // not listed here. Example: Medical Desktop RSB becomes MDP and Patient Details More
            // becomes PDM.
            if (_type.Length > 3)
            {
                switch (_type)
                {
                    case "Medical Desktop":
                        _type = "MD";
                        break;
                    case "Medical Desktop LHS":
                        _type = "MD";
                        break;
                    case "Medical Desktop LSB":
                        _type = "MD";
                        break;
                    case "Medical Desktop Additional":
                        _type = "MDP";
                        break;
                    case "Medical Desktop Additional Page":
                        _type = "MDP";
                        break;
                    case "Medical Desktop RSB":
                        _type = "MDP";
                        break;
                    case "Medical Desktop Visit Type":
                        _type = "MDP";
                        break;
                    case "Medical Desktop Visit Type Additional Details":
                        _type = "MDP";
                        break;
                    case "Patient Details Main":
                        _type = "PD";
                        break;
                    case "User-Defined Patient Details Box":
                        _type = "PD";
                        break;
                    case "Patient Details Additional Page":
                        _type = "PDP";
                        break;
                    case "Additional patient details":
                        _type = "PDP";
                        break;
                    case "User-defined patient details page":
                        _type = "PDP";
                        break;
                    case "Patient Details More":
                        _type = "PDM";
                        break;
                    case "Practice Details":
                        _type = "CD";
                        break;
                    case "Practice Details (Additional)":
                        _type = "CDP";
                        break;
                    case "Additional Practice Details":
                        _type = "CDP";
                        break;
                    case "Provider Details":
                        _type = "VD";
                        break;
                    case "MDP":
                        _type = "MDP";
                        break;
                }
            }

            // Without a width or height element, the size falls back to the defaults of the type
            // code resolved by the mapping above.
            if (elem1.Element("width") == null)
            {
                UDFType udft = UDFTypes.All.FindByCode(_type);
                _width = udft.Width;
            }
            else
            {
                _width = (int)elem1.Element("width");
            }
            if (elem1.Element("height") == null)
            {
                UDFType udft = UDFTypes.All.FindByCode(_type);
                _height = udft.Height;
            }
            else
            {
                _height = (int)elem1.Element("height");
            }
            // The child collections parse their own parts of the document; the values above went
            // straight into fields, so no change events fire during an import.
            _fields.FromXML(elem1.Element("udffieldlist"));
            _rules.FromXML(elem1.Element("rules"));
            _changed = true;
        }

        public string ToXML()
        {
            // Writes the short type code under typename, which FromXML keeps unchanged on reading
            // back because it has no more than three characters; fast keys and status are not
            // written.
            XElement elem = new XElement("udf1",
                new XElement("name", _name),
                new XElement("typename", _type),
                new XElement("summarynotes", _summaryNotes),
                new XElement("mdtype", _mdType),
                new XElement("width", _width),
                new XElement("height", _height),
                Fields.ToXML(),
                Rules.ToXML());
            return elem.ToString();
        }

        /// <summary>
        /// Returns the sorted names of named fields, leaving out LINE, LABEL, GRAPHBUTTON and LINK
        /// fields unless includeNonData is set; duplicate names are kept.
        /// </summary>
        public List<string> GetControlNames(bool includeNonData)
        {
            List<string> names = new List<string>();
            foreach (Field field in _fields)
            {
                if (string.IsNullOrEmpty(field.Name) == false)
                {
                    if(includeNonData || (field.FieldClass != "LINE" && field.FieldClass != "LABEL" && field.FieldClass != "GRAPHBUTTON" && field.FieldClass != "LINK"))
                    {
                        names.Add(field.Name);
                    }
                }
            }
            names.Sort();
            return names;
        }

        public List<string> GetNumericControlNames()
        {
            List<string> names = new List<string>();
            foreach (Field field in _fields)
            {
                if (string.IsNullOrEmpty(field.Name) == false)
                {
                    // && binds tighter than ||, so TEXTBOX and OPTICSTEXTBOX fields count only
                    // with field type N or I, while SLIDER, VA and GLASSESVA fields count whatever
                    // their type.
                    if (field.FieldClass == "TEXTBOX" && (field.FieldType == "N" || field.FieldType == "I") ||
                        field.FieldClass == "SLIDER" ||
                        field.FieldClass == "VA" ||
                        field.FieldClass == "GLASSESVA" ||
                        field.FieldClass == "OPTICSTEXTBOX" && (field.FieldType == "N" || field.FieldType == "I"))
                    {
                        names.Add(field.Name);
                    }
                }
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// Sorted names of every named PICKLIST field on the form.
        /// </summary>
        public List<string> GetPickLists()
        {
            List<string> names = new List<string>();
            foreach (Field field in _fields)
            {
                if (string.IsNullOrEmpty(field.Name) == false)
                {
                    if (field.FieldClass == "PICKLIST")
                    {
                        names.Add(field.Name);
                    }
                }
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// Each of these helpers reads one UDFForms flag: SEC_HIDDEN set makes the form invisible,
        /// SEC_DISABLED set makes it disabled, and SEC_READONLY set makes it read-only.
        /// </summary>
        public bool IsVisible()
        {
            return Rights(UDFForms.SEC_HIDDEN) == false;
        }

        public bool IsEnabled()
        {
            return Rights(UDFForms.SEC_DISABLED) == false;
        }

        public bool IsReadOnly()
        {
            return Rights(UDFForms.SEC_READONLY) == true;
        }

        /// <summary>
        /// Modifying is allowed only when none of six flags is set: no-add, no-modify, no-merge,
        /// hidden, disabled and read-only.
        /// </summary>
        public bool CanModify()
        {
            return !Rights(UDFForms.SEC_NOADD) && !Rights(UDFForms.SEC_NOMODIFY) && !Rights(UDFForms.SEC_NOMERGE) && !Rights(UDFForms.SEC_HIDDEN) && !Rights(UDFForms.SEC_DISABLED) && !Rights(UDFForms.SEC_READONLY);
        }

        public bool CanDelete()
        {
            return !Rights(UDFForms.SEC_NODELETE);
        }

        /// <summary>
        /// The rights key is UDFFORM followed by the id, so an unsaved form with a null id checks
        /// the key UDFFORM0.
        /// </summary>
        private bool Rights(int attrib)
        {
            string key = "UDFFORM" + _id.GetValueOrDefault().ToString();
            return UDFProperty.CheckRights(key, attrib);
        }

        /// <summary>
        /// Renames active dbo.u_uoption rows from the form's current name to newName. It matches on
        /// _name, so it has to run while _name still holds the old name, before the form itself is
        /// renamed.
        /// </summary>
        public void UpdateDefaultOptionName(string newName)
        {
            using (SqlConnection con = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(@"
                    update dbo.u_uoption set
                        [medopt] = @newname,
                        [modifier] = @user, 
                        [updated] = getdate()
                    where
                        [status] = 0 and [medopt] = @name
                ", con))
                {
                    cmd.CommandTimeout = 300;
                    cmd.Parameters.AddWithValue("newname", newName);
                    cmd.Parameters.AddWithValue("name", _name);
                    cmd.Parameters.AddWithValue("user", DatabaseConnector.UserName);
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Reads how many fields of a category are in use from dbo.s_info, choosing the column by
        /// the type code's first letter: P reads the master column, C the option column, V the
        /// provider column, and anything else the medical column. Example: PDP reads nummasterudf
        /// and MDP reads nummedicaludf.
        /// </summary>
        public int NumFieldsUsed(string type)
        {
            string numType = "nummedicaludf";
            if (type.StartsWith("P"))
            {
                numType = "nummasterudf";
            }
            else if (type.StartsWith("C"))
            {
                numType = "numaoptionudf";
            }
            else if (type.StartsWith("V"))
            {
                numType = "numproviderudf";
            }
            // The count stays 1 when s_info returns no row, and a null column value gives 0.
            int numFields = 1;
            using (SqlConnection con = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("select [" + numType + "] from dbo.s_info", con))
                {
                    cmd.CommandTimeout = 300;
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            numFields = rdr[numType] == System.DBNull.Value ? 0 : (int)rdr[numType];
                        }
                    }
                }
            }
            return numFields;
        }

        /// <summary>
        /// Field limits by the type code's first letter: M gives 4000, P, C and V give 1200, and
        /// anything else gives 1000. Example: CDP gives 1200.
        /// </summary>
        public int MaxFieldsAvailable(string type)
        {
            if (type.StartsWith("M"))
            {
                return 4000;
            }
            else if (type.StartsWith("P"))
            {
                return 1200;
            }
            else if (type.StartsWith("C"))
            {
                return 1200;
            }
            else if (type.StartsWith("V"))
            {
                return 1200;
            }
            return 1000;
        }
    }
}
