/*
 * Holds one set of financial and statement settings read from the u_aoption table and writes them
 * back in a single update. The constructor runs the query and copies each column into a backing
 * field, expanding the f6f8opt string into separate flags. SaveFinancialOptions packs those flags
 * back into the same string and sends every field as a parameter. The static IsEasyclaimStarted
 * keeps its own cached answer from the hicollive column; it is queried lazily and refreshed by
 * each save. Several properties are named differently from their columns, so the constructor and
 * the save show the mapping.
 */
using System;
using System.Linq;
using lanvevel;
using quariria.model;

namespace quariria.setup
{
    public class FinancialOptions
    {
        /// <summary>
        /// The settings load at construction time, and each new instance runs the query again, so a
        /// fresh object reflects the table as it is now.
        /// </summary>
        public FinancialOptions()
        {
            // The lambda below sets fields through f and runs once per returned row. With several
            // rows the last one wins; with none, every field keeps its initializer value (for
            // example StatOdtype stays 1).
            FinancialOptions f = this;

            DatabaseExtensions.with("select * from u_aoption", "", r =>
            {
                // DiscountRound and DiscountRoundTo are read as raw bytes and are not interpreted
                // anywhere in this class.
                f._discountRound = DatabaseExtensions.to<byte>("discountround", r);
                f._discountRoundTo = DatabaseExtensions.to<byte>("discountroundto", r);
                f._gst = DatabaseExtensions.to<string>("gst", r);
                f._gstPercent = DatabaseExtensions.to<decimal>("gstpercent", r);
                f._gstM = DatabaseExtensions.to<string>("gstm", r);
                f._gstPercentM = DatabaseExtensions.to<decimal>("gstpercentm", r);
                f._gstP = DatabaseExtensions.to<string>("gstp", r);
                f._gstPercentP = DatabaseExtensions.to<decimal>("gstpercentp", r);
                // f6f8opt is a positional flag string in which a '1' at an index turns that option
                // on. Index 4 is not read, and the save writes a space there. A null string leaves
                // all of these flags at their defaults.
                var opt = DatabaseExtensions.to<string>("f6f8opt", r);
                if (opt != null)
                {
                    // Each flag checks the length first, so a short string leaves the missing
                    // positions false. For example, "1100 0100011" sets ShowItems, ShowJournal,
                    // ShowRefundsAsOwing and AlertCreditOnHold true and ShowRefundReason to 1,
                    // with the rest false.
                    f._showItems = opt.Length > 0 && opt[0] == '1';
                    f._showJournal = opt.Length > 1 && opt[1] == '1';
                    f._showPaymentItems = opt.Length > 2 && opt[2] == '1';
                    f._expandLastTransaction = opt.Length > 3 && opt[3] == '1';
                    f._showOwing = opt.Length > 5 && opt[5] == '1';
                    f._showRefundsAsOwing = opt.Length > 6 && opt[6] == '1';
                    f._showTagged = opt.Length > 7 && opt[7] == '1';
                    f._showDeleted = opt.Length > 8 && opt[8] == '1';
                    f._showQuotes = opt.Length > 9 && opt[9] == '1';
                    // ShowRefundReason is a byte, so the flag becomes 1 or 0 here; any character
                    // other than '1' reads as 0.
                    f._showRefundReason = (byte)(opt.Length > 10 && opt[10] == '1' ? 1 : 0);
                    f._alertCreditOnHold = opt.Length > 11 && opt[11] == '1';
                }
                // A null hicollive leaves Hicollive null, and after a save it makes
                // IsEasyclaimStarted false.
                f._hicollive = DatabaseExtensions.to<DateTime?>("hicollive", r);
                f._hiclocid = DatabaseExtensions.to<int?>("fk_mclid_hiclocid", r);
                f._eftposterminalid = DatabaseExtensions.to<int?>("fk_eftposterminal_eftposterminalid", r);
                f._billagent = DatabaseExtensions.to<string>("billagent", r);
                f._eqptno = DatabaseExtensions.to<string>("eqptno", r);
                f._scpno = DatabaseExtensions.to<string>("scpno", r);
                // From here on several properties differ from their columns. invnomain feeds
                // ShowInvoiceItems, hidecode feeds ShowItemCode and showcons feeds ShowPayments.
                // Below, statactday feeds IsActivityInLast, statoddebt feeds
                // AndOutstandingIsCurrent and statprtday feeds PrintedInLast.
                f._showInvoiceItems = DatabaseExtensions.to<byte>("invnomain", r);
                f._showItemCode = DatabaseExtensions.to<byte>("hidecode", r);
                f._showPayments = DatabaseExtensions.to<byte>("showcons", r);
                f._multiprov = DatabaseExtensions.to<byte>("multiprov", r);
                f._statpaydat = DatabaseExtensions.to<byte>("statpaydat", r);
                f._statseprev = DatabaseExtensions.to<byte>("statseprev", r);
                f._initialItemid = DatabaseExtensions.to<int?>("fk_statisfee_itemid", r);
                // This is read as int?, matching OverdueItemid, so a null column here gives a
                // null property.
                f._overdueItemid = DatabaseExtensions.to<int?>("fk_statodfee_itemid", r);
                f._statIndividual = DatabaseExtensions.to<byte>("statindiv", r);
                f._statAddfee = DatabaseExtensions.to<byte>("stataddfee", r);
                f._providerid = DatabaseExtensions.to<int?>("fk_statprov_providerid", r);
                f._revenueid = DatabaseExtensions.to<int?>("fk_statrev_revenueid", r);
                f._collection = DatabaseExtensions.to<string>("collect", r);
                f._msgc = DatabaseExtensions.to<string>("statmsgc", r);
                f._msg1 = DatabaseExtensions.to<string>("statmsg1", r);
                f._msg2 = DatabaseExtensions.to<string>("statmsg2", r);
                f._msg3 = DatabaseExtensions.to<string>("statmsg3", r);
                // The three overdue counts are shorts, and statodtype chooses their unit in
                // OverdueDescription.
                f._stat1odue = DatabaseExtensions.to<short>("stat1odue", r);
                f._stat2odue = DatabaseExtensions.to<short>("stat2odue", r);
                f._stat3odue = DatabaseExtensions.to<short>("stat3odue", r);
                f._statOdtype = DatabaseExtensions.to<byte>("statodtype", r);
                f._isActivityInLast = DatabaseExtensions.to<int>("statactday", r);
                f._andOutstandingIsCurrent = DatabaseExtensions.to<byte>("statoddebt", r);
                f._printedInLast = DatabaseExtensions.to<int>("statprtday", r);
                f._statOweamt = DatabaseExtensions.to<decimal>("statoweamt", r);
                f._statCrdamt = DatabaseExtensions.to<decimal>("statcrdamt", r);
                // A null column becomes an empty string before the Trim, so the Trim cannot fail,
                // and the result goes through SecureData.DecryptString. SaveFinancialOptions
                // applies SecureData.EncryptString again before writing.
                f._xeroKey = SecureData.DecryptString((DatabaseExtensions.to<string>("xerokey", r) ?? "").Trim());
                f._xeroPassword = SecureData.DecryptString((DatabaseExtensions.to<string>("xeropass", r) ?? "").Trim());
                // The column is a byte, and only the value 1 counts as approved. The save writes
                // the flag back as "1" or "0".
                f._xeroApproved = DatabaseExtensions.to<byte>("xeroapproved", r) == 1;
                // The xeroexclquotes column is kept as the raw byte in XeroLogOnly.
                f._xeroLogOnly = DatabaseExtensions.to<byte>("xeroexclquotes", r);
                f.XeroClientId = SecureData.DecryptString((DatabaseExtensions.to<string>("xeroclientid", r) ?? "").Trim());
                f.XeroMyAppsUrl = DatabaseExtensions.to<string>("xeromyappsurl", r);
                f.XeroRedirectUrl = DatabaseExtensions.to<string>("xeroredirecturl", r);
                // A null folder is stored as an empty string, matching the field's initializer.
                f._exportFolder = DatabaseExtensions.to<string>("gasexportfolder", r)??"";
            });
        }

        /// <summary>
        /// A static cache shared by all instances. Null means not yet read, and the getter queries
        /// the table only while it is null.
        /// </summary>
        private static bool? _isEasyclaimStarted = null;

        public static bool? IsEasyclaimStarted
        {
            get
            {
                if (_isEasyclaimStarted == null)
                {
                    // The result is true when hicollive holds a date and false when it is null. If
                    // the query returns no rows, the cache stays null, so the getter returns null
                    // and queries again on the next read.
                    DatabaseExtensions.with("select hicollive from dbo.u_aoption", "", r => { _isEasyclaimStarted = DatabaseExtensions.to<DateTime?>("hicollive", r) != null; });
                }
                return _isEasyclaimStarted;
            }
            // Setting null forces the next read to query again. SaveFinancialOptions sets the
            // cache directly from the saved hicollive value instead.
            set { _isEasyclaimStarted = value; }
        }

        private byte _discountRound = 0;
        public byte DiscountRound
        {
            get { return _discountRound; }
            set { _discountRound = value; }
        }

        private byte _discountRoundTo = 0;
        public byte DiscountRoundTo
        {
            get { return _discountRoundTo; }
            set { _discountRoundTo = value; }
        }

        private string _gst;
        /// <summary>
        /// This setter and those below assign only when the value differs. They have no other side
        /// effect, so the result is the same as a plain assignment.
        /// </summary>
        public string GST
        {
            get { return _gst; }
            set
            {
                if (value != _gst)
                {
                    _gst = value;
                }
            }
        }

        /// <summary>
        /// The save sends this as decimal(6,2), so the database keeps two decimal places and at
        /// most four digits before the point. GSTPercentM and GSTPercentP are sent the same way.
        /// </summary>
        private decimal _gstPercent;
        public decimal GSTPercent
        {
            get { return _gstPercent; }
            set
            {
                if (value != _gstPercent)
                {
                    _gstPercent = value;
                }
            }
        }


        private string _gstM;
        public string GSTM
        {
            get { return _gstM; }
            set
            {
                if (value != _gstM)
                {
                    _gstM = value;
                }
            }
        }

        private decimal _gstPercentM;
        public decimal GSTPercentM
        {
            get { return _gstPercentM; }
            set
            {
                if (value != _gstPercentM)
                {
                    _gstPercentM = value;
                }
            }
        }

        private string _gstP;
        public string GSTP
        {
            get { return _gstP; }
            set
            {
                if (value != _gstP)
                {
                    _gstP = value;
                }
            }
        }

        private decimal _gstPercentP;
        public decimal GSTPercentP
        {
            get { return _gstPercentP; }
            set
            {
                if (value != _gstPercentP)
                {
                    _gstPercentP = value;
                }
            }
        }

        /// <summary>
        /// This and the following bool properties down to ShowDeleted, plus ShowRefundReason, are
        /// stored together in the f6f8opt string rather than in their own columns.
        /// </summary>
        private bool _showItems;
        public bool ShowItems
        {
            get { return _showItems; }
            set { _showItems = value; }
        }

        private bool _showJournal;
        public bool ShowJournal
        {
            get { return _showJournal; }
            set { _showJournal = value; }
        }

        private bool _showPaymentItems;
        public bool ShowPaymentItems
        {
            get { return _showPaymentItems; }
            set { _showPaymentItems = value; }
        }

        private bool _expandLastTransaction;

        public bool ExpandLastTransaction
        {
            get { return _expandLastTransaction; }
            set { _expandLastTransaction = value; }
        }

        private bool _showQuotes;

        public bool ShowQuotes
        {
            get { return _showQuotes; }
            set { _showQuotes = value; }
        }

        private bool _alertCreditOnHold;

        public bool AlertCreditOnHold
        {
            get { return _alertCreditOnHold; }
            set { _alertCreditOnHold = value; }
        }

        private bool _showOwing;

        public bool ShowOwing
        {
            get { return _showOwing; }
            set { _showOwing = value; }
        }

        private bool _showRefundsAsOwing;

        public bool ShowRefundsAsOwing
        {
            get { return _showRefundsAsOwing; }
            set { _showRefundsAsOwing = value; }
        }


        private bool _showTagged;

        public bool ShowTagged
        {
            get { return _showTagged; }
            set { _showTagged = value; }
        }

        private bool _showDeleted;

        public bool ShowDeleted
        {
            get { return _showDeleted; }
            set { _showDeleted = value; }
        }

        /// <summary>
        /// A non-null Hicollive is what makes IsEasyclaimStarted true after a save.
        /// </summary>
        private DateTime? _hicollive = null;
        public DateTime? Hicollive
        {
            get { return _hicollive; }
            set
            {
                if (value != _hicollive)
                {
                    _hicollive = value;
                }
            }
        }

        /// <summary>
        /// Backed by the fk_mclid_hiclocid column.
        /// </summary>
        private int? _hiclocid = null;
        public int? Hiclocid
        {
            get { return _hiclocid; }
            set
            {
                if (value != _hiclocid)
                {
                    _hiclocid = value;
                }
            }
        }

        /// <summary>
        /// Backed by fk_eftposterminal_eftposterminalid; the property name keeps its lower-case
        /// form as it stands.
        /// </summary>
        private int? _eftposterminalid = null;
        public int? eftposterminalid
        {
            get { return _eftposterminalid; }
            set
            {
                if (value != _eftposterminalid)
                {
                    _eftposterminalid = value;
                }
            }
        }

        /// <summary>
        /// Billagent, Eqptno and Scpno are saved as varchar(max). Unlike ExportFolder, they are not
        /// coalesced to an empty string when read.
        /// </summary>
        private string _billagent = "";
        public string Billagent
        {
            get { return _billagent; }
            set
            {
                if (value != _billagent)
                {
                    _billagent = value;
                }
            }
        }

        private string _eqptno = "";
        public string Eqptno
        {
            get { return _eqptno; }
            set
            {
                if (value != _eqptno)
                {
                    _eqptno = value;
                }
            }
        }

        private string _scpno = "";
        public string Scpno
        {
            get { return _scpno; }
            set
            {
                if (value != _scpno)
                {
                    _scpno = value;
                }
            }
        }

        /// <summary>
        /// Like the other byte settings below, this is stored as tinyint and kept as the raw number
        /// rather than as a bool.
        /// </summary>
        private byte _showInvoiceItems = 0;
        public byte ShowInvoiceItems
        {
            get { return _showInvoiceItems; }
            set
            {
                if (value != _showInvoiceItems)
                {
                    _showInvoiceItems = value;
                }
            }
        }

        private byte _showItemCode = 0;
        public byte ShowItemCode
        {
            get { return _showItemCode; }
            set
            {
                if (value != _showItemCode)
                {
                    _showItemCode = value;
                }
            }
        }

        private byte _showPayments = 0;
        public byte ShowPayments
        {
            get { return _showPayments; }
            set
            {
                if (value != _showPayments)
                {
                    _showPayments = value;
                }
            }                        
        }

        private byte _multiprov = 0;
        public byte Multiprov
        {
            get { return _multiprov; }
            set
            {
                if (value != _multiprov)
                {
                    _multiprov = value;
                }
            }
        }

        /// <summary>
        /// Kept as a byte but round-tripped through one character of f6f8opt, where the constructor
        /// only produces 0 or 1.
        /// </summary>
        private byte _showRefundReason = 0;
        public byte ShowRefundReason
        {
            get { return _showRefundReason; }
            set
            {
                if (value != _showRefundReason)
                {
                    _showRefundReason = value;
                }
            }
        }

        private byte _statpaydat = 0;
        public byte Statpaydat
        {
            get { return _statpaydat; }
            set
            {
                if (value != _statpaydat)
                {
                    _statpaydat = value;
                }
            }
        }

        private byte _statseprev = 0;
        public byte Statseprev
        {
            get { return _statseprev; }
            set
            {
                if (value != _statseprev)
                {
                    _statseprev = value;
                }
            }
        }

        /// <summary>
        /// Read from and saved to the fk_statisfee_itemid column.
        /// </summary>
        private int? _initialItemid = null;
        public int? InitialItemid
        {
            get { return _initialItemid; }
            set
            {
                if (value != _initialItemid)
                {
                    _initialItemid = value;
                }
            }
        }

        /// <summary>
        /// The nullable type allows null to be set, and the constructor assigns null here when
        /// the column is null.
        /// </summary>
        private int? _overdueItemid = null;
        public int? OverdueItemid
        {
            get { return _overdueItemid; }
            set
            {
                if (value != _overdueItemid)
                {
                    _overdueItemid = value;
                }
            }
        }

        /// <summary>
        /// StatIndividual and StatAddfee come from the statindiv and stataddfee columns.
        /// </summary>
        private byte _statIndividual = 0;
        public byte StatIndividual
        {
            get { return _statIndividual; }
            set
            {
                if (value != _statIndividual)
                {
                    _statIndividual = value;
                }
            }
        }

        private byte _statAddfee = 0;
        public byte StatAddfee
        {
            get { return _statAddfee; }
            set
            {
                if (value != _statAddfee)
                {
                    _statAddfee = value;
                }
            }
        }

        /// <summary>
        /// Providerid and Revenueid hold the fk_statprov_providerid and fk_statrev_revenueid
        /// values. They are nullable, so an empty column keeps them null.
        /// </summary>
        private int? _providerid = null;
        public int? Providerid
        {
            get { return _providerid; }
            set
            {
                if (value != _providerid)
                {
                    _providerid = value;
                }
            }
        }

        private int? _revenueid = null;
        public int? Revenueid
        {
            get { return _revenueid; }
            set
            {
                if (value != _revenueid)
                {
                    _revenueid = value;
                }
            }
        }

        private string _collection = "";
        public string Collection
        {
            get { return _collection; }
            set
            {
                if (value != _collection)
                {
                    _collection = value;
                }
            }
        }

        /// <summary>
        /// Msgc and Msg1 to Msg3 map to the statmsgc and statmsg1 to statmsg3 columns.
        /// </summary>
        private string _msgc = "";
        public string Msgc
        {
            get { return _msgc; }
            set
            {
                if (value != _msgc)
                {
                    _msgc = value;
                }
            }
        }

        private string _msg1 = "";
        public string Msg1
        {
            get { return _msg1; }
            set
            {
                if (value != _msg1)
                {
                    _msg1 = value;
                }
            }
        }

        private string _msg2 = "";
        public string Msg2
        {
            get { return _msg2; }
            set
            {
                if (value != _msg2)
                {
                    _msg2 = value;
                }
            }
        }

        private string _msg3 = "";
        public string Msg3
        {
            get { return _msg3; }
            set
            {
                if (value != _msg3)
                {
                    _msg3 = value;
                }
            }
        }

        /// <summary>
        /// Stat1odue to Stat3odue are the three counts that OverdueDescription picks from;
        /// StatOdtype decides whether they read as months or days.
        /// </summary>
        private short _stat1odue = 0;
        public short Stat1odue
        {
            get { return _stat1odue; }
            set
            {
                if (value != _stat1odue)
                {
                    _stat1odue = value;
                }
            }
        }

        private short _stat2odue = 0;
        public short Stat2odue
        {
            get { return _stat2odue; }
            set
            {
                if (value != _stat2odue)
                {
                    _stat2odue = value;
                }
            }
        }

        private short _stat3odue = 0;
        public short Stat3odue
        {
            get { return _stat3odue; }
            set
            {
                if (value != _stat3odue)
                {
                    _stat3odue = value;
                }
            }
        }

        /// <summary>
        /// Starts at 1, so without a loaded row OverdueDescription reports months; any other value
        /// gives days.
        /// </summary>
        private byte _statOdtype = 1;
        public byte StatOdtype
        {
            get { return _statOdtype; }
            set
            {
                if (value != _statOdtype)
                {
                    _statOdtype = value;
                }
            }
        }

        /// <summary>
        /// Backed by the statactday column and saved as an int.
        /// </summary>
        private int _isActivityInLast = 0;
        public int IsActivityInLast
        {
            get { return _isActivityInLast; }
            set
            {
                if (value != _isActivityInLast)
                {
                    _isActivityInLast = value;
                }
            }
        }

        /// <summary>
        /// A byte from statoddebt, not a bool.
        /// </summary>
        private byte _andOutstandingIsCurrent = 0;
        public byte AndOutstandingIsCurrent
        {
            get { return _andOutstandingIsCurrent; }
            set
            {
                if (value != _andOutstandingIsCurrent)
                {
                    _andOutstandingIsCurrent = value;
                }
            }
        }

        /// <summary>
        /// Backed by the statprtday column and saved as an int.
        /// </summary>
        private int _printedInLast = 0;
        public int PrintedInLast
        {
            get { return _printedInLast; }
            set
            {
                if (value != _printedInLast)
                {
                    _printedInLast = value;
                }
            }
        }

        /// <summary>
        /// Saved as decimal(10,2), as is StatCrdamt.
        /// </summary>
        private decimal _statOweamt = 0.0M;
        public decimal StatOweamt
        {
            get { return _statOweamt; }
            set
            {
                if (value != _statOweamt)
                {
                    _statOweamt = value;
                }
            }
        }

        private decimal _statCrdamt = 0.00M;
        public decimal StatCrdamt
        {
            get { return _statCrdamt; }
            set
            {
                if (value != _statCrdamt)
                {
                    _statCrdamt = value;
                }
            }
        }

        /// <summary>
        /// Holds the string returned by SecureData.DecryptString; the save passes it through
        /// SecureData.EncryptString.
        /// </summary>
        private string _xeroKey = "";
        public string XeroKey
        {
            get { return _xeroKey; }
            set
            {
                if (value != _xeroKey)
                {
                    _xeroKey = value;
                }
            }
        }

        /// <summary>
        /// Handled the same way as XeroKey, using the xeropass column.
        /// </summary>
        private string _xeroPassword = "";
        public string XeroPassword
        {
            get { return _xeroPassword; }
            set
            {
                if (value != _xeroPassword)
                {
                    _xeroPassword = value;
                }
            }
        }

        /// <summary>
        /// Kept as a bool here although the column is a byte; the constructor and the save do the
        /// 1/0 conversion.
        /// </summary>
        private bool _xeroApproved = false;

        public bool XeroApproved
        {
            get { return _xeroApproved; }
            set
            {
                if (value != _xeroApproved)
                {
                    _xeroApproved = value;
                }
            }
        }

        /// <summary>
        /// Stored in the xeroexclquotes column.
        /// </summary>
        private byte _xeroLogOnly = 0;
        public byte XeroLogOnly
        {
            get { return _xeroLogOnly; }
            set
            {
                if (value != _xeroLogOnly)
                {
                    _xeroLogOnly = value;
                }
            }
        }

        /// <summary>
        /// XeroClientId goes through SecureData in the same way as XeroKey, while the two URL
        /// properties are read as plain strings.
        /// </summary>
        public string XeroClientId { get; set; }

        public string XeroRedirectUrl { get; set; }

        public string XeroMyAppsUrl { get; set; }

        /// <summary>
        /// Written to gasexportfolder, which the save declares as varchar(300).
        /// </summary>
        private string _exportFolder = "";

        public string ExportFolder
        {
            get { return _exportFolder;}
            set { if (value != _exportFolder) _exportFolder = value; }
        }


        /// <summary>
        /// Builds the f6f8opt string and writes every field in one update with no WHERE clause, so
        /// each row of u_aoption receives the same values.
        /// </summary>
        public void SaveFinancialOptions()
        {
            // The layout must mirror the constructor's indexes: four flags, a space at index 4,
            // five flags at 5 to 9, ShowRefundReason's digit at 10 and AlertCreditOnHold at 11.
            // That makes twelve characters for ShowRefundReason values 0 to 9.
            string showopts = "";
            showopts += _showItems ? "1" : "0";
            showopts += _showJournal ? "1" : "0";
            showopts += _showPaymentItems ? "1" : "0";
            showopts += _expandLastTransaction ? "1" : "0";
            showopts += " ";
            showopts += _showOwing ? "1" : "0";
            showopts += _showRefundsAsOwing ? "1" : "0";
            showopts += _showTagged ? "1" : "0";
            showopts += _showDeleted ? "1" : "0";
            showopts += _showQuotes ? "1" : "0";
            showopts += _showRefundReason.ToString();
            showopts += _alertCreditOnHold?"1":"0";

            // The values follow the same order as the parameter declarations in the second string.
            // Keeping the SET clause, the declarations and the values in step is what ties each
            // field to its column. The three secret fields are encrypted here, and XeroApproved is
            // sent as "1" or "0".
            DatabaseExtensions.with("update u_aoption set [discountround] = @discountround, [discountroundto] = @discountroundto, [gst] = @gst, [gstpercent] = @gstpercent, [gstm] = @gstm, [gstpercentm] = @gstpercentm, [gstp] = @gstp, [gstpercentp] = @gstpercentp, [f6f8opt] = @f6f8opt, [hicollive] = @hicollive, [fk_mclid_hiclocid] = @hiclocid, [fk_eftposterminal_eftposterminalid] = @eftposterminalid, [billagent] = @billagent, [eqptno] = @eqptno, [scpno] = @scpno, [invnomain] = @invnomain, [showcons] = @showcons, [multiprov] = @multiprov, [hidecode] = @hidecode, [statpaydat] = @statpaydat, [statseprev] = @statseprev, [fk_statisfee_itemid] = @statisfeeitemid, [fk_statodfee_itemid] = @statodfeeitemid, [statindiv] = @statindiv, [stataddfee] = @stataddfee, [fk_statprov_providerid] = @statprovproviderid, [fk_statrev_revenueid] = @statrevrevenueid, [collect] = @collect, [statmsgc] = @statmsgc, [statmsg1] = @statmsg1, [statmsg2] = @statmsg2, [statmsg3] = @statmsg3, [stat1odue] = @stat1odue, [stat2odue] = @stat2odue, [stat3odue] = @stat3odue,  [statodtype] = @statodtype,  [statactday] = @statactday,  [statoddebt] = @statoddebt, [statprtday] = @statprtday, [statoweamt] = @statoweamt, [statcrdamt] = @statcrdamt, [xerokey] = @xerokey, [xeropass] = @xeropass, [xeroapproved] = @xeroapproved, [xeroexclquotes] = @xeroexclquotes, [gasexportfolder] = @gasexportfolder, [xeroclientid] = @xeroclientid",
                "@discountround tinyint, @discountroundto tinyint, @gst varchar(max), @gstpercent decimal(6,2), @gstm varchar(max), @gstpercentm decimal(6,2), @gstp varchar(max), @gstpercentp decimal(6,2), @f6f8opt varchar(max), @hicollive datetime, @hiclocid int, @eftposterminalid int, @billagent varchar(max), @eqptno varchar(max), @scpno varchar(max), @invnomain tinyint, @showcons tinyint, @multiprov tinyint, @hidecode tinyint, @statpaydat tinyint, @statseprev tinyint, @statisfeeitemid int, @statodfeeitemid int, @statindiv tinyint, @stataddfee tinyint, @statprovproviderid int, @statrevrevenueid int, @collect varchar(max), @statmsgc varchar(max), @statmsg1 varchar(max), @statmsg2 varchar(max), @statmsg3 varchar(max), @stat1odue smallint, @stat2odue smallint, @stat3odue smallint, @statodtype tinyint, @statactday int, @statoddebt tinyint, @statprtday int,  @statoweamt decimal(10,2), @statcrdamt decimal(10,2), @xerokey varchar(max), @xeropass varchar(max), @xeroapproved tinyint, @xeroexclquotes tinyint, @gasexportfolder varchar(300),@xeroclientid varchar(max) ", _discountRound, _discountRoundTo, _gst, _gstPercent, _gstM, _gstPercentM, _gstP, _gstPercentP, showopts, _hicollive, _hiclocid, _eftposterminalid, _billagent, _eqptno, _scpno, _showInvoiceItems, _showPayments, _multiprov, _showItemCode, _statpaydat, _statseprev, _initialItemid, _overdueItemid, _statIndividual, _statAddfee, _providerid, _revenueid, _collection, _msgc, _msg1, _msg2, _msg3, _stat1odue, _stat2odue, _stat3odue, _statOdtype, _isActivityInLast, _andOutstandingIsCurrent, _printedInLast, _statOweamt, _statCrdamt, SecureData.EncryptString(_xeroKey), SecureData.EncryptString(_xeroPassword), _xeroApproved ? "1" : "0", _xeroLogOnly, _exportFolder, SecureData.EncryptString(XeroClientId));
            // Updates the static cache directly, so IsEasyclaimStarted reflects the new hicollive
            // without another query.
            IsEasyclaimStarted = _hicollive != null;
        }

        /// <summary>
        /// Picks Stat1odue for 1, Stat2odue for 2 and Stat3odue for any other number, then adds the
        /// unit from StatOdtype. For example, with Stat2odue 30 and StatOdtype 0,
        /// OverdueDescription(2) returns "30 day(s)", and OverdueDescription(5) describes
        /// Stat3odue.
        /// </summary>
        public string OverdueDescription(int i)
        {
            short num = i == 1 ? _stat1odue : (i == 2 ? _stat2odue : _stat3odue);
            return num + " " + (_statOdtype == 1 ? "month(s)" : "day(s)");
        }
    }
}
