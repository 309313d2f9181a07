/*
 * Builds an aged debtors report. Debit lines and the credit lines paid against them are loaded
 * from the database up to the aging date, and each amount goes into one of four age buckets
 * (Current, First, Second, Third) by comparing its date with three overdue cutoffs taken from
 * FinancialOptions. Run then merges rows that share a grouping key, moves negative older balances
 * against newer positive ones, drops rows that net to zero or fail the filters, appends heading,
 * subtotal and spacer rows for each split value, and sorts the list. Most property setters only
 * call ParametersChanged and take effect on the next Run, while SortBy and SortDirection re-sort
 * the current rows at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quariria.model;
using quariria.fin.reportbase;
using quariria.setup;
using lanvevel;
using quariria.viewinterfaces;

namespace quariria.fin.ageddebtors
{
	public class AgedDebtorList : ReportList
	{
		/// <summary>
		/// Cutoff for loading: the queries accept rows dated up to and including the day after this
		/// value, and the three overdue cutoffs are counted back from it.
		/// </summary>
		DateTime _agingDate;
		public DateTime AgingDate
		{
			get { return _agingDate; }
			// The overdue cutoffs are recomputed before ParametersChanged fires, so anything
			// reacting to that call sees buckets matching the new date.
			set
			{ if (value.Ticks != _agingDate.Ticks) { _agingDate = value; SetOverdueDates(); ParametersChanged(); } }
		}

		AgedDebtorsDebtAgeFilters _debtAgeFilters;
		public AgedDebtorsDebtAgeFilters DebtAgeFilters
		{
			get { return _debtAgeFilters; }
			// Read by ApplyDebtAgeFilters during Run, so a change shows only after the next Run.
			set
			{ if (value != _debtAgeFilters) { _debtAgeFilters = value; ParametersChanged(); } }
		}

		AgedDebtorsRunUsing _runUsing;
		public AgedDebtorsRunUsing RunUsing
		{
			get { return _runUsing; }
			// Read by RemoveZeroes to drop negative or positive rows, so it takes effect on the
			// next Run.
			set
			{ if (value != _runUsing) { _runUsing = value; ParametersChanged(); } }
		}

		AgedDebtorsFilterBy _filterBy;
		public AgedDebtorsFilterBy FilterBy
		{
			get { return _filterBy; }
			// Read by LoadDebtors and LoadPayments per row, so a change needs a new Run to reload.
			set
			{ if (value != _filterBy) { _filterBy = value; ParametersChanged(); } }
		}

		int _selectedMaster;
		public int SelectedMaster
		{
			get { return _selectedMaster; }
			// Used only when FilterBy is One or Current, where a row passes only if its master ID
			// equals this value. SetDefaults sets it to -1.
			set { _selectedMaster = value; }
		}

		AgedDebtorsSplitBy _splitBy1;
		public AgedDebtorsSplitBy SplitBy1
		{
			get { return _splitBy1; }
			// The split labels are computed while rows load, so a change shows after the next Run.
			set
			{ if (value != _splitBy1) { _splitBy1 = value; ParametersChanged(); } }
		}

		AgedDebtorsSplitBy _splitBy2;
		public AgedDebtorsSplitBy SplitBy2
		{
			get { return _splitBy2; }
			// As with SplitBy1, the labels are stamped at load time. When set to Nothing,
			// CalculateTotals adds no second-level subtotal rows.
			set
			{ if (value != _splitBy2) { _splitBy2 = value; ParametersChanged(); } }
		}

		AgedDebtorsGroupBy _groupBy;
		public AgedDebtorsGroupBy GroupBy
		{
			get { return _groupBy; }
			// Chooses the key Group uses to merge rows. Audit keeps every loaded line separate.
			set
			{ if (value != _groupBy) { _groupBy = value; ParametersChanged(); } }
		}

		AgedDebtorsSortBy _sortBy;
		public AgedDebtorsSortBy SortBy
		{
			get { return _sortBy; }
			// Sort only reorders the existing rows, so it runs immediately instead of waiting for
			// a Run.
			set { if (value != _sortBy) { _sortBy = value; Sort(); ParametersChanged(); } }
		}

		AgedDebtorsSortDirection _sortDirection;
		public AgedDebtorsSortDirection SortDirection
		{
			get { return _sortDirection; }
			set
			{ if (value != _sortDirection) { _sortDirection = value; Sort(); ParametersChanged(); } }
		}

		/// <summary>
		/// Comma-separated provider IDs, each followed by a comma. It holds the providers that pass
		/// group security, plus the opening-balance providers found by name in SetDefaults.
		/// </summary>
		string _providerSecurityIDList;

		/// <summary>
		/// Age bucket boundaries: a row dated before _overdueDate3 goes to Third, else before
		/// _overdueDate2 to Second, else before _overdueDate1 to First, otherwise to Current.
		/// </summary>
		DateTime _overdueDate1;
		DateTime _overdueDate2;
		DateTime _overdueDate3;

		/// <summary>
		/// Column captions for the three overdue buckets. They are taken from FinancialOptions in
		/// SetDefaults and are not refreshed when AgingDate changes.
		/// </summary>
		string _overdueDateDescription1;
		public string OverdueDateDescription1 { get { return _overdueDateDescription1;}}
		
		string _overdueDateDescription2;
		public string OverdueDateDescription2 { get { return _overdueDateDescription2; } }
		
		string _overdueDateDescription3;
		public string OverdueDateDescription3 { get { return _overdueDateDescription3; } }		

		/// <summary>
		/// A non-null masterId switches the filter to a single debtor, so the report covers just
		/// that master ID. runAutomatically loads the data straight away instead of waiting for an
		/// explicit Run.
		/// </summary>
		public AgedDebtorList(int? masterId, bool runAutomatically)
		{
			SetDefaults();
			if (masterId != null)
			{
				_filterBy = AgedDebtorsFilterBy.One;
				_selectedMaster = masterId.Value;
			}

			if (runAutomatically) Run();
		}

		public void SetDefaults()
		{
			// With _useSystemDate true, the queries filter and age rows by the transaction's
			// created column instead of its date column.
			_agingDate = DateTime.Today;
			_useSystemDate = true;

			FinancialOptions o = new FinancialOptions();

			// The option counts are negated so the cutoff lies in the past. For example, with
			// Stat1odue 30 and StatOdtype not 1, the cutoff is 30 days before the aging date; with
			// StatOdtype 1, it is 30 months before.
			_overdueDate1 = FromDate(_agingDate, -o.Stat1odue, o.StatOdtype);
			_overdueDateDescription1 = o.OverdueDescription(1);

			_overdueDate2 = FromDate(_agingDate, -o.Stat2odue, o.StatOdtype);
			_overdueDateDescription2 = o.OverdueDescription(2);
			
			_overdueDate3 = FromDate(_agingDate, -o.Stat3odue, o.StatOdtype);
			_overdueDateDescription3 = o.OverdueDescription(3);

			_debtAgeFilters = AgedDebtorsDebtAgeFilters.All;
			_runUsing = AgedDebtorsRunUsing.DebtorsAndCreditors;
			_filterBy = AgedDebtorsFilterBy.All;
			_selectedMaster = -1;

			// An empty ID list means no restriction on that dimension, both in MatchesFilter and
			// in ItemWhere.
			_providersIDList = "";
			_revenuesIDList = "";
			_locationsIDList = "";
			_itemsIDList = "";
			_itemCodesIDList = "";
			_materialsIDList = "";
			_categoriesIDList = "";
			// True makes the category filter and join use the item's own category instead of the
			// category stored on the charge line.
			_matchItemCategories = true;

			_splitBy1 = AgedDebtorsSplitBy.DebtorType;
			_splitBy2 = AgedDebtorsSplitBy.Nothing;
			_groupBy = AgedDebtorsGroupBy.Debtor;
			_sortBy = AgedDebtorsSortBy.Debtor;
			_sortDirection = AgedDebtorsSortDirection.Ascending;

			_providerSecurityIDList = Providers.All.FilterForGroupSecurity().IDList;
			// *** ASSUMPTION ***
			//
			// Adding these auto balancing providers which haven't been loaded yet but always affect these debtors.
			Provider bp = Providers.All.FindByName("Balance, Openning");
			// Each appended ID keeps the trailing-comma format of the list built on the line
			// above.
			if (bp != null) _providerSecurityIDList += bp.Id.ToString() + ",";
			Provider bp2 = Providers.All.FindByName("Balance, Opening");
			if (bp2 != null) _providerSecurityIDList += bp2.Id.ToString() + ",";
			
			// Runs after all fields are set, so the cleared list and the change notification
			// reflect the defaults.
			ResetList();
			ParametersChanged();
		}

		/// <summary>
		/// A thingType of 1 counts in calendar months; any other value counts in days. A null date
		/// falls back to DateTime.MinValue before the offset is applied.
		/// </summary>
		private DateTime FromDate(DateTime? date, int thingsFromToday, int thingType)
		{
			if (thingType == 1)
			{
				return date.GetValueOrDefault().AddMonths(thingsFromToday);
			}
			else
			{
				return date.GetValueOrDefault().AddDays(thingsFromToday);
			}
		}

		/// <summary>
		/// Recomputes only the three cutoffs from the current FinancialOptions; the bucket
		/// descriptions are left unchanged.
		/// </summary>
		private void SetOverdueDates()
		{
			FinancialOptions o = new FinancialOptions();
			_overdueDate1 = FromDate(_agingDate, -o.Stat1odue, o.StatOdtype);
			_overdueDate2 = FromDate(_agingDate, -o.Stat2odue, o.StatOdtype);
			_overdueDate3 = FromDate(_agingDate, -o.Stat3odue, o.StatOdtype);
		}

		/// <summary>
		/// Gives a provider's name for sorting. An unknown ID yields an empty string, so such rows
		/// sort before any named provider.
		/// </summary>
		private static string SortProviderName(int providerId)
		{
			Provider provider = Providers.All.FindById(providerId);
			return provider == null ? "" : provider.Name;
		}

		/// <summary>
		/// The order of the steps matters. Rows must be loaded before Group merges them. Negatives
		/// are offset inside each merged row before zero and age filters judge its buckets. Totals
		/// are built only from the rows that survive, and Sort runs last so the added heading and
		/// subtotal rows land in place.
		/// </summary>
		public void Run()
		{
			// _reportRunning stays true from here until the rows are rebuilt and sorted; it is
			// cleared just before the final DoDataChanged.
			_reportRunning = true;
			// The list is emptied and a change is signalled before loading, so views stop showing
			// the previous result during the run.
			Clear();
			DoDataChanged();
			DoBeginUpdate();
			LoadDebtors();
			LoadPayments();
			Statics.ProgressBar.Show("Grouping and sorting data.");
			Group();
			RemoveNegatives();
			RemoveZeroes();
			ApplyDebtAgeFilters();
			CalculateTotals();
			Sort();
			// Cleared only after the rows are sorted, so an exception in an earlier step leaves
			// the run still marked as required.
			_runRequired = false;
			Statics.ProgressBar.Show("Updating display.");
			DoEndUpdate();
			_reportRunning = false;
			DoDataChanged();
			Statics.ProgressBar.Stop();
		}

		/// <summary>
		/// Both queries alias u_debtitem as di, which these join conditions depend on.
		/// </summary>
		private string ItemJoin()
		{
			// Category filtering and the category join use either the item's own category or the
			// category stored on the charge line (di), depending on _matchItemCategories.
			return "left outer join dbo.u_item on (u_item.[itemid] = di.[fk_item_itemid]) left outer join dbo.u_itemcat on (u_itemcat.[itemcatid] = " + (_matchItemCategories ? "u_item" : "di") + ".[fk_itemcat_itemcatid])";
		}

		/// <summary>
		/// Each list is stored with surrounding commas; Trim(',') strips them so ",5,9," becomes
		/// "in (5,9)". Each clause starts with " and" so it can follow the existing conditions of
		/// the WHERE clause.
		/// </summary>
		private string ItemWhere()
		{
			string s = "";
			if (_itemCodesIDList != "")
			{
				s += " and (di.[code] in (" + _itemCodesIDList.Trim(',') + "))";
			}
			if (_materialsIDList != "")
			{
				s += " and (di.[fk_item_itemid] in (" + _materialsIDList.Trim(',') + "))";
			}
			if (_categoriesIDList != "")
			{
				s += " and (" + (_matchItemCategories ? "u_item" : "di") + ".[fk_itemcat_itemcatid] in (" + _categoriesIDList.Trim(',') + "))";
			}
			return s;
		}

		/// <summary>
		/// The lists are stored as ",a,b," so searching for ",id," matches only whole IDs; for
		/// example ",12," does not match ID 2. A provider must also be in
		/// GroupSecurityProviders.All. Location is compared using the provider's HospitalId, and an
		/// unknown provider leaves that value null, so the search becomes ",,".
		/// </summary>
		private bool MatchesFilter(int providerId, int revenueId)
		{
			if (_providersIDList == "" || _providersIDList.Contains("," + providerId.ToString() + ","))
			{
				if (GroupSecurityProviders.All.Contains(providerId))
				{
					int? providerHospitalId = null;
					Provider provider = Providers.All.FindById(providerId);
					if (provider != null) providerHospitalId = provider.HospitalId;

					if (_locationsIDList == "" || _locationsIDList.Contains("," + providerHospitalId + ","))
					{
						if (_revenuesIDList == "" || _revenuesIDList.Contains("," + revenueId.ToString() + ","))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the label a row is split under. Nothing gives "", which puts every row in one
		/// split. A master type other than A, O or P gives "". Empty categories and locations
		/// become a bracketed placeholder, so they still form a visible split.
		/// </summary>
		private string CalculateSplitBy(AgedDebtorItem agedDebtorItem, AgedDebtorsSplitBy splitBy)
		{
			string s = "";

			if (splitBy == AgedDebtorsSplitBy.Nothing) s = "";
			else if (splitBy == AgedDebtorsSplitBy.DebtorType)
			{
				switch (agedDebtorItem.MasterType)
				{
					case "A": s = "Associates"; break;
					case "O": s = "Organisations"; break;
					case "P": s = "Patients"; break;
				}
			}
			else if (splitBy == AgedDebtorsSplitBy.Item) s = agedDebtorItem.ItemCode;
			else if (splitBy == AgedDebtorsSplitBy.Category)
			{
				s = agedDebtorItem.ItemCategory ?? "";
				if (s == "") s = "(no category)";
			}
			else if (splitBy == AgedDebtorsSplitBy.Provider)
			{
				Provider provider = Providers.All.FindById(agedDebtorItem.ProviderId);
				s = provider == null ? "" : (provider.Name + provider.LocationDescription);
			}
			else if (splitBy == AgedDebtorsSplitBy.ProviderName)
			{
				Provider provider = Providers.All.FindById(agedDebtorItem.ProviderId);
				s = provider == null ? "" : (provider.Name);
			}
			else if (splitBy == AgedDebtorsSplitBy.Location)
			{
				s = agedDebtorItem.Location ?? "";
				if (s == "") s = "(no location)";
			}
			else if (splitBy == AgedDebtorsSplitBy.Revenue)
			{
				RevenueAccount revenueAccount = RevenueAccounts.All.FindById(agedDebtorItem.RevenueId);
				s = revenueAccount == null ? "" : revenueAccount.Name;
			}

			return s;
		}

		private void LoadDebtors()
		{
			Statics.ProgressBar.Show("Loading debits.");

			int rowCount = 0;
			// The same column drives the SQL date filter and item.Date, so it also decides the age
			// bucket.
			string dateFieldName = _useSystemDate ? "created" : "date";
			// One day is added so that rows on the aging date itself pass the <= test when the
			// stored values carry a time of day.
			var localAgeingDate = lanvevel.DatabaseExtensions.sql(_agingDate.AddDays(1));

			DatabaseExtensions.with(@"
                select
                    dt.[transactid], dt.[type], dt.[linktype], dt.[fk_link_transactid], dt.[master], dt.[note], dt.[number], dt.[fk_provider_providerid],
                    case when dt.[type] not in ('I', 'Q') then di.[fee] when di.[subaccount] = 1 then di.[surcharge] + di.[subsidy] else di.[surcharge] end as [fee],
                    dt.[fk_revenue_revenueid], dt.[" + dateFieldName + @"], di.[debtitemid], di.[code] as [itemcode], u_itemcat.[name] as [itemcategory], m.[masterid], m.[type] as [mastertype],
                    m.[surname], m.[firstnames], m.[name], m.[filenumber], m.[ahstd], m.[ahphone], m.[stdphone], m.[phone], m.[mobilestd], m.[mobile], m.[warning],
                    case when exists (select * from u_transact tv where (tv.[type] = 'V') and (tv.[fk_link_transactid] = dt.[transactid]) and (tv.[status] = 0) and (tv.[" + dateFieldName + @"] <= " + localAgeingDate + @")) then 1 else 0 end as [hasreversals]
                from
                    u_debtitem as di
                    inner join u_transact as dt on (dt.[transactid] = di.[fk_transact_transactid])
                    inner join u_master as m on (m.[masterid] = dt.[fk_master_masterid])
                    " + ItemJoin() + @"
                where
                    (dt.[" + dateFieldName + @"] <= " + localAgeingDate + @") and
                    ((dt.[status] = 0) or ((dt.[type] = 'R') and (dt.[linktype] = 'J') and exists (select * from u_transact tps where tps.[fk_link_transactid] = dt.[transactid] and tps.[type] = 'P' and tps.[linktype] = 'S'))) " + ItemWhere() + @"
                order by 
                    dt.[created]
            ",
			"",
			r =>
			{
				// The filter checks run per row in the callback and not in SQL, because they
				// depend on cached provider data and the current FilterBy.
				int masterId = DatabaseExtensions.to<int>("masterid", r);
				string masterType = DatabaseExtensions.to<string>("mastertype", r);

				int providerId = DatabaseExtensions.to<int>("fk_provider_providerid", r);
				int revenueId = DatabaseExtensions.to<int>("fk_revenue_revenueid", r);

				bool hasreversal = DatabaseExtensions.to<int>("hasreversals", r) == 1;

				string type = DatabaseExtensions.to<string>("type", r);
				string master = DatabaseExtensions.to<string>("master", r);

				if (MatchesFilter(providerId, revenueId))
				{
					bool hasPassed = true;
					if (_filterBy == AgedDebtorsFilterBy.Patients)
					{
						if (masterType != "P") hasPassed = false;
					}
					else if (_filterBy == AgedDebtorsFilterBy.Organisations)
					{
						if (masterType != "O") hasPassed = false;
					}
					else if ((_filterBy == AgedDebtorsFilterBy.One) || (_filterBy == AgedDebtorsFilterBy.Current))
					{
						// Both One and Current restrict rows to _selectedMaster.
						if (masterId != _selectedMaster) hasPassed = false;
					}

					if (hasPassed)
					{
						// The row is keyed by the debit item ID; LoadPayments uses the same ID for
						// credits allocated to that item.
						AgedDebtorItem item = Add<AgedDebtorItem>(DatabaseExtensions.to<int>("debtitemid", r), "");
						item.MasterId = masterId;
						item.MasterType = masterType;
						item.ProviderId = providerId;
						Provider provider = Providers.All.FindById(providerId);
						// The leading '@' is stripped from the provider's location description
						// before it is stored.
						if (provider != null) item.Location = provider.LocationDescription.TrimStart('@');
						item.RevenueId = revenueId;
						item.PhoneHome = DatabaseExtensions.to<string>("ahstd", r) + " " + DatabaseExtensions.to<string>("ahphone", r);
						item.PhoneWork = DatabaseExtensions.to<string>("stdphone", r) + " " + DatabaseExtensions.to<string>("phone", r);
						item.PhoneMobile = DatabaseExtensions.to<string>("mobilestd", r) + " " + DatabaseExtensions.to<string>("mobile", r);
						item.Warning = DatabaseExtensions.to<string>("warning", r);
						item.TransactId = DatabaseExtensions.to<int>("transactid", r);
						item.Date = DatabaseExtensions.to<DateTime>(dateFieldName, r);
						item.ItemCode = DatabaseExtensions.to<string>("itemcode", r) ?? "";
						item.ItemCategory = DatabaseExtensions.to<string>("itemcategory", r) ?? "";

						if (masterType == "O")
						{
							item.Debtor = DatabaseExtensions.to<string>("name", r);
							// The "Transferred from " prefix is removed, leaving just the source
							// text of the note.
							item.Details = (DatabaseExtensions.to<string>("note", r) ?? "").Replace("Transferred from ", "").Trim();

							if ((type == "B") || (type == "Y") || (type == "E") || (master == "B") || (master == "E"))
							{
								item.Details += "  Batch " + DatabaseExtensions.to<string>("number", r);
							}
						}
						else
						{
							item.Debtor = DatabaseExtensions.to<string>("surname", r) + ", " + DatabaseExtensions.to<string>("firstnames", r) + " (" + DatabaseExtensions.to<string>("filenumber", r) + ")";
							item.Details = "";
						}

						decimal fee = DatabaseExtensions.to<decimal>("fee", r);
						// Type Q rows, and type D rows whose master field is Q, contribute nothing
						// unless a matching reversal exists by the aging date.
						if (!hasreversal && ((type == "Q") || ((type == "D") && (master == "Q"))))
						{
							fee = 0m;
						}

						// Worked case: with cutoffs 30, 60 and 90 days back, a debit dated 45 days
						// before the aging date is not before the 60- or 90-day cutoffs but is
						// before the 30-day one, so it lands in First.
						if (item.Date.Ticks < _overdueDate3.Ticks)
						{
							item.Third += fee;
						}
						else if (item.Date.Ticks < _overdueDate2.Ticks)
						{
							item.Second += fee;
						}
						else if (item.Date.Ticks < _overdueDate1.Ticks)
						{
							item.First += fee;
						}
						else
						{
							item.Current += fee;
						}
						// Total always gains the same amount as one bucket, so it equals the sum
						// of the four buckets until RemoveNegatives or ApplyDebtAgeFilters change
						// them.
						item.Total += fee;

						// Computed last because CalculateSplitBy reads Location, ItemCode and
						// ItemCategory, which are set above.
						item.Split1 = CalculateSplitBy(item, _splitBy1);
						item.Split2 = CalculateSplitBy(item, _splitBy2);
					}
				}

				rowCount++;
				if (rowCount % 1000 == 0) Statics.ProgressBar.Show("Loading debits (" + rowCount.ToString() + ").");
			}
			);
		}

		/// <summary>
		/// Loads credit allocations and ages each one by the date of the debit transaction it pays
		/// (dt), not by the credit's own date. This way a payment offsets the bucket its debit sits
		/// in. The date filter, provider and revenue use the credit transaction (ct).
		/// </summary>
		private void LoadPayments()
		{
			Statics.ProgressBar.Show("Loading credits.");

			int rowCount = 0;
			string dateFieldName = _useSystemDate ? "created" : "date";
			var localAgeingDate = lanvevel.DatabaseExtensions.sql(_agingDate.AddDays(1));

			DatabaseExtensions.with(@"
                select 
                    ct.[transactid], ct.[fk_provider_providerid], ct.[fk_revenue_revenueid], dt.[" + dateFieldName + @"], dt.[note],
                    dt.[number], dt.[type] as [parentType], dt.[linktype] as [dlinktype], di.[debtitemid], di.[code] as [itemcode], u_itemcat.[name] as [itemcategory],
                    ci.[creditemid], ci.[amount], ct.[type], ct.[linktype], m.[masterid], m.[type] as [mastertype], m.[surname], m.[firstnames],
                    m.[name], m.[filenumber], m.[ahstd], m.[ahphone], m.[stdphone], m.[phone], m.[mobilestd], m.[mobile], m.[warning],
                    case when exists (select * from u_transact tv where (tv.[type] = 'V') and (tv.[fk_link_transactid] = dt.[transactid]) and (tv.[status] = 0) and (tv.[" + dateFieldName + @"] <= " + localAgeingDate + @")) then 1 else 0 end as [hasreversals]
                from
                    u_creditem as ci
                    inner join [u_debtitem] as di on (di.[debtitemid] = ci.[fk_debtitem_debtitemid])
                    inner join u_transact as ct on (ct.[transactid] = ci.[fk_transact_transactid])
                    inner join u_transact as dt on (dt.[transactid] = di.[fk_transact_transactid])
                    inner join u_master as m on (m.[masterid] = dt.[fk_master_masterid])
                    " + ItemJoin() + @"
                where
                    (ct.[" + dateFieldName + @"] <= " + localAgeingDate + @") and
                    ((ct.[status] = 0) or ((ct.[type] = 'P') and exists (select * from u_transact trj where trj.[fk_link_transactid] = ct.[transactid] and trj.[type] = 'R' and trj.[linktype] = 'J'))) " + ItemWhere() + @"
                order by 
                    dt.[created]
            ",
			"",
			r =>
			{
				int masterId = DatabaseExtensions.to<int>("masterid", r);
				string masterType = DatabaseExtensions.to<string>("mastertype", r);

				int providerId = DatabaseExtensions.to<int>("fk_provider_providerid", r);
				int revenueId = DatabaseExtensions.to<int>("fk_revenue_revenueid", r);

				bool hasreversal = DatabaseExtensions.to<int>("hasreversals", r) == 1;

				string type = DatabaseExtensions.to<string>("type", r);
				string linktype = DatabaseExtensions.to<string>("linktype", r);
				string parentType = DatabaseExtensions.to<string>("parentType", r);

				if (MatchesFilter(providerId, revenueId))
				{
					bool hasPassed = true;
					if (_filterBy == AgedDebtorsFilterBy.Patients)
					{
						if (masterType != "P") hasPassed = false;
					}
					else if (_filterBy == AgedDebtorsFilterBy.Organisations)
					{
						if (masterType != "O") hasPassed = false;
					}
					else if ((_filterBy == AgedDebtorsFilterBy.One) || (_filterBy == AgedDebtorsFilterBy.Current))
					{
						if (masterId != _selectedMaster) hasPassed = false;
					}

					// Credits of type O, or of type C with one of the listed link types, are
					// skipped when allocated against a Q parent that has no reversal. This matches
					// the zeroed fees for those debits in LoadDebtors.
					if ((!hasreversal) && ((type == "O") || ((type == "C") && "ABCTO".Contains(linktype))) && (parentType == "Q"))
					{
						hasPassed = false;
					}

					if (hasPassed)
					{
						// Uses the debit item's ID, so the credit row shares its key with the
						// debit it is allocated to.
						AgedDebtorItem item = Add<AgedDebtorItem>(DatabaseExtensions.to<int>("debtitemid", r), "");
						item.MasterId = masterId;
						item.MasterType = masterType;
						item.ProviderId = providerId;
						Provider provider = Providers.All.FindById(providerId);
						if (provider != null) item.Location = provider.LocationDescription.TrimStart('@');
						item.RevenueId = revenueId;
						item.PhoneHome = DatabaseExtensions.to<string>("ahstd", r) + " " + DatabaseExtensions.to<string>("ahphone", r);
						item.PhoneWork = DatabaseExtensions.to<string>("stdphone", r) + " " + DatabaseExtensions.to<string>("phone", r);
						item.PhoneMobile = DatabaseExtensions.to<string>("mobilestd", r) + " " + DatabaseExtensions.to<string>("mobile", r);
						item.Warning = DatabaseExtensions.to<string>("warning", r);
						item.TransactId = DatabaseExtensions.to<int>("transactid", r);
						item.Date = DatabaseExtensions.to<DateTime>(dateFieldName, r);
						item.ItemCode = DatabaseExtensions.to<string>("itemcode", r) ?? "";
						item.ItemCategory = DatabaseExtensions.to<string>("itemcategory", r) ?? "";

						if (masterType == "O")
						{
							item.Debtor = DatabaseExtensions.to<string>("name", r);
							item.Details = (DatabaseExtensions.to<string>("note", r) ?? "").Replace("Transferred from ", "").Trim();

							if ((type == "B") || (type == "Y") || (type == "E") || (parentType == "B") || (parentType == "E"))
							{
								item.Details += "  Batch " + DatabaseExtensions.to<string>("number", r);
							}
						}
						else
						{
							item.Debtor = DatabaseExtensions.to<string>("surname", r) + ", " + DatabaseExtensions.to<string>("firstnames", r) + " (" + DatabaseExtensions.to<string>("filenumber", r) + ")";
							item.Details = "";
						}

						// Stored amounts are negated so credits reduce the bucket and total. For
						// example, a 40 payment against a 100 debit in First leaves a First
						// balance of 60 once Group merges them.
						decimal amount = -DatabaseExtensions.to<decimal>("amount", r);

						if (item.Date.Ticks < _overdueDate3.Ticks)
						{
							item.Third += amount;
						}
						else if (item.Date.Ticks < _overdueDate2.Ticks)
						{
							item.Second += amount;
						}
						else if (item.Date.Ticks < _overdueDate1.Ticks)
						{
							item.First += amount;
						}
						else
						{
							item.Current += amount;
						}
						item.Total += amount;

						item.Split1 = CalculateSplitBy(item, _splitBy1);
						item.Split2 = CalculateSplitBy(item, _splitBy2);
					}
				}

				rowCount++;
				if (rowCount % 1000 == 0) Statics.ProgressBar.Show("Loading credits (" + rowCount.ToString() + ").");
			}
			);
		}

		/// <summary>
		/// Adds one headings row and one Spacer4 row for each (Split1, Split2) pair, plus subtotal
		/// rows. Each pair's subtotal folds in its detail rows via Add, each Split1 subtotal folds
		/// in its pair subtotals, and the grand total folds in the Split1 subtotals. Split values
		/// are collected in first-seen order, but the final position of each row comes from Sort.
		/// </summary>
		public void CalculateTotals()
		{
			AgedDebtorItem totalsRow = new AgedDebtorItem("", "", AgedDebtorsLineType.SubTotals, this);
			AgedDebtorItem totalsSpacer = new AgedDebtorItem("", "", AgedDebtorsLineType.Spacer3, this);

			List<string> split1Values = new List<string>();
			foreach (AgedDebtorItem item in _list)
			{
				if (!split1Values.Contains(item.Split1)) split1Values.Add(item.Split1);
			}
			foreach (string split1 in split1Values)
			{
				AgedDebtorItem subTotal1 = new AgedDebtorItem(split1, "", AgedDebtorsLineType.SubTotals, this);
				AgedDebtorItem subSpacer1 = new AgedDebtorItem(split1, "", AgedDebtorsLineType.Spacer3, this);

				List<string> split2Values = new List<string>();
				// Rows appended for earlier split values carry other Split1/Split2 pairs, so these
				// scans pick up only the rows for the current pair.
				foreach (AgedDebtorItem item in _list)
				{
					if (item.Split1 == split1)
					{
						if (!split2Values.Contains(item.Split2)) split2Values.Add(item.Split2);
					}
				}
				foreach (string split2 in split2Values)
				{
					AgedDebtorItem subTotal2 = new AgedDebtorItem(split1, split2, AgedDebtorsLineType.SubTotals, this);
					AgedDebtorItem subSpacer2 = new AgedDebtorItem(split1, split2, AgedDebtorsLineType.Spacer3, this);
					AgedDebtorItem subHeadings = new AgedDebtorItem(split1, split2, AgedDebtorsLineType.Headings, this);
					AgedDebtorItem subSpacer4 = new AgedDebtorItem(split1, split2, AgedDebtorsLineType.Spacer4, this);

					foreach (AgedDebtorItem item in _list)
					{
						if ((item.Split1 == split1) && (item.Split2 == split2))
						{
							subTotal2.Add(item);
						}
					}

					subTotal1.Add(subTotal2);

					_list.Add(subHeadings);
					_list.Add(subSpacer4);

					// Second-level subtotal rows are added to the list only when a second split is
					// in use; they are still built so that subTotal1 can sum them.
					if (_splitBy2 != AgedDebtorsSplitBy.Nothing)
					{
						_list.Add(subTotal2);
						_list.Add(subSpacer2);
					}
				}

				totalsRow.Add(subTotal1);

				// With no first-level split, only the grand total row is shown.
				if (_splitBy1 != AgedDebtorsSplitBy.Nothing)
				{
					_list.Add(subTotal1);
					_list.Add(subSpacer1);
				}
			}

			_list.Add(totalsRow);
			_list.Add(totalsSpacer);
		}

		/// <summary>
		/// Builds a key from the splits, the line type and the chosen grouping field. Fields
		/// outside the key are blanked so a merged row shows no value from just one of its parts.
		/// For example, under Debtor grouping, one debtor with lines from two providers still gives
		/// two rows, because ProviderId, Location and RevenueId are in the key.
		/// </summary>
		public void Group()
		{
			if (_groupBy == AgedDebtorsGroupBy.Debtor)
			{
				foreach (AgedDebtorItem item in _list)
				{
					item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.MasterId + "|" + item.ProviderId + "|" + item.Location + "|" + item.RevenueId;
					item.Date = new DateTime(0);
					item.ItemId = 0;
					item.ItemCode = "";
				}
			}
			else if (_groupBy == AgedDebtorsGroupBy.Provider)
			{
				foreach (AgedDebtorItem item in _list)
				{
					item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.ProviderId;
					item.Date = new DateTime(0);
					item.MasterId = 0;
					item.Debtor = "";
					item.ItemId = 0;
					item.ItemCode = "";
					item.RevenueId = 0;
				}
			}
			else if (_groupBy == AgedDebtorsGroupBy.ProviderName)
			{
				foreach (AgedDebtorItem item in _list)
				{
					// Grouping by provider name merges providers that share a name but have
					// different IDs.
					Provider provider = Providers.All.FindById(item.ProviderId);
					string providerName = provider == null ? "" : provider.Name;
					item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + providerName;
					item.Date = new DateTime(0);
					item.MasterId = 0;
					item.Debtor = "";
					item.ItemId = 0;
					item.ItemCode = "";
					item.Location = "";
					item.RevenueId = 0;
				}
			}
			else if (_groupBy == AgedDebtorsGroupBy.Location)
			{
				foreach (AgedDebtorItem item in _list)
				{
					item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.Location;
					item.Date = new DateTime(0);
					item.MasterId = 0;
					item.Debtor = "";
					item.ItemId = 0;
					item.ItemCode = "";
					item.ProviderId = 0;
					item.RevenueId = 0;
				}
			}
			else if (_groupBy == AgedDebtorsGroupBy.Revenue)
			{
				foreach (AgedDebtorItem item in _list)
				{
					item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.RevenueId;
					item.Date = new DateTime(0);
					item.MasterId = 0;
					item.Debtor = "";
					item.ItemId = 0;
					item.ItemCode = "";
					item.ProviderId = 0;
					item.Location = "";
				}
			}

			if (_groupBy != AgedDebtorsGroupBy.Audit)
			{
				// Each group's later rows are folded into its first row and marked Expanded, then
				// all Expanded rows are removed. The ToList calls build each sequence before the
				// rows are changed.
				_list.OfType<AgedDebtorItem>().GroupBy(item => item.Key).ToList().ForEach(itemGroup =>
				{
					itemGroup.Skip(1).ToList().ForEach(item => { itemGroup.First().Add(item); item.Expanded = true; });
				});

				_list.RemoveAll(item => item.Expanded);
			}
		}

		/// <summary>
		/// Within each detail row, a negative older bucket is offset against positive newer
		/// buckets, oldest negatives first, with each move limited to the smaller amount. Example:
		/// Third -50, Second 30, First 40 becomes Third -20 and Second 0, then Third 0 and First
		/// 20. Total is unchanged because each move adds and subtracts the same amount.
		/// </summary>
		private void RemoveNegatives()
		{
			for (int i = _list.Count - 1; i >= 0; i--)
			{
				AgedDebtorItem item = (AgedDebtorItem)_list[i];
				if (item.LineType == AgedDebtorsLineType.Details)
				{
					if ((item.Third < 0m) && (item.Second > 0m))
					{
						decimal amount = Math.Min(item.Second, -item.Third);
						item.Second -= amount;
						item.Third += amount;
					}

					if ((item.Third < 0m) && (item.First > 0m))
					{
						decimal amount = Math.Min(item.First, -item.Third);
						item.First -= amount;
						item.Third += amount;
					}

					if ((item.Third < 0m) && (item.Current > 0m))
					{
						decimal amount = Math.Min(item.Current, -item.Third);
						item.Current -= amount;
						item.Third += amount;
					}

					if ((item.Second < 0m) && (item.First > 0m))
					{
						decimal amount = Math.Min(item.First, -item.Second);
						item.First -= amount;
						item.Second += amount;
					}

					if ((item.Second < 0m) && (item.Current > 0m))
					{
						decimal amount = Math.Min(item.Current, -item.Second);
						item.Current -= amount;
						item.Second += amount;
					}

					if ((item.First < 0m) && (item.Current > 0m))
					{
						decimal amount = Math.Min(item.Current, -item.First);
						item.Current -= amount;
						item.First += amount;
					}
				}
			}
		}

		/// <summary>
		/// First sums each master's detail totals and removes every detail row of any master whose
		/// rows net to exactly zero. For example, +100 under one provider and -100 under another
		/// both go. Then it removes single rows with a zero total and, depending on RunUsing, rows
		/// with a negative or positive balance.
		/// </summary>
		private void RemoveZeroes()
		{
			Dictionary<int, decimal> totals = new Dictionary<int, decimal>();
			for (int i = 0; i < _list.Count; i++)
			{
				AgedDebtorItem item = (AgedDebtorItem)_list[i];
				if (item.LineType == AgedDebtorsLineType.Details)
				{
					if (totals.ContainsKey(item.MasterId))
					{
						totals[item.MasterId] += item.Total;
					}
					else
					{
						totals.Add(item.MasterId, item.Total);
					}
				}
			}

			foreach (KeyValuePair<int, decimal> total in totals)
			{
				if (total.Value == 0m)
				{
					for (int i = _list.Count - 1; i >= 0; i--)
					{
						AgedDebtorItem item = (AgedDebtorItem)_list[i];
						if (item.LineType == AgedDebtorsLineType.Details)
						{
							if (item.MasterId == total.Key)
							{
								_list.RemoveAt(i);
							}
						}
					}
				}
			}

			for (int i = _list.Count - 1; i >= 0; i--)
			{
				AgedDebtorItem item = (AgedDebtorItem)_list[i];
				if (item.LineType == AgedDebtorsLineType.Details)
				{
					if (item.Total == 0m)
					{
						_list.RemoveAt(i);
					}

					// A zero-total row was removed just above, and neither sign test below can
					// match it, so no index is removed twice.
					if (_runUsing == AgedDebtorsRunUsing.DebtorsOnly)
					{
						if (item.Total < 0m)
						{
							_list.RemoveAt(i);
						}
					}
					else if (_runUsing == AgedDebtorsRunUsing.CreditorsOnly)
					{
						if (item.Total > 0m)
						{
							_list.RemoveAt(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// For a single-bucket filter, every other bucket is zeroed and the row is dropped if the
		/// chosen bucket is zero. For example, with the Second filter, a row with only First and
		/// Third amounts is removed. With All, rows pass unchanged.
		/// </summary>
		private void ApplyDebtAgeFilters()
		{
			for (int i = _list.Count - 1; i >= 0; i--)
			{
				AgedDebtorItem item = (AgedDebtorItem)_list[i];
				if (item.LineType == AgedDebtorsLineType.Details)
				{
					if (_debtAgeFilters != AgedDebtorsDebtAgeFilters.All)
					{
						if (_debtAgeFilters != AgedDebtorsDebtAgeFilters.Current) item.Current = 0m;
						if (_debtAgeFilters != AgedDebtorsDebtAgeFilters.First) item.First = 0m;
						if (_debtAgeFilters != AgedDebtorsDebtAgeFilters.Second) item.Second = 0m;
						if (_debtAgeFilters != AgedDebtorsDebtAgeFilters.Third) item.Third = 0m;
					}

					if (
						(_debtAgeFilters != AgedDebtorsDebtAgeFilters.All) &&
						!((_debtAgeFilters == AgedDebtorsDebtAgeFilters.Current) && (item.Current != 0m)) &&
						!((_debtAgeFilters == AgedDebtorsDebtAgeFilters.First) && (item.First != 0m)) &&
						!((_debtAgeFilters == AgedDebtorsDebtAgeFilters.Second) && (item.Second != 0m)) &&
						!((_debtAgeFilters == AgedDebtorsDebtAgeFilters.Third) && (item.Third != 0m))
						)
					{
						_list.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Orders by Split1, then Split2, then line type, so each split block's heading, detail,
		/// subtotal and spacer rows sit in the order of the line type values. Only detail rows go
		/// on to the chosen column and the tie-breakers, and the direction flag reverses just that
		/// part.
		/// </summary>
		public override void Sort()
		{
			_list.Sort(
				(x, y) =>
				{
					AgedDebtorItem x2 = (AgedDebtorItem)x;
					AgedDebtorItem y2 = (AgedDebtorItem)y;

					int compare = x2.Split1.CompareTo(y2.Split1);
					if (compare == 0)
					{
						compare = x2.Split2.CompareTo(y2.Split2);
						if (compare == 0)
						{
							compare = x2.LineType.CompareTo(y2.LineType);
							if (compare == 0)
							{
								// Non-detail rows with the same splits and line type compare as
								// equal, so their relative order is not fixed by this comparison.
								if (x2.LineType == AgedDebtorsLineType.Details)
								{
									switch (_sortBy)
									{
										case AgedDebtorsSortBy.Provider:
											// A missing provider or revenue account sorts as an
											// empty name.
											compare = SortProviderName(x2.ProviderId).CompareTo(SortProviderName(y2.ProviderId));
											break;
										case AgedDebtorsSortBy.Location:
											compare = x2.Location.CompareTo(y2.Location);
											break;
										case AgedDebtorsSortBy.Revenue:
											compare = (RevenueAccounts.All.FindById(x2.RevenueId)?.Name ?? "").CompareTo(RevenueAccounts.All.FindById(y2.RevenueId)?.Name ?? "");
											break;
										case AgedDebtorsSortBy.Current:
											compare = x2.Current.CompareTo(y2.Current);
											break;
										case AgedDebtorsSortBy.Debtor:
											compare = x2.Debtor.CompareTo(y2.Debtor);
											break;
										case AgedDebtorsSortBy.First:
											compare = x2.First.CompareTo(y2.First);
											break;
										case AgedDebtorsSortBy.Second:
											compare = x2.Second.CompareTo(y2.Second);
											break;
										case AgedDebtorsSortBy.Third:
											compare = x2.Third.CompareTo(y2.Third);
											break;
										case AgedDebtorsSortBy.Total:
											compare = x2.Total.CompareTo(y2.Total);
											break;
										default:
											compare = 0;
											break;
									}
									if (compare == 0)
									{
										// .Date drops the time of day. After Group sets dates to
										// zero, this tie-breaker has no effect.
										compare = x2.Date.Date.Ticks.CompareTo(y2.Date.Date.Ticks);
									}
									if (compare == 0)
									{
										compare = x2.Debtor.CompareTo(y2.Debtor);
									}
									if (compare == 0)
									{
										compare = (x2.ItemCode ?? "").CompareTo(y2.ItemCode ?? "");
									}
									if (compare == 0)
									{
										compare = x2.TransactId.CompareTo(y2.TransactId);
									}
									if (compare == 0)
									{
										// Last tie-breaker on the row ID, which keeps the order of
										// detail rows deterministic when every other field ties.
										compare = x2.Id.Value.CompareTo(y2.Id.Value);
									}
									if (_sortDirection == AgedDebtorsSortDirection.Descending) compare = -compare;
								}
							}
						}
					}

					return compare;
				}
				);
		}

		public override string[] ColumnNames(int columnMode)
		{
			// Returns twelve entries to match the twelve widths below.
			return new string[12];
		}

		public override int[] ColumnWidths(int columnMode)
		{
			return new int[12] { 200, 100, 100, 100, 200, 160, 160, 100, 100, 100, 100, 100 };
		}

		public override bool ColumnAlignRight(int colIndex)
		{
			// Indexes 7 to 11, the last five of the twelve columns, are right-aligned.
			return colIndex > 6;
		}

		public override Colour GetBackColour(int i, int j)
		{
			// Rows with an even j get a light grey background, giving alternating row shading.
			if ((j % 2) == 0) return Colour.FromArgb(240, 240, 240);
			return Colour.FromArgb(255, 255, 255);
		}
	}
}
