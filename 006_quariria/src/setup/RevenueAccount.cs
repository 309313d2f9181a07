/*
 * Manages revenue accounts stored in u_revenue. A shared, lazily loaded list offers
 * add-on-the-fly, status and name filters, and per-row colours. Load refreshes items by id, turns
 * null text columns into empty strings and clears Dirty. Each property setter raises DoDataChanged
 * only when the value really changes. Save inserts or updates a row; a new account takes its id
 * from the insert, and the owning list's id index is then rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lanvevel;
using static quariria.viewinterfaces.Statics;

namespace quariria.setup
{
	public class RevenueAccounts : quariria.model.DataList
	{
		public RevenueAccounts( quariria.model.DataItem owner ) : base( owner )
		{
			// The add-on-the-fly selector for this list is the one registered under "revenue".
			AddOnFly = AddOnFlySelector.Get( "revenue" );
		}

		private static RevenueAccounts _all;
		public static RevenueAccounts All
		{
			get
			{
				if( _all == null )
				{
					_all = new RevenueAccounts( null );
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
			DatabaseExtensions.with(@"select * from dbo.u_revenue", "", ( IDataReader r ) => {
				RevenueAccount t = (RevenueAccount)FindById( r.to<int>( "revenueid" ) );
				if( t == null )
				{
					// A null name is stored as an empty string, so Name is never null after a
					// load.
					t = (RevenueAccount)Add( r.to<int>( "revenueid" ), r.to<string>( "name" ) ?? "" );
				}
				t.Name = r.to<string>( "name" ) ?? "";
				t.Status = r.to<byte>( "status" );
				// Colours are kept as raw ints and are only turned into Colour values by
				// GetBackColour and GetForeColour.
				t.BackColor = r.to<int>( "backcolor" );
				t.ForeColor = r.to<int>( "forecolor" );
				t.Bank = r.to<string>( "bank" ) ?? "";
				t.Branch = r.to<string>( "branch" ) ?? "";
				t.AccountNo = r.to<string>( "actnumber" ) ?? "";
				t.GSTNo = r.to<string>( "gst" ) ?? "";
				t.Tags = r.to<string>( "tags" ) ?? "";
			    // HPIVendor is read here, and Save inserts and updates it.
			    t.HPIVendor = r.to<string>( "hpivendor" ) ?? "";
				t.Dirty = false;
			} );
			Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public RevenueAccount Add( int? id, string name )
		{
			return Add< RevenueAccount >( id, name );
		}

		public override int? ShowAddOnFly( string text )
		{
			if( AddOnFly.Show( text, "" ) )
			{
				// Reloads after a successful dialog so that the new account is present before it
				// is looked up by the dialog's key.
				Refresh();

				RevenueAccount selected = FindByName( AddOnFly.Key() );
				if( selected != null )
				{
					return selected.Id;
				}
			}
			return null;
		}

		public RevenueAccount FindById( int? id )
		{
			return FindById< RevenueAccount >( id );
		}

		public RevenueAccount FindByName( string name )
		{
			return FindByName< RevenueAccount >( name );
		}

		// overrides

		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Name";
		}

		public override quariria.model.DataList Filter( string type, string match )
		{
			var regex = MatchesRegex( match );
			var results = new RevenueAccounts( null );
			foreach( RevenueAccount t in List )
			{
				bool include = false;
				if( type == "Status" )
				{
					if( match == "Active" ) include = t.Status == 0;
					else if( match == "Inactive" ) include = t.Status != 0;
				}
				else if( type == "Name" )
				{
					include = regex.IsMatch( t.Name );
				}
				
				// An item missed by the chosen test is still kept if its ToString text starts with
				// the match text.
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
			return new string[] { "Name" };
		}

		public override int[] ColumnWidths( int columnMode )
		{
			return new int[] { 400 };
		}

		public override quariria.model.Colour GetBackColour( int i, int j )
		{
			// Only the row index j is used, so every column of a row gets that account's stored
			// BackColor through Colour.FromArgb.
			return quariria.model.Colour.FromArgb( ((RevenueAccount)List[ j ]).BackColor );
		}

		public override quariria.model.Colour GetForeColour( int i, int j )
		{
			// The same per-row lookup, applied to the text colour.
			return quariria.model.Colour.FromArgb( ((RevenueAccount)List[ j ]).ForeColor );
		}
	}

	public class RevenueAccount : quariria.model.DataItem
	{
		private int _backColor;
		public int BackColor
		{
			get
			{
				return _backColor;
			}
			set
			{
				// Setters compare first, so reloading an unchanged value raises no DoDataChanged.
				if( value != _backColor )
				{
					_backColor = value;
					DoDataChanged();
				}
			}
		}

		private int _foreColor;
		public int ForeColor
		{
			get
			{
				return _foreColor;
			}
			set
			{
				if( value != _foreColor )
				{
					_foreColor = value;
					DoDataChanged();
				}
			}
		}

		private string _bank;
		public string Bank
		{
			get
			{
				return _bank;
			}
			set
			{
				if( value != _bank )
				{
					_bank = value;
					DoDataChanged();
				}
			}
		}

		private string _branch;
		public string Branch
		{
			get
			{
				return _branch;
			}
			set
			{
				if( value != _branch )
				{
					_branch = value;
					DoDataChanged();
				}
			}
		}

		private string _accountNo;
		public string AccountNo
		{
			get
			{
				return _accountNo;
			}
			set
			{
				if( value != _accountNo )
				{
					_accountNo = value;
					DoDataChanged();
				}
			}
		}

		private string _gstNo;
		public string GSTNo
		{
			get
			{
				return _gstNo;
			}
			set
			{
				if( value != _gstNo )
				{
					_gstNo = value;
					DoDataChanged();
				}
			}
		}

		private string _tags;
		public string Tags
		{
			get
			{
				return _tags;
			}
			set
			{
				if( value != _tags )
				{
					_tags = value;
					DoDataChanged();
				}
			}
		}

		private string _hpiVendor;
		public string HPIVendor
		{
			get
			{
				return _hpiVendor;
			}
			set
			{
				if( value != _hpiVendor )
				{
					_hpiVendor = value;
					DoDataChanged();
				}
			}
		}

		public override string[] ToStringArray( int columnMode )
		{
			return new string[] { _name };
		}

		/// <summary>
		/// Base ToString is kept, and Filter's prefix fallback uses it.
		/// </summary>
		public override string ToString()
		{
			return base.ToString();
		}

		public override void Save()
		{
			// A missing id, or one below 1 such as 0, means the account is not in the database yet
			// and is inserted; for example, _id = 42 updates row 42 instead.
			if( false == _id.HasValue || _id < 1 )
			{
				// Created/creator and updated/modifier are all set to the server time and the
				// current user. scope_identity returns the new revenueid, which the reader
				// callback stores in _id. The values are passed in the order of the parameter
				// declarations, and the single user value feeds both uses of @user.
				DatabaseExtensions.with(@"
                    insert into dbo.u_revenue
                    (
                        [name], [backcolor], [forecolor], [bank], [branch],
                        [actnumber], [gst], [tags], [updated], [modifier],
                        [created], [creator], [status], [hpivendor]
                    )
                    values
                    (
                        @name, @backcolor, @forecolor, @bank, @branch,
                        @accountno, @gstno, @tags, getdate(), @user, 
                        getdate(), @user, @status, @hpivendor
                    );
                    select scope_identity()
                ", @"
                        @name varchar(max), @backcolor int, @forecolor int, @bank varchar(max), @branch varchar(max),
                        @accountno varchar(max), @gstno varchar(max), @tags varchar(max), @user varchar(max), @status int, @hpivendor varchar(max)
                    ", ( IDataReader r ) => {

					_id = Convert.ToInt32( r.GetValue( 0 ) );
				}, _name, _backColor, _foreColor, _bank, _branch, _accountNo, _gstNo, _tags, lanvevel.DatabaseConnector.UserName, _status, _hpiVendor );
				// The id has changed from empty to the new key, so the owning list's id index is
				// rebuilt to find the item by it.
				if( DataList != null ) DataList.RefreshHash();
			}
			else
			{
				// Updates every editable column plus updated and modifier, leaving created and
				// creator as first written.
				DatabaseExtensions.with(@"
                    update dbo.u_revenue set 
                        [name] = @name, [backcolor] = @backcolor, [forecolor] = @forecolor, [bank] = @bank, [branch] = @branch, [hpivendor] = @hpivendor,
                        [actnumber] = @accountno, [gst] = @gstno, [tags] = @tags, [updated] = getdate(), [modifier] = @user, [status] = @status 
                    where
                        [revenueid] = @id
                ", @"
                        @name varchar(max), @backcolor int, @forecolor int, @bank varchar(max), @branch varchar(max),
                        @accountno varchar(max), @gstno varchar(max), @tags varchar(max), @user varchar(max), @status int, @id int, @hpivendor varchar(max)
                    ", _name, _backColor, _foreColor, _bank, _branch, _accountNo, _gstNo, _tags, lanvevel.DatabaseConnector.UserName, _status, _id, _hpiVendor );
			}
		}
	}
}
