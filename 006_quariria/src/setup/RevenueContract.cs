/*
 * Loads revenue contracts from u_contract into a shared, lazily loaded list. Each contract links a
 * revenue account, a contract type and four charge items (claim and private, initial and sub).
 * Load resolves these through RevenueAccounts.All, ContractTypes.All and ChargeItems.All, so those
 * lists are loaded on first use and their items are shared. FilterByRevenueAccount selects the
 * contracts of one account, and each setter raises DoDataChanged only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using quariria.acc;
using quariria.fin;
using quariria.model;
using lanvevel;

namespace quariria.setup
{
	public class RevenueContracts : quariria.model.DataList
	{
		public RevenueContracts( quariria.model.DataItem owner ) : base( owner )
		{
		}

		private static RevenueContracts _all;
		public static RevenueContracts All
		{
			get
			{
				if( _all == null )
				{
					_all = new RevenueContracts( null );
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
			// The select reads every column, and the callback looks each one up by name.
			DatabaseExtensions.with(@"Select * from u_contract", "", ( IDataReader r ) => {
				// Rows are matched to existing items by contractid, so a reload updates the same
				// objects.
				RevenueContract t = (RevenueContract)FindById(r.to<int>("contractid"));
				if (t == null)
				{
					t = (RevenueContract)Add(r.to<int>("contractid"), r.to<string>("name") ?? "");
				}
				t.Name = r.to<string>("Name") ?? "";
				t.ContractNo = r.to<string>("ContractNo") ?? "";
				// Foreign keys are read as nullable ints and resolved through the other shared
				// lists, so the contract holds those list items rather than the raw ids.
				t.RevenueAccount = RevenueAccounts.All.FindById( r.to<int?>("FK_REVENUE_REVENUEID" ) );
				t.ContractType = ContractTypes.All.FindById( r.to<int?>("fk_contrtyp_contrtypID" ) );
				t.Startdate = r.to<DateTime?>("StartDate");
				t.EndDate = r.to<DateTime?>("EndDate");
				// Only a stored 1 means hourly; 0 and any other byte read as false.
				t.ClaimChargeHourly = r.to<byte>("ClaimChargeHourly") == 1;
				t.CliamInitialItem = ChargeItems.All.FindById(r.to<int?>("fk_ClaimInit_itemid"));
				t.CliamSubItem = ChargeItems.All.FindById(r.to<int?>("fk_ClaimSub_itemid"));
				t.PrivateChargeHourly = r.to<byte>("PrivateChargeHourly") == 1;
				t.PrivateInitialItem = ChargeItems.All.FindById(r.to<int?>("fk_PrivateInit_itemid"));
				t.PrivateSubItem = ChargeItems.All.FindById(r.to<int?>("fk_PrivateSub_itemid"));
				t.Status = r.to<byte>("status");
				t.Dirty = false;
			} );
			Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}

		public RevenueContract Add( int? id, string name )
		{
			return Add< RevenueContract >( id, name );
		}

		public RevenueContract FindById( int? id )
		{
			return FindById< RevenueContract >( id );
		}

		public RevenueContract FindByName( string name )
		{
			return FindByName< RevenueContract >( name );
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

		public override quariria.model.DataList Filter(string type, string match)
		{
			var regex = MatchesRegex(match);
			var results = new RevenueContracts( null );
			foreach (RevenueContract t in List)
			{
				bool include = false;
				if (type == "Status")
				{
					// Status 0 is active and any nonzero status is inactive; any other match value
					// includes nothing before the prefix fallback.
					if (match == "Active") include = t.Status == 0;
					else if (match == "Inactive") include = t.Status != 0;
				}
				else if (type == "Name")
				{
					include = regex.IsMatch(t.Name);
				}
				
				// Prefix fallback on ToString, which is case-sensitive.
				if (false == include)
				{
					include = t.ToString().StartsWith(match);
				}

				if (include)
				{
					results.List.Add(t);
					results.IdHash.Add(t.Id, t);
				}
			}
			return results;
		}

		/// <summary>
		/// Builds a sublist owned by the given account; a null account yields an empty list.
		/// </summary>
		public RevenueContracts FilterByRevenueAccount(RevenueAccount revenueAccount)
		{
			var results = new RevenueContracts( revenueAccount );
			if( revenueAccount != null )
			{
				foreach( RevenueContract t in List ) 
				{
					// Matching is by Id, so a contract whose account object came from an earlier
					// load still matches by key; contracts with no account are skipped.
					if( t.RevenueAccount != null && t.RevenueAccount.Id == revenueAccount.Id )
					{
						results.List.Add(t);
						results.IdHash.Add(t.Id, t);
					}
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

	}

	public class RevenueContract : quariria.model.DataItem
	{
		private string _contractNo;
		public string ContractNo
		{
			get
			{
				return _contractNo;
			}
			set
			{
				// Each setter skips unchanged values, so a reload of identical data raises no
				// DoDataChanged.
				if( value != _contractNo )
				{
					_contractNo = value;
					DoDataChanged();
				}
			}
		}

		private RevenueAccount _revenueAccount;
		public RevenueAccount RevenueAccount
		{
			get
			{
				return _revenueAccount;
			}
			set
			{
				// Load assigns whatever FindById returns, and DoDataChanged is raised only when
				// that differs from the current item.
				if( value != _revenueAccount )
				{
					_revenueAccount = value;
					DoDataChanged();
				}
			}
		}

		private ContractType _contractType;
		public ContractType ContractType
		{
			get
			{
				return _contractType;
			}
			set
			{
				if( value != _contractType )
				{
					_contractType = value;
					DoDataChanged();
				}
			}
		}

		private DateTime? _startdate;
		public DateTime? Startdate
		{
			get
			{
				return _startdate;
			}
			set
			{
                // Nullable comparison: two nulls are equal, and null against a date counts as a
                // change.
                DateTime? unWrapped = value, myUnWrapped = _startdate;
				if( unWrapped != myUnWrapped )
				{
					_startdate = value;
					DoDataChanged();
				}
			}
		}

		private DateTime? _endDate;
		public DateTime? EndDate
		{
			get
			{
				return _endDate;
			}
			set
			{
                DateTime? unWrapped = value, myUnWrapped = _endDate;
				if( unWrapped != myUnWrapped )
				{
					_endDate = value;
					DoDataChanged();
				}
			}
		}

		private bool _claimChargeHourly;
		public bool ClaimChargeHourly
		{
			get
			{
				return _claimChargeHourly;
			}
			set
			{
				if( value != _claimChargeHourly )
				{
					// Toggling the flag marks the contract as changed; Load then clears Dirty
					// after all fields are set.
					_claimChargeHourly = value;
					DoDataChanged();
				}
			}
		}

		private ChargeItem _cliamInitialItem;
		public ChargeItem CliamInitialItem
		{
			get
			{
				return _cliamInitialItem;
			}
			set
			{
				if( value != _cliamInitialItem )
				{
					_cliamInitialItem = value;
					DoDataChanged();
				}
			}
		}

		private ChargeItem _cliamSubItem;
		public ChargeItem CliamSubItem
		{
			get
			{
				return _cliamSubItem;
			}
			set
			{
				if( value != _cliamSubItem )
				{
					_cliamSubItem = value;
					DoDataChanged();
				}
			}
		}

		private bool _privateChargeHourly;
		public bool PrivateChargeHourly
		{
			get
			{
				return _privateChargeHourly;
			}
			set
			{
				if( value != _privateChargeHourly )
				{
					_privateChargeHourly = value;
					DoDataChanged();
				}
			}
		}

		private ChargeItem _privateInitialItem;
		public ChargeItem PrivateInitialItem
		{
			get
			{
				return _privateInitialItem;
			}
			set
			{
				if( value != _privateInitialItem )
				{
					_privateInitialItem = value;
					DoDataChanged();
				}
			}
		}

		private ChargeItem _privateSubItem;
		public ChargeItem PrivateSubItem
		{
			get
			{
				return _privateSubItem;
			}
			set
			{
				if( value != _privateSubItem )
				{
					_privateSubItem = value;
					DoDataChanged();
				}
			}
		}

		/// <summary>
		/// Only the name is shown, in the single 400-wide column.
		/// </summary>
		public override string[] ToStringArray( int columnMode )
		{
			return new string[] { _name };
		}

		/// <summary>
		/// Base ToString is used by Filter's prefix fallback.
		/// </summary>
		public override string ToString()
		{
			return base.ToString();
		}

	}
}
