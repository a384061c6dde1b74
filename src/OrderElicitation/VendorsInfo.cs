/*
 * Reads and updates vendors, their items and costs, services, resource functions and a weighted
 * cost curve; costs pass in and out as strings, while getLowestCost returns a number.
 */
using System;

namespace OrderElicitation {
	/** Provided via configuration file. */
    public interface VendorsInfo {
        double CostFunctionWeight { get; }
        CertainPlfInfo CostFunction { get; }
        String TotalInitialCost { get; }
        double getLowestCost(String itemName);
        String getCost(String vendorName, String itemName);
        void setCost(String vendorName, String itemName, String cost);
        String[] getItemsForService(String serviceName);
        String[] getResourceItemIds();
        String[] getVendorIds();
        ResourceItemInfo getResourceItem(String itemName);
        VendorInfo getVendor(String vendorName);
        void addVendor(String newVendorName);
        bool hasCompleteVendorList();
        ResourceFunctionInfo[] ResourceFunctions { get; }
        System.Collections.ArrayList Services { get; }
    }
}
