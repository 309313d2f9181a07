/*
 * Records and reads an audit trail of one provider's drug-interaction settings. The constructor
 * snapshots AutoInteractions, Interactions and InteractionMonths as strings. After the caller
 * applies edits to the same Provider object, ChangesCheck compares the live values with that
 * snapshot. On any difference, LogWrite inserts a readable description of the new settings into
 * u_provinteractLog. LogRead returns those entries newest first; when there are none, it describes
 * the provider's stored row and marks it as the initial settings.
 */
using System;
using System.Text;

using lanvevel;

namespace quariria.setup
{
	public class ProviderInteractLog
	{
		/// <summary>
		/// Values captured at construction, kept as strings so that one inequality test per setting
		/// detects a change.
		/// </summary>
		private string _autoInteractions = "";
		private string _interactions = "";
		private string _interactionMonths = "";

		private Provider _providerCurent = null;

		/// <summary>
		/// Must run before the provider is edited, because the snapshot taken here is the baseline
		/// that ChangesCheck compares against.
		/// </summary>
		public ProviderInteractLog(Provider providerCurent)
		{
			_providerCurent = providerCurent;
			_autoInteractions = _providerCurent.AutoInteractions.ToString();
			_interactions = _providerCurent.Interactions.ToString();
			_interactionMonths = _providerCurent.InteractionMonths.ToString();
		}

		public void ChangesCheck()
		{
			// A difference in any one of the three settings is enough to write a single entry that
			// describes all three current values.
			if( _autoInteractions != _providerCurent.AutoInteractions.ToString() ||
				_interactions != _providerCurent.Interactions.ToString() ||
				_interactionMonths != _providerCurent.InteractionMonths.ToString() )
			{
				LogWrite();
			}
		}

		private void LogWrite()
		{
			StringBuilder changesLog = new StringBuilder();
			// The header line uses the client clock and the connected user name in upper case,
			// while the row's created column takes the server's getdate().
			changesLog.Append( "date: " ).Append( System.DateTime.Now.ToString() ).Append( "  by user: " ).Append( DatabaseConnector.UserName.ToUpper() ).Append( "  for provider: " ).Append( _providerCurent.Name ).Append( System.Environment.NewLine );
			// Maps 2 and 1 to their labels; every other value, including 0, reads as showing no
			// interactions.
			changesLog.Append( "Interactions: " ).Append( _providerCurent.AutoInteractions == 2 ? "Show All Interactions" : (_providerCurent.AutoInteractions == 1 ? "Only show interactions when an action is required" : "Show no interactions") ).Append( System.Environment.NewLine );
			// For example, Interactions 3 with InteractionMonths 6 gives "Drugs prescribed within
			// the last 6 months"; values outside 1 to 3 give "No selection".
			changesLog.Append( "Interaction Medications: " ).Append( _providerCurent.Interactions == 1 ? "All medications" : (_providerCurent.Interactions == 2 ? "Regular medications only" : (_providerCurent.Interactions == 3 ? "Drugs prescribed within the last " + _providerCurent.InteractionMonths + " months" : "No selection")) ).Append( System.Environment.NewLine );

			DatabaseExtensions.with(@"
                    insert into dbo.u_provinteractLog
                    (
                         [created], [creator], [fk_provider_providerID], [changes]
                    )
                    values
                    (
                        getdate(), @username, @fk_provider_providerID, @changes
                    );
                ", @"
                        @username varchar(max), @fk_provider_providerid int, @changes varchar(max)
                    ", DatabaseConnector.UserName, _providerCurent.Id, changesLog.ToString() );
		}

		public StringBuilder LogRead()
		{
			string	changes;
			StringBuilder	changesLog = new StringBuilder();
			System.DateTime	created;
			string	creator;
			byte	noautoint;
			byte	interact;
			System.Int16	intmonths;
			DatabaseExtensions.with(@"
	            select
		            [changes]
	            from  
		            dbo.u_ProvInteractlog
                where
                    [fk_provider_providerID] = @id
             order by
                   [created] DESC
            ", "@id int", ( System.Data.IDataReader r ) => {
				// A null changes value becomes empty, and each entry is followed by a blank line
				// to separate it from the next.
				changes = r.to<string>( "changes" ) ?? "";
				changesLog.AppendLine( changes );
				changesLog.AppendLine( "" );
			}, _providerCurent.Id );

			// An empty builder means no log rows exist for this provider, so the settings stored
			// on an active (status 0) u_Provider row are described instead, with the same labels
			// as LogWrite.
			if( changesLog.Length == 0 )
			{
				DatabaseExtensions.with(@"
	            select
                    [created],  
		            [creator],
		            [noautoint],
                    [interact],
                    [intmonths]
	            from  
		            dbo.u_Provider
                where
                    [status] = 0 and [providerID] = @id", "@id int", ( System.Data.IDataReader r ) => {
					created = r.to<System.DateTime>( "created" );
					creator = r.to<string>( "creator" ) ?? "";
					noautoint = r.to<byte>( "noautoint" );
					interact = r.to<byte>( "interact" );
					intmonths = r.to<System.Int16>( "intmonths" );

					changesLog.Append( "date: " ).Append( created.ToString() ).Append( "  by user: " ).Append( creator ).Append( "  for provider: " ).Append( _providerCurent.Name ).Append( System.Environment.NewLine );
					changesLog.Append( "Interactions: " ).Append( noautoint == 2 ? "Show All Interactions" : (noautoint == 1 ? "Only show interactions when an action is required" : "Show no interactions") ).Append( System.Environment.NewLine );
					changesLog.Append( "Interaction Medications: " ).Append( interact == 1 ? "All medications" : (interact == 2 ? "Regular medications only" : (interact == 3 ? "Drugs prescribed within the last " + intmonths + " months" : "No selection")) ).Append( System.Environment.NewLine );
					changesLog.AppendLine( "These are the initial settings." );
				}, _providerCurent.Id );
			}
			return changesLog;
		}
	}
}
