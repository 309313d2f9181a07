/*
 * A user-defined form field. It holds its layout and data binding, saves its own definition to
 * dbo.u_udcfield and reads or writes its bound value in patient data tables. Setting TableName, or
 * loading from XML, runs UpdateData. UpdateData builds the database table name, looks up the key
 * column in the owning Fields list's WhereFields map and sets the level code. LoadDataValue,
 * SaveDataValue, GetLastEntry and GetHistory all build their SQL from those derived values, and
 * ConstraintValue chooses which record id the key column is matched against.
 */
using quariria.helpers;
using static quariria.viewinterfaces.Statics;
using lanvevel;
using lanvevel.rtf_to_text;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;

namespace quariria.udf
{
	public class Field : quariria.model.DataItem
	{
		/// <summary>
		/// Legacy list identifiers, compared in lower case. FromXML turns a TEXTBOX whose list
		/// items equal one of these into a FINDBOX.
		/// </summary>
		private List<string> _oldItemListMatch = new List<string>() { "list:countries", "list:employers", "list:redirectorpatients", "list:occupations", "list:ethnicities", "list:providers", "list:allproviders", "list:redirectors", "list:subsidisers", "list:feescalers", "list:insurers", "list:titles" };

		private int _x = 0;
		/// <summary>
		/// Like most setters here, this one raises DoDataChanged only when the value actually
		/// differs, so assigning the current value again does not mark the item as changed.
		/// </summary>
		public int X
		{
			get { return _x; }
			set
			{
				if (value != _x)
				{
					_x = value;
					DoDataChanged();
				}
			}
		}

		private int _y = 0;
		public int Y
		{
			get { return _y; }
			set
			{
				if (value != _y)
				{
					_y = value;
					DoDataChanged();
				}
			}
		}

		private int _width = 0;
		public int Width
		{
			get { return _width; }
			set
			{
				if (value != _width)
				{
					_width = value;
					DoDataChanged();
				}
			}
		}

		private int _height = 0;
		public int Height
		{
			get { return _height; }
			set
			{
				if (value != _height)
				{
					_height = value;
					DoDataChanged();
				}
			}
		}

		/// <summary>
		/// Zoom starts at a scale of 1.0. Neither Save nor ToXML writes it, so it exists only in
		/// memory.
		/// </summary>
		private decimal _zoomX = (decimal)1.0;
		public decimal ZoomX
		{
			get { return _zoomX; }
			set
			{
				if (value != _zoomX)
				{
					_zoomX = value;
					DoDataChanged();
				}
			}
		}

		private decimal _zoomY = (decimal)1.0;
		public decimal ZoomY
		{
			get { return _zoomY; }
			set
			{
				if (value != _zoomY)
				{
					_zoomY = value;
					DoDataChanged();
				}
			}
		}

		private int _tabOrder = 0;
		public int TabOrder
		{
			get { return _tabOrder; }
			set
			{
				if (value != _tabOrder)
				{
					_tabOrder = value;
					DoDataChanged();
				}
			}
		}

		private int _zOrder = 0;
		public int ZOrder
		{
			get { return _zOrder; }
			set
			{
				if (value != _zOrder)
				{
					_zOrder = value;
					DoDataChanged();
				}
			}
		}

		private string _info = "";
		public string Info
		{
			get { return _info; }
			set
			{
				if (value != _info)
				{
					_info = value;
					DoDataChanged();
				}
			}
		}

		private string _listItems = "";
		/// <summary>
		/// The stored text has "~~~" separators turned into commas. The comparison uses the
		/// incoming text, so any value containing "~~~" always counts as changed. FromXML writes
		/// _listItems directly, so only values set here are converted.
		/// </summary>
		public string ListItems
		{
			get { return _listItems; }
			set
			{
				if (value != _listItems)
				{
					_listItems = value.Replace("~~~", ",");

					DoDataChanged();
				}
			}
		}

		private string _tableName = "";
		public string TableName
		{
			get { return _tableName; }
			set
			{
				if (value != _tableName)
				{
					_tableName = value;
					DoDataChanged();
				}

				// UpdateData runs even when the name is unchanged, which refreshes the derived
				// table name, key column and level. It needs DataList to already be a Fields list
				// whose WhereFields has an entry for this table.
				UpdateData();
			}
		}

		private string _fieldName = "";
		public string FieldName
		{
			get { return _fieldName; }
			set
			{
				if (value != _fieldName)
				{
					_fieldName = value;
					DoDataChanged();
				}
			}
		}

		private string _fieldType = "";
		public string FieldType
		{
			get { return _fieldType; }
			set
			{
				if (value != _fieldType)
				{
					_fieldType = value;
					DoDataChanged();
				}
			}
		}

		private string _fieldClass = "";
		public string FieldClass
		{
			get { return _fieldClass; }
			set
			{
				if (value != _fieldClass)
				{
					_fieldClass = value;
					DoDataChanged();
				}
			}
		}

		private string _group = "";
		public string Group
		{
			get { return _group; }
			set
			{
				if (value != _group)
				{
					_group = value;
					DoDataChanged();
				}
			}
		}

		private bool _isAuditable = false;
		public bool IsAuditable
		{
			get { return _isAuditable; }
			set
			{
				if (value != _isAuditable)
				{
					_isAuditable = value;
					DoDataChanged();
				}
			}
		}

		private string _databaseTableName = "";

		public string DatabaseTableName
		{
			get { return _databaseTableName; }
			set
			{
				if (value != _databaseTableName)
				{
					_databaseTableName = value;
					DoDataChanged();
				}
			}
		}

		/// <summary>
		/// Key column of the bound table, taken from WhereFields by UpdateData. The read, write and
		/// history queries match it against a record id.
		/// </summary>
		private string _whereField = "";
		private bool _isMedical = false;
		public bool IsMedical { get { return _isMedical; } }

		/// <summary>
		/// One-letter level code set by UpdateData from the key column: M medical, P patient
		/// (MASTER), V provider, C practice (AOPTION), L claim. GetFieldLevel turns it into a
		/// label.
		/// </summary>
		public string _fieldLevel = "";

		public string FieldLevel
		{
			get { return _fieldLevel; }
			set { _fieldLevel = value; }
		}

		private ProviderOverrides _providerOverrides = null;
		public ProviderOverrides ProviderOverrides
		{
			get { return _providerOverrides; }
			set { _providerOverrides = value; }
		}

		/// <summary>
		/// -1 means not yet loaded. The first read asks DataSelectionStore and caches the result
		/// for the life of this instance.
		/// </summary>
		private int _defaultVaFormat = -1;
		private int DefaultVaFormat
		{
			get
			{
				if (_defaultVaFormat == -1)
				{
					_defaultVaFormat = DataSelectionStore.GetDefaultVaFormat();
				}
				return _defaultVaFormat;
			}
		}
		/// <summary>
		/// Case-insensitive: a field name starting with "l", or a display name ending in " - l",
		/// counts as the left side. For example "LVA" is left and "RVA" is not. GetHistory uses
		/// this to choose the left or right VA format.
		/// </summary>
		public bool IsLeft => (_fieldName ?? "").ToLower().StartsWith("l") || (_name ?? "").ToLower().EndsWith(" - l");
		
		/// <summary>
		/// FromXML maps the legacy class OPTICSVA to one of these two values, so both old and new
		/// definitions are recognised.
		/// </summary>
		public bool IsVA()
		{
			return _fieldClass.ToUpper() == "VA" || _fieldClass.ToUpper() == "GLASSESVA";
		}

		/// <summary>
		/// Any code other than the five known ones, including an empty one, gives an empty suffix.
		/// </summary>
		public string GetFieldLevel()
		{
			if (_fieldLevel == "M")
			{
				return " - Medical";
			}
			else if (_fieldLevel == "P")
			{
				return " - Patient";
			}
			else if (_fieldLevel == "V")
			{
				return " - Provider";
			}
			else if (_fieldLevel == "C")
			{
				return " - Practice";
			}
			else if (_fieldLevel == "L")
			{
				return " - Claim";
			}

			return "";
		}

		/// <summary>
		/// Doubling "]" keeps the whole name inside one quoted identifier, so "a]b" becomes
		/// "[a]]b]". A null name gives "[]".
		/// </summary>
		private static string Bracket(string name)
		{
			return "[" + (name ?? "").Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Builds the database table name. "eyeglass" becomes "U_EYEGLASS", a name starting with
		/// "DD" such as "DD_MED1" keeps no prefix, and an empty name stays empty. Checks run in
		/// order and the first match wins. If the key column matches none of them, the previous
		/// level code is kept.
		/// </summary>
		private void UpdateData()
		{
			_databaseTableName = _tableName.ToUpper();

			if (_databaseTableName != "" && _databaseTableName.StartsWith("DD") == false)
			{
				_databaseTableName = "U_" + _databaseTableName;
			}

			_whereField = ((Fields)(this.DataList)).WhereFields[_tableName.ToUpper()];

			if (_whereField.Contains("MEDICAL"))
			{
				_fieldLevel = "M";
			}
			else if (_whereField.Contains("MASTER"))
			{
				_fieldLevel = "P";
			}
			else if (_whereField.Contains("PROVIDER"))
			{
				_fieldLevel = "V";
			}
			else if (_whereField.Contains("AOPTION"))
			{
				_fieldLevel = "C";
			}
			else if (_whereField.Contains("CLAIM"))
			{
				_fieldLevel = "L";
			}

			_isMedical = _whereField.Contains("MEDICALID");
		}

		/// <summary>
		/// Info holds "~~~"-separated parts. "a~~~b~~~Desc" gives "Desc", and fewer than three
		/// parts give "".
		/// </summary>
		public static string GetDescriptionFromInfo(string value)
		{
			string[] param = value.ToString().Split(new string[] { "~~~" }, StringSplitOptions.None);

			if (param.Length > 2)
			{
				return param[2]; // Description is the 3rd part
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// The thirteenth part is read. A missing or non-numeric part gives 0, because TryParse
		/// sets dec to 0 when it fails.
		/// </summary>
		public static int GetNumDecimalsFromInfo(string value)
		{
			int dec = 0;
			string[] param = value.ToString().Split(new string[] { "~~~" }, StringSplitOptions.None);
			if (param.Length > 12)
			{
				int.TryParse(param[12], out dec);
			}
			return dec;
		}

		/// <summary>
		/// Each table holds 200 numbered fields. For "M", numbers 1 to 200 give dd_MED1 and 201
		/// gives dd_MED2. Any type not starting with M, P or C falls through to dd_PRO. Integer
		/// division truncates toward zero, so 0 also gives table 1.
		/// </summary>
		public static string GetTableNameFromTypeAndFieldNumber(string type, int fieldNumber)
		{
			if (type.StartsWith("M"))
			{
				return "dd_MED" + (((fieldNumber - 1) / 200) + 1);
			}
			else if (type.StartsWith("P"))
			{
				return "dd_MAS" + (((fieldNumber - 1) / 200) + 1);
			}
			else if (type.StartsWith("C"))
			{
				return "dd_AOP" + (((fieldNumber - 1) / 200) + 1);
			}
			else
			{
				return "dd_PRO" + (((fieldNumber - 1) / 200) + 1);
			}
		}

		/// <summary>
		/// The fourteenth part is returned as it is stored, and "N" is returned when it is absent.
		/// </summary>
		public static string GetShowPosSignFromInfo(string value)
		{
			string showPosSign = "N";
			string[] param = value.ToString().Split(new string[] { "~~~" }, StringSplitOptions.None);
			if (param.Length > 13)
			{
				showPosSign = param[13];
			}
			return showPosSign;
		}

		/// <summary>
		/// Gets the constraint value for the given table
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public int ConstraintValue(string table)
		{
			//Need to get the correct ID based on the type of the item
			if (table == "MASTER" || table == "PATIENT" || table.StartsWith("DD_MAS"))
			{
				// The comparisons are case-sensitive and expect upper-case names, which both
				// callers in this class pass.
				return UDFProperty.CurrentMasterId();
			}
			else if (table == "EYEGLASS")
			{
				return UDFProperty.CurrentGlassesId();
			}
			else if (table == "PRO_PAT")
			{
				return UDFProperty.CurrentProblemId();
			}
			else if (table == "PROVIDER" || table.StartsWith("DD_PRO"))
			{
				return UDFProperty.SetupProviderId();
			}
			else if (table == "AOPTION")
			{
				// The practice table uses its highest aoptionid. The id stays 0 unless the query
				// callback assigns it.
				int aoptionid = 0;
				"select max([aoptionid]) from dbo.u_aoption".with("",
					r =>
					{
						aoptionid = Convert.ToInt32(r.GetValue(0));
					});
				return aoptionid;
			}
			else
			{
				// Every table not matched above is keyed by the current medical note id.
				return UDFProperty.CurrentMedicalId(); // Medical, Family, Family History, Social History
			}
		}

		/// <summary>
		/// The cached records for the current medical note are checked first, with table and field
		/// names in lower case. A cached value is returned without a database query. The cache is
		/// always read for the current medical id, whatever the field's level.
		/// </summary>
		public string LoadDataValue()
		{
			if (!string.IsNullOrEmpty(_fieldName))
			{
				Dictionary<string, DataRecord> DataRecords = UDFProperty.CurrentPatientMedicalDataRecords(UDFProperty.CurrentMedicalId());
				if (DataRecords != null)
				{
					if (DataRecords.ContainsKey(_databaseTableName.ToLower()))
					{
						DataRecord dr = DataRecords[_databaseTableName.ToLower()];
						if (dr.Has(_fieldName.ToLower()))
							return dr.String(_fieldName.ToLower());
					}
				}

				string returnValue = "";

				using (SqlConnection conn = new SqlConnection(DatabaseConnector.ConnectionString()))
				{
					conn.Open();
					// The field and key column are bracketed, while the table name is used as
					// UpdateData built it. The record id goes in as a parameter.
					using (SqlCommand cmd = new SqlCommand("select " + Bracket(_fieldName) + " from " + _databaseTableName + " where " + Bracket(_whereField) + " = @id", conn))
					{
						// Allows the query up to 300 seconds.
						cmd.CommandTimeout = 300;
						cmd.Parameters.AddWithValue("id", ConstraintValue(_tableName.ToUpper()));

						using (SqlDataReader sqlDataReader = cmd.ExecuteReader())
						{
							// No row, or a NULL value, gives "". Dates come back as dd/MM/yyyy
							// HH:mm:ss, and all other values are trimmed.
							if (sqlDataReader.Read())
							{
								object value = sqlDataReader.GetValue(0);

								if (value == null)
								{
									returnValue = "";
								}
								else if (value == DBNull.Value)
								{
									returnValue = "";
								}
								else if (value is DateTime)
								{
									returnValue = ((DateTime)value).ToString("dd/MM/yyyy HH:mm:ss");
								}
								else
								{
									returnValue = value.ToString().Trim();
								}
							}
						}
					}
				}
				return returnValue;
			}
			return "";
		}

		public void SaveDataValue(string value)
		{
			string tableName = _tableName.ToUpper();

			// The creation stamp of a medical note is never written through here.
			if (!(tableName == "MEDICAL" && _fieldName == "CREATED"))
			{
				int constraintValue = ConstraintValue(tableName);

				// A zero or negative id means there is no current record of that kind, so nothing
				// is written.
				if (constraintValue > 0)
				{
					int count = 0;
					("select count(*) from " + Bracket(_databaseTableName) + " where " + Bracket(_whereField) + " = @id").with("@id int",
						r =>
						{
							count = Convert.ToInt32(r.GetValue(0));
						}, constraintValue);

					// No row yet for this id, so one is inserted. For PRO_PAT no row is inserted,
					// and the value is dropped.
					if (count == 0)
					{
						switch (tableName)
						{
							case "PRO_PAT":
								break;

							// These tables also need the patient's master id. It is placed inline
							// in the SQL, while the key and value stay parameters.
							case "DIABETES":
							case "DIAHIST":
							case "EYEDIAB":
							case "EYEREFPR":
							case "EYEREFPO":
							case "EYECAT":
							case "EYECATPO":
							case "MATERN":
							case "MATVISIT":
							case "CARDIO":
							case "EYELASER":
							case "EYEMOTIL":
								("insert into " + Bracket(_databaseTableName) + " ([fk_master_masterid], " + Bracket(_whereField) + ", " + Bracket(_fieldName) + ") values (" + UDFProperty.CurrentMasterId().ToString() + ", @b, @a)").with("@a varchar(max), @b int", value, constraintValue);
								break;

							default:
								("insert into " + Bracket(_databaseTableName) + " (" + Bracket(_whereField) + ", " + Bracket(_fieldName) + ") values (@b, @a)").with("@a varchar(max), @b int", value, constraintValue);
								break;
						}
					}
					else
					{
						// Adds the dbo schema unless the stored name already begins with it.
						string updateTableName = (_databaseTableName.ToUpper().StartsWith("DBO.")) ? Bracket(_databaseTableName) : "dbo." + Bracket(_databaseTableName.Trim());

						("update " + updateTableName + " set " + Bracket(_fieldName) + " = @a where " + Bracket(_whereField) + " = @b").with("@a varchar(max), @b int", value, constraintValue);

						// After the country list item id changes on a patient row, the stored
						// country code and name are recomputed from it by database functions. For
						// PATIENT the constraint value is the master id.
						if (_listItems.ToUpper() == "LIST:DSCOUNTRIES" && _databaseTableName.ToUpper() == "U_PATIENT")
						{
							("update dbo.u_patient set [bcountryc] = dbo.getdslistcode([fk_bcountry_dslstitmid]), [bcountryn] = dbo.getdslstitmname([fk_bcountry_dslstitmid]) where [fk_master_masterid] = @m").with("@m int", constraintValue);
						}
					}
				}
			}
		}

		public override void Save()
		{
			// A new definition is inserted. scope_identity() is read back into _id, so a later
			// Save updates the row instead. Category is always written as an empty string.
			if (_id == null)
			{
				("\r\n" +
				"                    insert into dbo.u_udcfield\r\n" +
				"                        ([name], [x], [y], [width], [height], [taborder], [zorder], [info], [listitems], [tablename], \r\n" +
				"                        [fieldname],[fieldtype], [fieldclass], [category], [group], [audit], [status], [fk_udc_udcid])\r\n" +
				"                    values\r\n" +
				"                        (@name, @x, @y, @width, @height, @taborder, @zorder, @info, @listitems, @tablename, \r\n" +
				"                        @fieldname, @fieldtype, @fieldclass, @category, @group, @audit, @status, @fk_udc_udcid)\r\n" +
				"                    select scope_identity()\r\n" +
				"                ").with(
				"@name varchar(100), @x int, @y int, @width int, @height int, @taborder int, @zorder int, @info varchar(max), @listitems varchar(max), @tablename varchar(100), " +
				"@fieldname varchar(100), @fieldtype varchar(100), @fieldclass varchar(100), @category varchar(100), @group varchar(100), @audit tinyint, @status tinyint, @fk_udc_udcid int",
					r =>
					{
						_id = Convert.ToInt32(r.GetValue(0));
					}, _name, _x, _y, _width, _height, _tabOrder, _zOrder, _info, _listItems, _tableName, _fieldName, _fieldType, _fieldClass, "", _group, _isAuditable, _status, DataList.Owner.Id);

				// Refresh blank form instances
				if (DataList != null)
				{
					// Refreshes the list's hash after the insert, so blank form instances pick up
					// the new field.
					DataList.RefreshHash();
				}
			}
			else
			{
				("\r\n" +
				"                    update dbo.u_udcfield set\r\n" +
				"                        [name] = @name,\r\n" +
				"                        [x] = @x,\r\n" +
				"                        [y] = @y,\r\n" +
				"                        [width] = @width,\r\n" +
				"                        [height] = @height,\r\n" +
				"                        [taborder] = @taborder,\r\n" +
				"                        [zorder] = @zorder,\r\n" +
				"                        [info] = @info,\r\n" +
				"                        [listitems] = @listitems,\r\n" +
				"                        [tablename] = @tablename,\r\n" +
				"                        [fieldname] = @fieldname,\r\n" +
				"                        [fieldtype] = @fieldtype,\r\n" +
				"                        [fieldclass] = @fieldclass,\r\n" +
				"                        [category] = @category,\r\n" +
				"                        [group] = @group,\r\n" +
				"                        [audit] = @audit,\r\n" +
				"                        [status] = @status,\r\n" +
				"                        [fk_udc_udcid] = @fk_udc_udcid\r\n" +
				"                    where\r\n" +
				"                        [udcfieldid] = @id\r\n" +
				"                ").with(
				"@name varchar(100), @x int, @y int, @width int, @height int, @taborder int, @zorder int, @info varchar(max), @listitems varchar(max), @tablename varchar(100), " +
				"@fieldname varchar(100), @fieldtype varchar(100), @fieldclass varchar(100), @category varchar(100), @group varchar(100), @audit tinyint, @status tinyint, @fk_udc_udcid int, @id int",
				_name, _x, _y, _width, _height, _tabOrder, _zOrder, _info, _listItems, _tableName, _fieldName, _fieldType, _fieldClass, "", _group, _isAuditable, _status, DataList.Owner.Id, _id);
			}

			// Provider overrides are saved after the field row, both for an insert and for an
			// update.
			if (_providerOverrides != null)
			{
				_providerOverrides.Save();
			}
		}

		/// <summary>
		/// Writes the backing fields directly, so no change notification fires and list items keep
		/// their "~~~" separators. A missing numeric element makes the int cast throw. A missing
		/// string element gives null.
		/// </summary>
		public void FromXML(XElement udfFieldElement)
		{
			_name = (string)udfFieldElement.Element("name");
			_x = (int)udfFieldElement.Element("x");
			_y = (int)udfFieldElement.Element("y");
			_width = (int)udfFieldElement.Element("width");
			_height = (int)udfFieldElement.Element("height");
			_tabOrder = (int)udfFieldElement.Element("taborder");
			_zOrder = (int)udfFieldElement.Element("zorder");
			_info = (string)udfFieldElement.Element("info");
			_listItems = (string)udfFieldElement.Element("listitems");
			_tableName = (string)udfFieldElement.Element("tablename");
			_fieldName = (string)udfFieldElement.Element("fieldname");
			_fieldType = (string)udfFieldElement.Element("fieldtype");
			_fieldClass = (string)udfFieldElement.Element("fieldclass");
			_group = (string)udfFieldElement.Element("group");
			// ToXML writes the flag as true or false, and the comparison here ignores case, so the
			// value round-trips.
			_isAuditable = string.Compare((string)udfFieldElement.Element("audit"), "true", true) == 0;

			// The legacy class OPTICSVA becomes GLASSESVA on the EYEGLASS table and VA everywhere
			// else.
			if (_fieldClass.ToUpper() == "OPTICSVA")
			{
				if (_tableName.ToUpper() == "EYEGLASS")
				{
					_fieldClass = "GLASSESVA";
				}
				else
				{
					_fieldClass = "VA";
				}
			}

			if (_fieldClass.ToUpper() == "TEXTBOX")
			{
				if (_oldItemListMatch.Contains(_listItems.ToLower()))
				{
					_fieldClass = "FINDBOX";
				}
			}

			// Derived values are rebuilt last, after the table name and class have been loaded and
			// remapped.
			UpdateData();
		}

		/// <summary>
		/// Writes the same element names that FromXML reads. Zoom, level and provider overrides are
		/// not included.
		/// </summary>
		public XElement ToXML()
		{
			return new XElement("udffield2",
				new XElement("name", _name),
				new XElement("x", _x),
				new XElement("y", _y),
				new XElement("width", _width),
				new XElement("height", _height),
				new XElement("taborder", _tabOrder),
				new XElement("zorder", _zOrder),
				new XElement("info", _info),
				new XElement("listitems", _listItems),
				new XElement("tablename", _tableName),
				new XElement("fieldname", _fieldName),
				new XElement("fieldtype", _fieldType),
				new XElement("fieldclass", _fieldClass),
				new XElement("audit", _isAuditable),
				new XElement("group", _group));
		}

		/// <summary>
		/// Returns the most recent earlier value for the current patient. Only notes with status 0,
		/// not confidential and dated strictly before the given note are searched. Ties on date go
		/// to the higher medical id. The lookup runs only for U_MEDICAL, or for tables whose key
		/// column contains MEDICAL; otherwise it returns "".
		/// </summary>
		public string GetLastEntry(int currentMedicalId, bool allowBlank)
		{
			string data = "";

			if (_fieldName.Trim() != "")
			{
				string from = "";

				if (_databaseTableName == "U_MEDICAL")
				{
					from = "from dbo.u_medical ";
				}
				else
				{
					if (((Fields)(this.DataList)).WhereFields.ContainsKey(_tableName.ToUpper()))
					{
						string where = ((Fields)(this.DataList)).WhereFields[_tableName.ToUpper()];

						if (where.Contains("MEDICAL"))
						{
							from = "from dbo.u_medical left outer join dbo." + _databaseTableName + " on (u_medical.[medicalid] = " + _databaseTableName + ".[" + where + "]) ";
						}
					}
				}

				if (from != "")
				{
					string cmdText = "select top(1) " + Bracket(_fieldName) + " as [data] " + from + "where u_medical.[fk_master_masterid] = " + UDFProperty.CurrentMasterId().ToString() + " and u_medical.[status] = 0 ";
					// When blanks are not allowed, NULL and zero-length values are skipped, so an
					// older filled-in value is found instead.
					if (!allowBlank)
					{
						cmdText += "and " + Bracket(_fieldName) + " is not null and len(" + Bracket(_fieldName) + ") > 0 ";
					}
					cmdText += " and (u_medical.[confidential] = 0) and u_medical.[notedate] < (select[notedate] from u_medical where [medicalid] = " + currentMedicalId.ToString() + ") order by u_medical.[notedate] desc, u_medical.[medicalid] desc";

					using (SqlConnection conn = new SqlConnection(DatabaseConnector.ConnectionString()))
					{
						conn.Open();
						using (SqlCommand cmd = new SqlCommand(cmdText, conn))
						{
							cmd.CommandTimeout = 300;
							using (SqlDataReader sqlDataReader = cmd.ExecuteReader())
							{
								if (sqlDataReader.Read())
								{
									data = sqlDataReader.GetValue(0).ToString();
								}
							}
						}
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Returns one record per listed note, oldest first. Value is converted for display by
		/// field class, while OriginalValue keeps the raw text. Nothing is returned for a blank
		/// field name or an empty id list.
		/// </summary>
		public List<HistoryRecord> GetHistory(string medicalIdList)
		{
			List<HistoryRecord> ret = new List<HistoryRecord>();

			if (_fieldName.Trim() != "" && medicalIdList != "")
			{
				string from = "";

				if (_databaseTableName == "U_MEDICAL")
				{
					from = "from dbo.u_medical ";
				}
				else
				{
					if (((Fields)(this.DataList)).WhereFields.ContainsKey(_tableName.ToUpper()))
					{
						string where = ((Fields)(this.DataList)).WhereFields[_tableName.ToUpper()];

						if (where.Contains("MEDICAL"))
						{
							from = "from dbo.u_medical left outer join dbo." + _databaseTableName + " on (u_medical.[medicalid] = " + _databaseTableName + ".[" + where + "]) ";
						}
					}
				}

				if (from != "")
				{
					// Entries that are not integers are dropped before the list is placed in the
					// SQL, so "12, x, 15" becomes "12,15".
					string idList = string.Join(",", medicalIdList.Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }));

					("select " + Bracket(_fieldName) + " as [data], u_medical.[notedate], u_medical.[medicalid],u_medical.[rvaformat],u_medical.[lvaformat] " + from + "where u_medical.[medicalid] in (" + idList + ") order by u_medical.[notedate], u_medical.[medicalid]").with("",
					sqlDataReader =>
					{
						HistoryRecord hr = new HistoryRecord()
						{
							Value = "data".AsString(sqlDataReader),
							OriginalValue = "data".AsString(sqlDataReader),
							MedicalId = "medicalid".to<int>(sqlDataReader),
							Date = "notedate".to<DateTime>(sqlDataReader),
							LeftFormat = "lvaformat".to<int?>(sqlDataReader),
							RightFormat = "rvaformat".to<int?>(sqlDataReader)
						};
						ret.Add(hr);
					});

					if (_fieldClass.ToUpper() == "EDITBOX")
					{
						foreach (var hr in ret)
						{
							// Only values that look like RTF are converted to plain text, and
							// plain values are left as they are.
							if (hr.Value.Contains("{\\rtf"))
							{
								hr.Value = Converter.RTFToText(hr.Value);
							}
						}
					}
					else if (_fieldClass.ToUpper() == "CHECKBOX")
					{
						foreach (var hr in ret)
						{
							// Empty, "0" and "No" show as No, and any other value shows as Yes.
							if (hr.Value == "")
							{
								hr.Value = "No";
							}
							else if (hr.Value == "0" || hr.Value == "No")
							{
								hr.Value = "No";
							}
							else
							{
								hr.Value = "Yes";
							}
						}
					}
					else if (this.IsVA())
					{
						foreach (var hr in ret)
						{
							// Uses the format stored on that note for this side, and falls back to
							// the cached default when the note has none.
							var conversion = IsLeft ? hr.LeftFormat : hr.RightFormat;
							var vaFormatToUse = conversion ?? DefaultVaFormat;
							hr.Value = VAValues.ConvertedValue(hr.Value, vaFormatToUse);
						}
					}
					else if (_fieldClass.ToUpper() == "PICKLIST" || _fieldClass.ToUpper() == "OPTICSPICKLIST")
					{
						// A matching value is replaced by its negative item index. With
						// "Red~~~Green~~~Blue", "Green" becomes "-1" and "Red" becomes "0". If
						// item texts repeat, the last match wins, and values with no match are
						// kept.
						if (_listItems != "")
						{
							string[] dataParts = _listItems.Split(new string[] { "~~~" }, StringSplitOptions.None);
							foreach (HistoryRecord h in ret)
							{
								for (int i = 0; i < dataParts.Length; i++)
								{
									if (dataParts[i] == h.Value)
									{
										h.Value = (-i).ToString();
									}
								}
							}
						}
					}
				}
			}

			return ret;
		}
	}

	/// <summary>
	/// One note's value for a field, as built by GetHistory. The VA formats are null when the note
	/// stores none.
	/// </summary>
	public class HistoryRecord
	{
		public int MedicalId;
		public DateTime Date;
		public string OriginalValue;
		public string Value;
		public int? LeftFormat;
		public int? RightFormat;
	}
}
