/*
 * Serializable concrete Tuple; callers create it empty and set its fields.
 */
using System;

namespace SpaceTime.DataModel.VendorOrders {
    [Serializable]
    public class TupleImpl : Tuple {
        public TupleImpl() {}
    }
}
