namespace quariria.fin
{
	/// <summary>
	/// Orders fee items.
	/// </summary>
	public enum ItemSortOrderBy
	{
		FeescalerFee,
		BaseFee,
		HighToLowSubsidiserPerc
	}

	/// <summary>
	/// X and Y are the lower and upper multiples of the RoundTo step. For example, with Cents5,
	/// 1.03 lies between 1.00 and 1.05.
	/// </summary>
	public enum Round
	{
		ToNearestRoundsUp,      //If it's closest to Y it rounds towards Y
		ToNearestRoundsDown,    //If it's closest to Y it rounds towards X
		UpToNearest,			//If it's Y or between X and Y it rounds towards Y
		DownToNearest,			//If it's X or between X and Y it rounds towards X
		None					//No rounding	
	}

	/// <summary>
	/// Step size used for rounding.
	/// </summary>
	public enum RoundTo
	{
		Cents1,
		Cents2,
		Cents5,
		Cents10,
		Cents20,
		Cents25,
		Cents50,
		Cents100,
		Cents200,
		Cents250,
		Dollars5,
		Dollars10,
		Dollars20,
		Dollars25,
		Dollars50,
		Dollars100
	}
	
	/// <summary>
	/// Factor of 100 between units; for example, Smaller turns 250 into 2.5.
	/// </summary>
	public enum Scale
	{
		Smaller,//Divides by 100
		Larger//Multiplies by 100
	}
	
	public enum Scaler
	{
		None,//Fee is unchanged
		NoChange,//Fee will show as unchanged
		Percent,//Fee is changed by percent
		Adjust,//Fee is adjusted by dollar amount
		FixedFee,//Fee is changed to a specified amount
		Combination//Fee is adjusted by dollar amount and percent
	}

	/// <summary>
	/// Explicit values, so any value stored elsewhere must stay the same.
	/// </summary>
	public enum StockType
	{
		Purchase = 1,
		Adjustment = 2,
		Sale = 3,
		Return = 4,
		BuyEstimate = 5
	}

	public enum TagType
	{
		None,
		Subsidy,
		Surcharge,
		Both
	}

	/// <summary>
	/// GST handling for a fee.
	/// </summary>
	public enum GSTMode
	{
		None,//This field is not used anymore - IncludedFeesHaveGST is
		Included,//Fee includes GST
		AddWhenBilled,//Add GST when Billing - match IE stock purchase
		Exempt//Fee is exempt from GST/Does not have GST
	}

	public enum GenderRule
	{
		None,
		Male,
		Female
	}

	/// <summary>
	/// Kinds of financial transaction.
	/// </summary>
	public enum TransactionType
	{
		Batch,
		Credit,
		Debit,
		BatchOverpayment,
		BatchOverpaymentAdjustment,
		Consultation,
		DeclineAdjustment,
		ManualCredit,
		Decline,
		Discount,
		Payment,
		Quote,
		Refund,
		Statement,
		Reversal,
		Writeoff,
		BatchRefund,
		Transfer
	}
}
