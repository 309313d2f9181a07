using quariria.model;

namespace quariria.fin.reportbase
{
    /// <summary>
    /// Base of the financial reports that filter by id lists (providers, revenue accounts,
    /// locations, items, materials, categories): a changed parameter marks the report as needing
    /// a new Run.
    /// </summary>
    public class ReportList : DataList
    {
        protected bool _useSystemDate;
        protected bool _matchItemCategories;
        protected bool _reportRunning;
        protected bool _runRequired = true;
        protected string _providersIDList = "";
        protected string _revenuesIDList = "";
        protected string _locationsIDList = "";
        protected string _itemsIDList = "";
        protected string _itemCodesIDList = "";
        protected string _materialsIDList = "";
        protected string _categoriesIDList = "";

        public ReportList() : base(null)
        {
        }

        /// <summary>
        /// Report by the date the system stamped ([created]) instead of the operator's date.
        /// </summary>
        public bool UseSystemDate
        {
            get { return _useSystemDate; }
            set
            {
                if (value != _useSystemDate)
                {
                    _useSystemDate = value;
                    ParametersChanged();
                }
            }
        }

        public void ParametersChanged()
        {
            _runRequired = true;
            DoDataChanged();
        }

        /// <summary>
        /// Drops the rows of the last run; the report must run again.
        /// </summary>
        public void ResetList()
        {
            Clear();
            _runRequired = true;
        }
    }
}
