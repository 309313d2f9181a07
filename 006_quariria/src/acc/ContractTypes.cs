/*
 * Keeps an in-memory list of active contract types read from the r_contrtyp table and exposes it
 * to list views through DataList overrides. All hands out one shared instance, loading it on first
 * use and reloading it when the base reports Expired. Load updates existing items in place by id,
 * adds new ones and drops those the query no longer returns.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using quariria.model;
using lanvevel;

namespace quariria.acc
{
	public class ContractTypes : DataList
	{
		private static ContractTypes _all;
		public static ContractTypes All {
			get {
				if (_all == null) {
					_all = new(null);
					_all.Load();
				} else if (_all.Expired) {
					_all.Load();
				}
				return _all;
			}
		}

		public ContractTypes(DataItem owner) : base(owner) { }

		/// <summary>
		/// Every row read flags its item, and items left unflagged after the query are removed.
		/// Rows deleted or given a non-zero status therefore disappear, while surviving objects
		/// keep their identity.
		/// </summary>
		public void Load()
		{
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			ResetFlagged();

			"select * from [dbo].[r_contrtyp] where [status] = 0".with("", (IDataReader r) => {
				//ContractTypeId
				ContractType ctype = FindById(r.to<int?>("contrtypID"));
				if (ctype == null) {
					ctype = Add(r.to<int?>("contrtypID"), r.to<string>("contclass"));
				}
				ctype.Subsidiser = r.to<string>("subsidiser") ?? "";
				ctype.Ctype = r.to<string>("conttype") ?? "";
				ctype.ContractClass = r.to<string>("contclass") ?? "";
				ctype.Flagged = true;
			});
			// Walks backwards so RemoveAt does not shift items not yet visited; the id index is
			// pruned in step with the list.
			for (int i = List.Count - 1; i >= 0; i--) {
				if (!List[i].Flagged) {
					IdHash.Remove(List[i].Id);
					List.RemoveAt(i);
				}
			}
			Sort();
			DoEndUpdate();
		}

		public ContractType Add(int? id, string name)
		{
			return Add<ContractType>(id, name);
		}

		public ContractType FindById(int? id)
		{
			return FindById<ContractType>(id);
		}

		public ContractType FindByName(string name)
		{
			return FindByName<ContractType>(name);
		}

		public override string AvailableFilterTypes()
		{
			return "Status:Active;";
		}

		public override string AvailableTextFilterTypes()
		{
			return "Contract Class";
		}

		/// <summary>
		/// Builds a new, ownerless list rather than filtering in place. "Status" matches only with
		/// "Active" and keeps items whose Status is 0. "Contract Class" applies the regex from
		/// MatchesRegex to ContractClass, and any other type gives an empty list.
		/// </summary>
		public override DataList Filter(string type, string match)
		{
			Regex regex = MatchesRegex(match);

			ContractTypes filteredList = new(null);

			foreach (ContractType ctype in List) {
				bool match2Filter = false;
				if (type == "Status") {
					if (match == "Active") {
						match2Filter = ctype.Status == 0;
					}
				} else if (type == "Contract Class") {
					match2Filter = regex.IsMatch(ctype.ContractClass);
				}

				if (match2Filter) {
					filteredList.List.Add(ctype);
					filteredList.IdHash.Add(ctype.Id, ctype);
				}
			}

			return filteredList;
		}

		public override bool DisplayNewButton()
		{
			return false;
		}

		/// <summary>
		/// Column order matches ContractType.ToStringArray, and the widths below follow the same
		/// order.
		/// </summary>
		public override string[] ColumnNames(int columnMode)
		{
			return new string[] { "Subsidiser", "Type", "Contract Class" };
		}

		public override int[] ColumnWidths(int columnMode)
		{
			return new int[] { 40, 40, 200 };
		}
	}

	public class ContractType : DataItem
	{
		string _subsidiser;
		//can't use type, since it's a C# keyword
		string _cType;
		string _contractClass;

		/// <summary>
		/// Each setter raises DoDataChanged only when the value really changes, so a reload that
		/// writes identical values stays quiet.
		/// </summary>
		public string Subsidiser {
			get { return _subsidiser; }
			set {
				if (value != _subsidiser) {
					_subsidiser = value;
					DoDataChanged();
				}
			}
		}

		public string Ctype {
			get { return _cType; }
			set {
				if (value != _cType) {
					_cType = value;
					DoDataChanged();
				}
			}
		}

		public string ContractClass {
			get { return _contractClass; }
			set {
				if (value != _contractClass) {
					_contractClass = value;
					DoDataChanged();
				}
			}
		}

		public override string ToString()
		{
			return _contractClass.ToString();
		}

		public override string[] ToStringArray(int columnMode)
		{
			return new string[] {
				_subsidiser,
				_cType,
				_contractClass
			};
		}
	}
}
