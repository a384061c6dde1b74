/*
 * Records one unit of a multi-order as a service, an item id and an item count, and is passed by
 * reference through remoting. Every field can be read and set with no checks, so any count,
 * including zero or a negative one, is stored as given.
 */
using System;

namespace SpaceTime.DataModel.VendorOrders
{
	/// <summary>
	/// Summary description for MultiorderUnitImpl.
	/// </summary>
	public class MultiorderUnitImpl : System.MarshalByRefObject, MultiorderUnit, Ch.Elca.Iiop.Idl.IIdlEntity
	{
        public MultiorderUnitImpl(string service, string itemId, int itemCount) 
        {
            _service = service;
            _itemId = itemId;
            _itemCount = itemCount;
        }

		public override object InitializeLifetimeService () {
			// A null lease means the remoting lifetime service never expires this object.
			return null;
		}

        public string Service
        {
            set
            {
                _service = value;
            }
            get
            {
                return _service;
            }
        }

        public string ItemId
        {
            set
            {
                _itemId = value;
            }
            get
            {
                return _itemId;
            }
        }

        public int ItemCount
        {
            set
            {
                _itemCount = value;
            }
            get
            {
                return _itemCount;
            }
        }

        private string _service;
        private string _itemId;
        private int _itemCount;
    }
}
