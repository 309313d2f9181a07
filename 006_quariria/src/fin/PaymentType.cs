/*
 * Represents one payment type record and saves it to the dbo.u_paytype table. Its own fields hold
 * the banking, refund, card, cash-out, ordering, default payor and reference, and preset settings,
 * while name, status and id come from the DataItem base. Save either inserts a new row and takes
 * the generated identity back into the id, or updates the existing row keyed by that id. Both
 * paths send every column each time.
 */
using System;
using System.Data;
using lanvevel;
using quariria.model;

namespace quariria.fin
{
    /// <summary>
    /// Each property setter assigns only when the new value differs and does nothing else. Setting
    /// a property therefore does not write to the database; changes reach the table only when Save
    /// is called.
    /// </summary>
    public class PaymentType	: DataItem
    {
        #region Private Fields

        
        /// <summary>
        /// The bool fields are sent to tinyint parameters, and Order and Preset to int parameters,
        /// in the statements that Save builds.
        /// </summary>
        private bool		_bankable;
        private bool		_refundable;
        private bool		_showRefundOnBanking;
        private short		_order;
        private string		_defaultReference;
        private string		_defaultPayor;
        private bool		_bankRefund;
        private bool		_creditCard;
        private bool		_cashout;
        private byte        _preset;

        #endregion


        #region Properties

        
        public bool Bankable
        {
            get { return _bankable; }
            set 
            { 
                if (value != _bankable)
                {
                    _bankable = value; 
                }
            }
        }
        
        
        public bool Refundable
        {
            get { return _refundable; }
            set 
            { 
                if (value != _refundable)
                {
                    _refundable = value; 
                }
            }
        }
        
        
        public bool ShowRefundOnBanking
        {
            get { return _showRefundOnBanking; }
            set 
            { 
                if (value != _showRefundOnBanking)
                {
                    _showRefundOnBanking = value; 
                }
            }
        }
        
        
        public short Order
        {
            get { return _order; }
            set 
            { 
                if (value != _order)
                {
                    _order = value; 
                }
            }
        }
        
        
        public string DefaultReference
        {
            get { return _defaultReference; }
            set 
            { 
                if (value != _defaultReference)
                {
                    _defaultReference = value; 
                }
            }
        }
        

        public string DefaultPayor
        {
            get { return _defaultPayor; }
            set 
            { 
                if (value != _defaultPayor)
                {
                    _defaultPayor = value; 
                }
            }
        }
        
        
        public bool BankRefund
        {
            get { return _bankRefund; }
            set 
            { 
                if (value != _bankRefund)
                {
                    _bankRefund = value; 
                }
            }
        }
        
        
        public bool CreditCard
        {
            get { return _creditCard; }
            set 
            { 
                if (value != _creditCard)
                {
                    _creditCard = value; 
                }
            }
        }
        
        
        public bool Cashout
        {
            get { return _cashout; }
            set 
            { 
                if (value != _cashout)
                {
                    _cashout = value; 
                }
            }
        }
        
        public byte Preset
        {
            get { return _preset; }
            set 
            {
                if (value != _preset)
                    _preset = value;
            }
        }
        
        #endregion

        
        #region Protected Methods
       
       /// <summary>
       /// Chooses insert or update from the current id. Both statements set name, status, split,
       /// cash-out, the flags, the defaults, order and preset from the current fields, and both
       /// always write 0 to the split column. Each stamps the updated time with the server's
       /// getdate() and the modifier with DatabaseConnector.UserName.
       /// </summary>
       public override void Save()
		{
			// An id that is null, zero or negative counts as not yet stored, so an item whose id
			// is 0 is inserted rather than updated. In both branches the values after the
			// parameter declaration follow the declared parameters in the same order, so a new
			// column must be added to both lists at the same position.
			if (!_id.HasValue || _id < 1)
			{
				// we're a new item
				// add in the db, get the id, and save this so the id sticks

				@"
                    insert into dbo.u_paytype
                    (
						[name], [status], [split], [cashout],
						[bankable], [refundable], [bankrefund], [creditcard],
						[defpayor], [defref], [order], [preset],
                        [updated], [modifier], [created], [creator]
                    )
                    values
                    (
						@name, @status, @split, @cashout,
						@bankable, @refundable, @bankrefund, @creditcard,
						@defpayor, @defref, @order, @preset,
                        getdate(), @username, getdate(), @username
                    );
                    select scope_identity()
                "
                .with(
                    @"
	                    @name varchar(max), @status tinyint, @split tinyint, @cashout tinyint,
	                    @bankable tinyint, @refundable tinyint, @bankrefund tinyint, @creditcard tinyint,
	                    @defpayor varchar(max), @defref varchar(max), @order int, @preset int,
                        @username varchar(max)
                    ",
                    r =>
                    {
                        // The insert batch ends with select scope_identity(), which SQL Server
                        // returns as a numeric value in the first column. It is converted to int
                        // before it becomes the item's id. Created and creator are set only by
                        // this insert.
                        _id = Convert.ToInt32(r.GetValue(0));
                    }, _name, _status, 0, _cashout, _bankable, _refundable, _bankRefund, _creditCard, _defaultPayor, _defaultReference, _order, _preset, 
                    DatabaseConnector.UserName);

                // The owning list, if there is one, rebuilds its hash, which is keyed by Id,
                // because the id has just changed from empty or below 1 to the stored value. The
                // update branch skips this because the id stays the same there.
                if (DataList != null) 
                    DataList.RefreshHash();
            }
			else
			{
				// we already exist in the DB
				// just update the stuff that might have changed
				
				@"
                    update dbo.u_paytype set 
                        [name] = @name, [status] = @status, [split] = @split, [cashout] = @cashout,
                        [bankable] = @bankable, [refundable] = @refundable, [bankrefund] = @bankrefund, [creditcard] = @creditcard,
						[defpayor] = @defpayor, [defref] = @defref, [order] = @order, [preset] = @preset,
                        [updated] = getdate(), [modifier] = @username
                    where
                        [paytypeid] = @id
                "
                .with(
                    @"
                        @name varchar(max), @status tinyint, @split tinyint, @cashout tinyint,
	                    @bankable tinyint, @refundable tinyint, @bankrefund tinyint, @creditcard tinyint,
	                    @defpayor varchar(max), @defref varchar(max), @order int, @preset int,
                        @username varchar(max), @id int
                    ",
                    _name, _status, 0, _cashout, _bankable, _refundable, _bankRefund, _creditCard, _defaultPayor, _defaultReference, _order, _preset, 
                    DatabaseConnector.UserName, _id);
			}
		}
        #endregion
    }
}
