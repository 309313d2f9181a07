/*
 * Loads the list of HL7 religion codes from r_hl7religions into a shared, lazily loaded list. The
 * list can be filtered by status, code or name and is shown in two columns. Load updates items by
 * id and clears Dirty, and the list hides the New button.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using quariria.model;
using lanvevel;

namespace quariria.setup
{
	public class ReligionsHL7 : DataList
	{
		public ReligionsHL7( DataItem owner ) : base( owner )
		{

		}

		private static ReligionsHL7 _all;
		public static ReligionsHL7 All
		{
			get
			{
				if( _all == null )
				{
					_all = new ReligionsHL7( null );
					_all.Load();
				}
				else if( _all.Expired )
				{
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
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			// Reads only the id, name and code columns.
			DatabaseExtensions.with(@"select [hl7religionsid], [name], [code] from dbo.r_hl7religions", "", ( IDataReader r ) => {
				// A row whose id is already present updates that item; a new id is added with its
				// name.
				ReligionHL7 t = (ReligionHL7)FindById( r.to<int>( "hl7religionsid" ) );
				if( t == null )
				{
					t = (ReligionHL7)Add( r.to<int>( "hl7religionsid" ), r.to<string>( "name" ) );
				}
				t.Name = r.to<string>( "name" );
				t.Code = r.to<string>( "code" );
				t.Dirty = false;
			} );
			Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public ReligionHL7 Add( int? id, string name )
		{
			return Add< ReligionHL7 >( id, name );
		}

		public ReligionHL7 FindById( int? id )
		{
			return FindById< ReligionHL7 >( id );
		}

		public ReligionHL7 FindByName( string name )
		{
			return FindByName< ReligionHL7 >( name );
		}

		public ReligionHL7 FindByItem( ReligionHL7 t )
		{
			return FindByItem< ReligionHL7 >( t );
		}

		// overrides

		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive;";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name,Code";
		}

		public override DataList Filter( string type, string match )
		{
			var regex = MatchesRegex( match );
			var results = new ReligionsHL7( null );
			foreach( ReligionHL7 t in List )
			{
				bool include = false;
				if( type == "Status" )
				{
					// "All" includes every item, unlike the status filters of the other lists.
					if( match == "Active" ) include = (t.Status == 0);
					else if( match == "Inactive" ) include = (t.Status != 0);
					else if( match == "All" ) include = true;
				}
				else if (type == "Code")
				{
					include = regex.IsMatch(t.Code);
				}
				else if( type == "Name" )
				{
					include = regex.IsMatch( t.Name );
				}
				
				// Items that failed the chosen test are still included when their ToString text
				// begins with the match text, which is a case-sensitive prefix test.
				if( false == include )
				{
					include = t.ToString().StartsWith( match );
				}
				
				if( include )
				{
					results.List.Add( t );
					results.IdHash.Add( t.Id, t );
				}
			}
			return results;
		}

		public override string[] ColumnNames( int columnMode )
		{
			return new string[] { "Code", "Name" };
		}

		public override int[] ColumnWidths( int columnMode )
		{
			return new int[] { 160, 240 };
		}

		public override bool DisplayNewButton() 
		{
			return false;
		}

	}

	public class ReligionHL7 : DataItem
	{
		private string _code;
		public string Code
		{
			get
			{
				return _code;
			}
			set
			{
				if( value != _code )
				{
					_code = value;
				}
			}
		}

		/// <summary>
		/// Column order is code then name, matching ColumnNames and the 160/240 widths.
		/// </summary>
		public override string[] ToStringArray( int columnMode )
		{
			return new string[] { _code, _name };
		}
	}
}
