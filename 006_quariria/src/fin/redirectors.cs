using System;
using quariria.model;
using lanvevel;

namespace quariria.fin
{
	/// <summary>
	/// The account holders (u_master.[actholder] = 1) that charges can be redirected to, for the
	/// financial summary's redirector filter. Organisations show their name, people "surname,
	/// first names".
	/// </summary>
	public class Redirectors : DataList
	{
		private static Redirectors _all;

		public static Redirectors All
		{
			get
			{
				if (_all == null)
				{
					_all = new Redirectors(null);
					_all.Load();
				}
				else if (_all.Expired) _all.Load();
				return _all;
			}
		}

		public Redirectors(DataItem owner) : base(owner)
		{
		}

		public override void Refresh()
		{
			base.Refresh();
			Load();
		}

		public override void Load()
		{
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			Clear();
			"select [masterid], [type], [surname], [firstnames], [name], [status] from dbo.u_master where [actholder] = 1".with("", r =>
			{
				var item = Add<DataItem>(r.to<int>("masterid"), r.to<string>("type") == "O" ? r.to<string>("name") ?? "" : r.to<string>("surname") + ", " + r.to<string>("firstnames"));
				item.Status = r.to<byte>("status");
				item.Dirty = false;
			});
			Sort();
			DoEndUpdate();
		}
	}
}
