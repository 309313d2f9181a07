/*
 * Keeps a shared, in-memory list of provider types read from u_provtype, with lookup by id, name
 * or SNOMED code, status and name filtering, and an add-on-the-fly dialog. All creates the list on
 * first use and reloads it when Expired. Load updates existing items by id, adds new ones and
 * clears their Dirty flags. FindBySnomedOrName can write a SNOMED code back through SaveSnomed
 * when the matched type has none.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;  // SqlParameter
using lanvevel;
using static quariria.viewinterfaces.Statics;

namespace quariria.setup
{
	public class ProviderTypes : quariria.model.DataList
	{
		public ProviderTypes( quariria.model.DataItem owner ) : base( owner )
		{
			AddOnFly = AddOnFlySelector.Get( "providertype" );
		}

		private static ProviderTypes _all;
		public static ProviderTypes All
		{
			get
			{
				// Lazy shared instance: it is built and loaded on first access and reloaded in
				// place when expired, so callers holding it see the refreshed items.
				if( _all == null )
				{
					_all = new ProviderTypes( null );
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
			// The load time is stamped before the read, and the whole update is bracketed by
			// DoBeginUpdate and DoEndUpdate.
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			DatabaseExtensions.with( @"select * from dbo.u_provtype", "", ( IDataReader r ) => {
				// Existing items are updated in place rather than replaced, so references held
				// elsewhere remain the same objects.
				ProviderType t = (ProviderType)FindById( r.to<int>( "provtypeid" ) );
				if( t == null )
				{
					t = (ProviderType)Add( r.to<int>( "provtypeid" ), r.to<string>( "name" ) );
					t.Dirty = false;
				}
				t.Name = r.to<string>( "name" );
				t.Flavour = r.to<string>( "flavour" ) ?? "";
				t.Status = r.to<byte>( "status" );
				// The stored byte becomes the enum: 0 is Indefinite and 1 is Specified.
				t.ReferralPeriodOption = (ProviderType.ReferralPeriodOptions)r.to<byte>( "periodoption" );
				t.ReferralPeriodLength = r.to<int>( "periodlength" );
			    t.SnomedCode = r.to<long?>( "snomed" );
				t.Dirty = false;
			} );
			Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public ProviderType Add( int? id, string name )
		{			
			return Add< ProviderType >( id, name );
		}

		public override int? ShowAddOnFly( string text )
		{
			// The list is reloaded only after the dialog reports success, so the newly added row
			// can be found by the name the dialog returns; cancellation or no match yields null.
			if( AddOnFly.Show( text, "" ) )
			{
				Refresh();

				ProviderType selected = FindByName( AddOnFly.Key() );
				if( selected != null )
				{
					return selected.Id;
				}
			}
			return null;
		}

		public ProviderType FindById( int? id )
		{
			return FindById< ProviderType >( id );
		}

		public ProviderType FindByName( string name )
		{
			return FindByName< ProviderType >( name );
		}
		
		public ProviderType FindBySnomedOrName( string snomedcode, string typeName, bool updateSnomedIfMissing )
		{
			ProviderType matchedType;
			{
				// SNOMED is tried first. The name lookup runs only when that Match returns null,
				// and the first item of a non-empty result wins.
				var match = Match( "Snomed", snomedcode ) ?? Match( "Name", typeName );
				matchedType = ( match != null && match.Count > 0 ) ? match[ 0 ] as ProviderType : null;
			}
			
			// Backfills only when asked, when the match has no code yet and the given code is
			// non-blank and parses as a long; for example "12345" is saved as 12345, while "abc"
			// is ignored.
			if( updateSnomedIfMissing && matchedType != null && matchedType.SnomedCode == null && string.IsNullOrWhiteSpace( snomedcode ) == false )
			{
				long snomed;
				if( long.TryParse( snomedcode, out snomed ) )
				{
					matchedType.SaveSnomed( snomed );
				}
			}
			return matchedType;
		}

		// overrides

		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive;";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name";
		}

		public override quariria.model.DataList Filter( string type, string match )
		{
			var regex = MatchesRegex( match );
			var results = new ProviderTypes( null );
			foreach( ProviderType t in List )
			{
				bool include = false;
				if( type == "Status" )
				{
					// Status 0 counts as active; any nonzero status is inactive.
					if( match == "Active" ) include = t.Status == 0;
					else if( match == "Inactive" ) include = t.Status != 0;
				}
				else if( type == "Name" )
				{
					include = regex.IsMatch( t.Name );
				}
				else if( type == "Snomed" )
				{
					include = t.SnomedCode == long.Parse( match );
				}

				if( include )
				{
					// The result list shares the same item instances and also indexes them by id.
					results.List.Add( t );
					results.IdHash.Add( t.Id, t );
				}
			}
			return results;
		}

		public override string[] ColumnNames( int columnMode )
		{
			return new string[] { "Description", "Code" };
		}

		public override int[] ColumnWidths( int columnMode )
		{
			return new int[] { 240, 160 };
		}
	}

	public class ProviderType : quariria.model.DataItem
	{
        public enum ReferralPeriodOptions : byte { Indefinite = 0, Specified = 1 };

        private string _flavour;
		public string Flavour
		{
			get
			{
				return _flavour;
			}
			set
			{
				if( value != _flavour )
				{
					_flavour = value;
					// Raises DoDataChanged only on an actual change; the auto-properties below
					// raise nothing when set.
					DoDataChanged();
				}
			}
		}	
		
		public ReferralPeriodOptions  ReferralPeriodOption { get; set; }
		public int ReferralPeriodLength { get; set; }
		public long? SnomedCode { get; set; }

		public void SaveSnomed( long? snomed )
		{
			this.SnomedCode = snomed;
			// Sets the property and writes the snomed column straight away, keyed by this item's
			// id.
			lanvevel.DatabaseExtensions.Update(  "Update dbo.u_provtype set [snomed] = @s Where [provtypeID] = @id", new[]
			{
				DatabaseExtensions.NewParameter(  "@s", SqlDbType.BigInt, SnomedCode ),
				DatabaseExtensions.NewParameter(  "@id", SqlDbType.Int, _id )
			} );
		}
	}
}
