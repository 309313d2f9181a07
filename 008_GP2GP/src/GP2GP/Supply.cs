/*
 * Holds a supplied amount as a unit string and a float quantity, and reports whether either was
 * given.
 */
using GP2GP.Utility;

namespace GP2GP {
    public class Supply {

        private string _unit;
        private float _quantity;

        public string unit { get { return _unit; } set { _unit = value; } }
        public float quantity { get { return _quantity;} set { _quantity = value;} }
        /// <summary>
        /// Quantity 0 with unit "ml" counts as present; quantity -1 with no unit does not.
        /// </summary>
        public bool present { get {
                if (this.quantity > 0) return true;
                if (!string.IsNullOrEmpty(unit)) return true;
                return false;
            } }

        public Supply() {}


    }
}
