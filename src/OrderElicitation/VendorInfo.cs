using System;

namespace OrderElicitation {
	/** A vendor has multiple resource items, each of which are provided at a certain cost. */
	public interface VendorInfo {
        String Id { get; }
        String Label { get; }
        /// <summary>
        /// Cost is passed as text, as in VendorsInfo.
        /// </summary>
        void addItem(ResourceItemInfo item, String cost);
	}
}
