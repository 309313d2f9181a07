/*
 * Models one stock movement row for a material item, records it through stored procedures and
 * keeps the item's stock level in step. AdjustStock builds and saves an entry for a charge and can
 * then deplete stock. Save inserts new rows and, for purchases, writes a recomputed stock level.
 * Delete first asks CanBeDeleted, then removes the row and rewinds the level inside a new
 * transaction scope. NewStockLevel holds the shared arithmetic that adds or subtracts the entry's
 * units from the linked material item's cached StockLevel, and ToStringArray shapes the entry for
 * several grid layouts.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using quariria.fin.orgs;
using quariria.model;
using lanvevel;

namespace quariria.fin
{
    public class StockEntry : DataItem
    {
        private DateTime _created;
        protected string _creator;
        private DateTime _tranDate;
        protected string _notes;
        protected Supplier _supplier;
        /// <summary>
        /// _materialItem supplies the starting StockLevel for NewStockLevel; when it is null that
        /// calculation starts from zero.
        /// </summary>
        protected ChargeItem _materialItem;
        protected int _debtitemId;
        protected int _matfacId;
        protected StockType _type;
        protected decimal _quantity;
        protected decimal _fee;
        protected string _buyer;
        protected string _supplierDescription;
        protected string _supplierCode;
        /// <summary>
        /// _packSize and _quantity are multiplied to give the units counted by NewStockLevel, each
        /// factor raised to at least 1.
        /// </summary>
        protected int _packSize;
        protected decimal _gstPercentage;
        protected bool _gstInclusive;
        protected int _orderNumber;

        /// <summary>
        /// Records a stock movement against a charge item, and does nothing when charge or matfacId
        /// is null. The entry is saved with pack size 0 and fee 0, takes its GST mode and rate from
        /// the charge, and keeps reason as its notes. Every database call here is passed
        /// isolatedTransaction, so they all share the caller's transaction.
        /// </summary>
        public static void AdjustStock(ChargeItem charge,StockType stockType  ,int? matfacId, decimal quantity, int debtitemId, decimal feeCharged, string reason, SqlTransaction isolatedTransaction)
        {
            if (charge != null)
            {
                if (matfacId != null)
                {
                    StockEntry stockEntry = StockEntries.New(charge,(int)matfacId, stockType);
                    stockEntry.Quantity = quantity;
                    stockEntry.PackSize = 0;
                    stockEntry.DebtitemId = debtitemId;
                    stockEntry.Fee = 0M;
                    stockEntry.GstInclusive = charge.GST == GSTMode.Included;
                    stockEntry.GstPercentage = charge.GSTPercent;
                    stockEntry.Notes = reason;

                    // Save runs first because it assigns the entry its id and, for a Purchase
                    // type, also writes a new stock level.
                    stockEntry.Save(isolatedTransaction);

                    // Only depleting charges reduce stock: reducestock is called with the quantity
                    // and the current user name.
                    if (charge.Deplete)
                    {
                        DatabaseExtensions.with("exec dbo.reducestock @id, @qty, @user",
                                         isolatedTransaction,
                                         "@id int, @qty decimal(10,2), @user varchar(50)",
                                         matfacId,
                                         quantity,
                                         DatabaseConnector.UserName);
                    }
                    // Reloads the shared charge item list so cached values such as StockLevel
                    // reflect the writes just made. This happens whether or not depletion ran.
                    ChargeItems.All.Refresh();
                }
            }
        }

        /// <summary>
        /// Like most setters here, this one assigns and raises DoDataChanged only when the value
        /// differs. Creator, Buyer, Fee and MaterialItem assign without raising it, and Supplier
        /// raises it on every set.
        /// </summary>
        public DateTime Created
        {
            get { return _created; }
            set
            {
                if (value != _created)
                {
                    _created = value;
                    DoDataChanged();
                }
            }
        }
        public string Creator
        {
            get { return _creator; }
            set
            {
                if (value != _creator) { _creator = value; }
            }
        }
        public DateTime TranDate
        {
            get { return _tranDate; }
            set
            {
                if (value != _tranDate)
                {
                    _tranDate = value;
                    DoDataChanged();
                }
            }

        }
        public string Notes
        {
            get { return _notes; }
            set
            {
                if (value != _notes)
                {
                    _notes = value;
                    DoDataChanged();
                }
            }
        }
        public Supplier Supplier { get { return _supplier; }
            set
            {
                _supplier = value;
                DoDataChanged();
            }
        }
        public ChargeItem MaterialItem { get { return _materialItem; } set { _materialItem = value; } }
        public int DebtitemId
        {
            get { return _debtitemId; }
            set
            {
                if (value != _debtitemId)
                {
                    _debtitemId = value;
                    DoDataChanged();
                }
            }
        }
        public int MatFacId
        {
            get { return _matfacId; }
            set
            {
                if (value != _matfacId)
                {
                    _matfacId = value;
                    DoDataChanged();
                }
            }
        }
        public StockType Type
        {
            get { return _type; }
            set
            {
                if (value != _type)
                {
                    _type = value;
                    DoDataChanged();
                }
            }
        }
        public decimal Quantity
        {
            get { return _quantity; }
            set
            {
                if (value != _quantity)
                {
                    _quantity = value;
                    DoDataChanged();
                }
            }
        }
        public decimal Fee
        {
            get { return _fee; }
            set
            {
                if (value != _fee)
                {
                    _fee = value;

                }
            }
        }
        public string Buyer
        {
            get { return _buyer; }
            set
            {
                if (value != _buyer) { _buyer = value; }
            }
        }
        public string SupplierDescription
        {
            get { return _supplierDescription; }
            set
            {
                if (value != _supplierDescription)
                {
                    _supplierDescription = value;
                    DoDataChanged();
                }
            }
        }
        public string SupplierCode
        {
            get { return _supplierCode; }
            set
            {
                if (value != _supplierCode)
                {
                    _supplierCode = value;
                    DoDataChanged();
                }
            }
        }
        public int PackSize
        {
            get { return _packSize; }
            set
            {
                if (value != _packSize)
                {
                    _packSize = value;
                    DoDataChanged();
                }
            }
        }
        public decimal GstPercentage
        {
            get { return _gstPercentage; }
            set
            {
                if (value != _gstPercentage)
                {
                    _gstPercentage = value;
                    DoDataChanged();
                }
            }
        }
        public bool GstInclusive
        {
            get { return _gstInclusive; }
            set
            {
                if (value != _gstInclusive)
                {
                    _gstInclusive = value;
                    DoDataChanged();
                }
            }
        }

        public int OrderNumber
        {
            get { return _orderNumber; }
            set
            {
                if (value != _orderNumber)
                {
                    _orderNumber = value;
                    DoDataChanged();
                }
            }

        }

        /// <summary>
        /// Converts a fee between GST-inclusive and GST-exclusive amounts, rounded to two places.
        /// With gstPercent 10, an inclusive fee of 110 gives 110 / 1.1 = 100.00, and an exclusive
        /// fee of 100 gives 100 * 1.1 = 110.00. A zero or negative rate returns fee unchanged and
        /// unrounded.
        /// </summary>
        public decimal DerivedFee(decimal gstPercent, decimal fee, bool isGstInclusive)
        {
            if (gstPercent > 0)
            {
                decimal multiplier = (gstPercent / 100);
                return isGstInclusive ? Math.Round((fee / (1 + multiplier)),2) : Math.Round(fee * (1 + multiplier),2);
            }
            return fee;
        }

        public override void Save()
        {
            Save(null);
        }

        /// <summary>
        /// Inserts the entry only when it has no positive id yet; an entry that already has one is
        /// left untouched.
        /// </summary>
        public void Save(SqlTransaction isolatedTransaction)
        {
            if (_id != null && _id.Value > 0)
            {
            }
            else
            {
                DatabaseExtensions.with("exec dbo.addstock @type, @quantity, @notes, @creator, @supplier, @matfac, @supplcode, @suppldesc, @gstincl, @gstperc, @packsize, @fee, @trandate, @debtitemId",
                                         isolatedTransaction,
                                         "@type tinyint, @quantity decimal(10,2), @notes varchar(max), @creator varchar(50), @supplier int, @matfac int, @supplcode varchar(40), @suppldesc varchar(50), @gstincl tinyint, @gstperc decimal(5,1), @packsize int, @fee decimal(10,2), @trandate datetime, @debtitemid int",
                                              r =>
                                              {
                                                  // addstock returns the new row's id in its first
                                                  // column, and that value becomes this entry's id.
                                                  _id = (int)r.GetValue(0);
                                              },
                                         Enum.Parse(typeof(StockType), _type.ToString()),
                                         _quantity,
                                         _notes,
                                         DatabaseConnector.UserName,
                                         _supplier,
                                         _matfacId,
                                         _supplierCode,
                                         _supplierDescription,
                                         _gstInclusive ? 1 : 0,
                                         _gstPercentage,
                                         _packSize,
                                         _fee,
                                         _tranDate,
                                         _debtitemId);

                // The stock level is rewritten only for purchases tied to a material item. The
                // value sent is the material item's cached StockLevel plus this entry's units, not
                // a figure read back from the database.
                if (_matfacId > 0)
                {
                    if (_type == StockType.Purchase)
                    {
                        DatabaseExtensions.with("exec dbo.updatestocklevel @matfacid, @stocklevel, @user",
                                                 isolatedTransaction,
                                                 "@matfacid int, @stocklevel decimal(10,2), @user varchar(50)",
                                                 _matfacId,
                                                 NewStockLevel(this),
                                                 DatabaseConnector.UserName);
                    }
                }
            }
        }

        /// <summary>
        /// Adds quantity times pack size to the linked material item's StockLevel, or subtracts it
        /// when the entry's Status is Deleted; each factor is raised to at least 1. Example:
        /// StockLevel 20, quantity 3 and pack size 12 give 56. Pack size 0 counts as 1 and gives
        /// 23, and a quantity of 0.5 also counts as 1.
        /// </summary>
        private static decimal NewStockLevel(StockEntry entry)
        {
            decimal stockLevel = entry._materialItem != null ? entry._materialItem.StockLevel : 0.00M;
            if (entry.Status == DataState.Deleted)
            {
                stockLevel -= Math.Max(entry._quantity, 1) * Math.Max(entry._packSize, 1);
            }
            else
            {
                stockLevel += Math.Max(entry._quantity, 1) * Math.Max(entry._packSize, 1);
            }
            return stockLevel;
        }

        /// <summary>
        /// Only Purchase entries can be deleted, and any other type returns false without querying.
        /// The query answers 1 when the same material item has a row with status 0, a type other
        /// than this entry's, and a creation time at or after this entry's Created. The entry is
        /// deletable only when the query answers 0.
        /// </summary>
        internal bool CanBeDeleted()
        {
            bool returnValue = false;
            if (_type == StockType.Purchase)
            {
                //Check if any stock after the created date that was not the purchase type then this stock entry cannot be deleted
                DatabaseExtensions.with(@"
                    IF EXISTS(
                        SELECT 
                        * 
                        FROM dbo.u_stock
                        WHERE fk_materialItem_matfacID = @matfacid
                        AND [status] = 0
                        AND [type] <> @type
                        AND [created] >= @date
                        )
                        SELECT 1 AS [Value]
                        ELSE
                        SELECT 0 AS [Value]
                  ", "@matfacid int,@type tinyint,@date datetime", r => { returnValue = DatabaseExtensions.to<int>("value", r) < 1; }, _matfacId, _type, DatabaseExtensions.sql(_created).Replace("'",""));
            }
            return returnValue;
        }


        public override bool Delete()
        {
            if (CanBeDeleted())
            {
                // RequiresNew starts a scope of its own, apart from any transaction the caller has
                // open.
                using (var scope = DatabaseExtensions.NewTransaction(TransactionScopeOption.RequiresNew))
                {
                    // base.Delete runs before the level update. NewStockLevel subtracts this
                    // entry's units only if Status reads Deleted at that point.
                    base.Delete();
                    // StockDelete is given the entry's id and the current user name, so _id must
                    // already hold a value here.
                    DatabaseExtensions.with("exec [dbo].[StockDelete]", "", _id.Value, DatabaseConnector.UserName);

                    if (_type == StockType.Purchase)
                    {
                        DatabaseExtensions.with("exec dbo.updatestocklevel @matfacid, @stocklevel, @user",
                                                                        (SqlTransaction)null,
                                                                        "@matfacid int, @stocklevel decimal(10,2), @user varchar(50)",
                                                                        _matfacId,
                                                                        NewStockLevel(this),
                                                                        DatabaseConnector.UserName);
                    }
                    // Complete is reached only after the deletion and any level update have run
                    // without throwing.
                    scope.Complete();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the cell texts for one grid row, chosen by columnMode, with dates printed as
        /// dd/MM/yyyy. Modes 4 and 5 give a pair of fee columns, ex-GST then inc-GST. At 10% GST,
        /// an inclusive fee of 110 and an exclusive fee of 100 both show 100 and 110, with the
        /// derived figure rounded to two places. Any mode other than 2 to 6 falls to the supplier
        /// layout, which has no GST columns.
        /// </summary>
        public override string[] ToStringArray(int columnMode)
        {
            if (columnMode == 2)
                return new[] { _tranDate.ToString("dd/MM/yyyy"), _type.ToString(), _quantity.ToString(), _packSize.ToString(), _fee.ToString()};
            else if (columnMode == 3)
                return new[] { _tranDate.ToString("dd/MM/yyyy"), _type.ToString(), _notes, _quantity.ToString()};
            else if (columnMode == 4)
                return new[] { _tranDate.ToString("dd/MM/yyyy"), _type.ToString(), _buyer, _quantity.ToString(), _packSize.ToString(), _gstInclusive ? DerivedFee(_gstPercentage, _fee, true).ToString() : _fee.ToString(), _gstInclusive ? _fee.ToString() : DerivedFee(_gstPercentage, _fee, false).ToString(), _gstPercentage.ToString()};
            else if (columnMode == 5)
                return new[] { _tranDate.ToString("dd/MM/yyyy"), _supplier != null ? _supplier.Name : "", _supplierDescription, _supplierCode, _quantity.ToString(), _packSize.ToString(), _gstInclusive ? DerivedFee(_gstPercentage, _fee, true).ToString() : _fee.ToString(), _gstInclusive ? _fee.ToString() : DerivedFee(_gstPercentage, _fee, false).ToString(), _gstPercentage.ToString()  };
            else if (columnMode == 6)
                return new[] { _tranDate.ToString("dd/MM/yyyy"), _creator, _type.ToString(), _quantity.ToString(), _packSize.ToString(), _fee.ToString() };
            else
                return new[] { _tranDate.ToString("dd/MM/yyyy"), _supplier != null ? _supplier.Name : "", _supplierDescription, _supplierCode, _quantity.ToString(), _packSize.ToString(), _fee.ToString() };
        }

        public override string ToString()
        {
            // Returns the inherited _name field rather than any stock detail.
            return _name;
        }

    }
}
