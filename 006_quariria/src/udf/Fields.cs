/*
 * Holds the fields that belong to one owner item, keeps them in a list inherited from the model
 * base class, and moves them between the u_udcfield table, XML and the screen. Load fills the list
 * from the database, Save hands each field its own save, and the two sorts reorder the list and
 * then raise the data-changed event. FromXML rebuilds the list from an XML element and gives each
 * imported field a column name. The name is found by looking up an existing definition, or else
 * taken from a numbering stored procedure chosen by the table's prefix and capped per prefix.
 * ToXML writes the list back out.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using lanvevel;
using quariria.viewinterfaces;
using System;
using System.Xml.Linq;
using model = quariria.model;
using System.Collections.Generic;
using sys = System;

namespace quariria.udf
{
    public class Fields : model.DataList
    {
		
		/// <summary>
		/// Maps a table name to the column name paired with it; the constructor fills it once and
		/// nothing in this class changes it afterwards.
		/// </summary>
		private Dictionary<string, string> _whereFields;
		public Dictionary<string, string> WhereFields { get { return _whereFields; } }

        public Fields(model.DataItem owner)
            : base(owner)
        {
			_whereFields = new Dictionary<string, string>();
			
			// The empty key maps to an empty value, so a field with no table name still finds an
			// entry. Dictionary.Add throws on a repeated key, so every key added below must be
			// distinct. Different keys may share a value, as DD_AOPT2 and DD_AOP2 both do.
			_whereFields.Add("", "");
			
			_whereFields.Add("ASSESS", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("ASSESS_1", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("CARDIO", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("CLAIMHEADER", "CLAIMHEADERID");
			_whereFields.Add("CLAIM", "CLAIMID");
			_whereFields.Add("CLAIMVIS", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("DD_AOPTI", "AOPTIONID");
			_whereFields.Add("DD_AOPT2", "AOPTIONID2");
			_whereFields.Add("DD_AOPT3", "AOPTIONID3");
			_whereFields.Add("DD_AOP1", "AOPTIONID1");
			_whereFields.Add("DD_AOP2", "AOPTIONID2");
			_whereFields.Add("DD_AOP3", "AOPTIONID3");
			_whereFields.Add("DD_AOP4", "AOPTIONID4");
			_whereFields.Add("DD_AOP5", "AOPTIONID5");
			_whereFields.Add("DD_AOP6", "AOPTIONID6");
			_whereFields.Add("DD_MASTE", "MASTERID");
			_whereFields.Add("DD_MAST2", "MASTERID2");
			_whereFields.Add("DD_MAST3", "MASTERID3");
			_whereFields.Add("DD_MAS1", "MASTERID1");
			_whereFields.Add("DD_MAS2", "MASTERID2");
			_whereFields.Add("DD_MAS3", "MASTERID3");
			_whereFields.Add("DD_MAS4", "MASTERID4");
			_whereFields.Add("DD_MAS5", "MASTERID5");
			_whereFields.Add("DD_MAS6", "MASTERID6");
			_whereFields.Add("DD_MEDIC", "MEDICALID");
			_whereFields.Add("DD_MEDI2", "MEDICALID2");
			_whereFields.Add("DD_MEDI3", "MEDICALID3");
			_whereFields.Add("DD_MED1", "MEDICALID1");
			_whereFields.Add("DD_MED2", "MEDICALID2");
			_whereFields.Add("DD_MED3", "MEDICALID3");
			_whereFields.Add("DD_MED4", "MEDICALID4");
			_whereFields.Add("DD_MED5", "MEDICALID5");
			_whereFields.Add("DD_MED6", "MEDICALID6");
			_whereFields.Add("DD_MED7", "MEDICALID7");
			_whereFields.Add("DD_MED8", "MEDICALID8");
			_whereFields.Add("DD_MED9", "MEDICALID9");
			_whereFields.Add("DD_MED10", "MEDICALID10");
			_whereFields.Add("DD_MED11", "MEDICALID11");
			_whereFields.Add("DD_MED12", "MEDICALID12");
			_whereFields.Add("DD_MED13", "MEDICALID13");
			_whereFields.Add("DD_MED14", "MEDICALID14");
			_whereFields.Add("DD_MED15", "MEDICALID15");
			_whereFields.Add("DD_MED16", "MEDICALID16");
			_whereFields.Add("DD_MED17", "MEDICALID17");
			_whereFields.Add("DD_MED18", "MEDICALID18");
			_whereFields.Add("DD_MED19", "MEDICALID19");
			_whereFields.Add("DD_MED20", "MEDICALID20");
			_whereFields.Add("DD_PRO1", "PROVIDERID1");
			_whereFields.Add("DD_PRO2", "PROVIDERID2");
			_whereFields.Add("DD_PRO3", "PROVIDERID3");
			_whereFields.Add("DD_PRO4", "PROVIDERID4");
			_whereFields.Add("DD_PRO5", "PROVIDERID5");
			_whereFields.Add("DIAACT", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("DIABETES", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("DIAEXAM", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("DIAHIST", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYECAT", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYECATPO", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEDIAB", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEFUNDS", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEGEN", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEGEN2", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEGLA", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEGLASS", "EYEGLASSID");
			_whereFields.Add("EYELASER", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEMOTIL", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEREFPO", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("EYEREFPR", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("LROBR", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("MASTER", "MASTERID");
			_whereFields.Add("MATERN", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("MATVISIT", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("MEDICAL", "MEDICALID");
			_whereFields.Add("MEDICALPROCPAT", "MEDICALID");
			_whereFields.Add("MOTILITY", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("PATIENT", "FK_MASTER_MASTERID");
			_whereFields.Add("PRO_PAT", "PRO_PATID");
			_whereFields.Add("PROCPAT", "FK_MEDICAL_MEDICALID");
			_whereFields.Add("PROVIDER", "PROVIDERID");
			_whereFields.Add("RCARDIAC", "FK_MEDICAL_MEDICALID");
		}

        /// <summary>
        /// Sorts the list in descending ZOrder and then raises the data-changed notification so
        /// views can refresh.
        /// </summary>
        public void SortByZOrder()
        {            
            _list.Sort(delegate(model.DataItem x, model.DataItem y)
            {
                // Negating CompareTo reverses the order, so ZOrder values 1, 3, 2 end up as 3, 2,
                // 1.
                return -((Field)x).ZOrder.CompareTo(((Field)y).ZOrder);
            });
            DoDataChanged();            
        }

        /// <summary>
        /// Same descending sort as SortByZOrder, keyed on TabOrder; for example, tab orders 5, 1, 9
        /// become 9, 5, 1.
        /// </summary>
        public void SortByTabOrder()
        {
            _list.Sort(delegate(model.DataItem x, model.DataItem y)
            {
                return -((Field)x).TabOrder.CompareTo(((Field)y).TabOrder);
            });
            DoDataChanged();
        }

        public void Load()
        {
            // The list is cleared before the Id check, so an owner without an Id ends up with an
            // empty list rather than stale fields.
            Clear();

            if(!Owner.Id.HasValue)
                return;

            using (var connection = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                connection.Open();
                using(var command = new SqlCommand(@"
                    select * from u_udcfield where [status] = 0 and [fk_udc_udcid] = @id
                ", connection))
                {
                    command.CommandTimeout = 300;
                    // Only rows with status 0 that belong to this owner's Id are read.
                    command.Parameters.AddWithValue("id", Owner.Id);

                    using (var reader = command.ExecuteReader())
                    {                        
                        while(reader.Read())
                        {                          
                            // Each row becomes a field created with its database id and name, and
                            // its remaining properties are then copied from the row.
                            var field = Add<Field>((int)reader["udcfieldid"], (string)reader["name"]);

                            // These are direct casts, so a NULL column (DBNull) or a column of
                            // another SQL type throws InvalidCastException and stops the load
                            // partway through.
                            field.X = (int)reader["x"];
                            field.Y = (int)reader["y"];
                            field.Width = (int)reader["width"];
                            field.Height = (int)reader["height"];
                            field.TabOrder = (int)reader["taborder"];
                            field.ZOrder = (int)reader["zorder"];
                            field.Info = (string)reader["info"];
                            field.ListItems = (string)reader["listitems"];
                            field.TableName = (string)reader["tablename"];
                            field.FieldName = (string)reader["fieldname"];
                            field.FieldType = (string)reader["fieldtype"];
                            field.FieldClass = (string)reader["fieldclass"];
                            field.Group = (string)reader["group"];
                            // The audit column is read as a byte. Only the value 1 marks the field
                            // as auditable, and any other value leaves it not auditable.
                            field.IsAuditable = ((byte)reader["audit"] == 1);

                            // Only the two picklist classes get provider overrides, and they are
                            // loaded straight away for each such row, keyed on the field's id.
                            if(field.FieldClass == "PICKLIST" || field.FieldClass == "OPTICSPICKLIST")
                            {
                                field.ProviderOverrides = new ProviderOverrides(field.Id.Value);
                                field.ProviderOverrides.Load();
                            }
                        }
                    }
                }
            }
        }

        public Field FindByName(string name)
        {
            return FindByName<Field>(name);
        }

        /// <summary>
        /// Creates a field with no id and an empty name. FromXML calls this for each imported
        /// element before filling it in.
        /// </summary>
        public Field New()
        {
            return Add<Field>(null, "");
        }

        public void Save()
        {
            // Saves the fields one by one in list order, so a failure partway through leaves the
            // earlier fields already saved.
            foreach (Field field in this.List)
                field.Save();
        }

        #region Import

            public void FromXML(XElement udffieldlistElement)
            {
                // Only child elements named udffield2 are read; any other child is ignored.
                Clear();

                bool errorFlag = false;

                foreach (XElement udffieldElement in udffieldlistElement.Elements("udffield2"))
                {
                    var field = New();
                    field.FromXML(udffieldElement);
                    
                    string fieldName = "";

                    // Name and table are trimmed and upper-cased, so " dd_med3" and "DD_MED3" are
                    // treated the same in the checks and lookups below.
                    string name = field.Name.Trim().ToUpper();
                    string udctableName = field.TableName.Trim().ToUpper();

                    string udfetype = "";
                    string procName = "";
                    int maxudf = 0;
                    
                    // The table prefix picks a type letter, a numbering procedure and an upper
                    // limit. For example, DD_MED7 gives "M", GetNextMedicalUDFField and 4000. A
                    // table matching none of the four prefixes keeps procName empty and is left
                    // exactly as it came from the XML.
                    if (udctableName.StartsWith("DD_MED"))
                    {
                        udfetype = "M";
                        procName = "GetNextMedicalUDFField";
                        maxudf = 4000;

                    }
                    else if (udctableName.StartsWith("DD_MAS"))
                    {
                        udfetype = "P";
                        procName = "GetNextMasterUDFField";
                        maxudf = 1200;

                    }
                    else if (udctableName.StartsWith("DD_AOP"))
                    {
                        udfetype = "C";
                        procName = "GetNextAOptionUDFField";
                        maxudf = 1200;

                    }
                    else if (udctableName.StartsWith("DD_PRO"))
                    {
                        udfetype = "V";
                        procName = "GetNextProviderUDFField";
                        maxudf = 1000;

                    }
                    if (procName != "")
                    {
                        // A field with a name first reuses the column name of an existing active
                        // definition. Only when none is found is a new number requested.
                        if (name != "")
                        {
                            using (SqlConnection connection = new SqlConnection(DatabaseConnector.ConnectionString()))
                            {
                                connection.Open();
                                using (SqlCommand command =
                                    new SqlCommand("select [fieldname] from dbo.u_udcfield where [name] = @name and [tablename] like @tablename and [status] = 0",
                                            connection))
                                {
                                    command.CommandTimeout = 300;
                                    command.Parameters.AddWithValue("name", name);
                                    // Each matched prefix has six characters, so the pattern keeps
                                    // just that prefix: DD_MED7 becomes DD_MED%, which matches any
                                    // table in the same family.
                                    command.Parameters.AddWithValue("tablename", udctableName.Substring(0, 6) + "%");
                                    using (SqlDataReader dr = command.ExecuteReader())
                                    {
                                        // If several rows match, the last one read wins.
                                        while (dr.Read())
                                        {
                                            fieldName = (string)dr["fieldname"];
                                        }
                                    }
                                }
                            }

                            // When no table definition matches, the name is looked up in u_uddict
                            // instead.
                            if (fieldName == "")
                            {
                                using (SqlConnection connection = new SqlConnection(DatabaseConnector.ConnectionString()))
                                {
                                    connection.Open();
                                    using (SqlCommand command =
                                        new SqlCommand("select [fieldname] from dbo.u_uddict where [name] = @name",
                                                connection))
                                    {
                                        command.CommandTimeout = 300;
                                        command.Parameters.AddWithValue("name", name);
                                        using (SqlDataReader dr = command.ExecuteReader())
                                        {
                                            while (dr.Read())
                                            {
                                                fieldName = (string)dr["fieldname"];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Reached when both lookups find nothing, or when the name is empty. The
                        // chosen procedure's first result column is taken as the next free number.
                        if (fieldName == "")
                        {
                            int fieldNum = 0;
                            lanvevel.DatabaseExtensions.@with(procName, "", r =>
                            {
                                fieldNum = Convert.ToInt32(r.GetValue(0));
                            });

                            // Going over the limit only sets the flag, and the loop carries on.
                            // For example, number 4001 under DD_MED sets the flag but still
                            // produces F4001 for this field.
                            if (fieldNum > maxudf)
                            {
                                errorFlag = true;
                            }
                            
                            fieldName = "F" + fieldNum;
                        }

                        field.FieldName = fieldName;

                        int number;
                        // Everything after the first character is parsed as the number, so F37
                        // gives 37. The table name is then rebuilt from the type letter and that
                        // number. If the rest does not parse, the imported table name is kept.
                        if (int.TryParse(fieldName.Substring(1), out number))
                        {
                            field.TableName = Field.GetTableNameFromTypeAndFieldNumber(udfetype, number);
                        }
                        
                    }

                }

                // If any field went over its limit, the whole imported list is discarded before
                // the message is shown, not just the fields that went over.
                if (errorFlag)
                {
                    Clear();
                    Statics.Dialog.OK("UDF Limit exceeded", "UDF Import");

                }


            }

            public XElement ToXML()
            {
                XElement udffieldlistElement = new XElement("udffieldlist");

                foreach (Field field in this.List)
                {
                    // Only fields with status 0 are written, which matches the status filter that
                    // Load uses.
                    if (field.Status == 0)
                        udffieldlistElement.Add(field.ToXML());
                }

                return udffieldlistElement;
            }


        #endregion
    }
}
