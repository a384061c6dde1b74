using System;


namespace SpaceTime.DataModel.VendorOrders
{
    /// <summary>
    /// This interface is used to have access to Item Type Hierarchies
    /// from the services to be added to the vendors in ResourceOrder ( and
    /// and hence used by ORE ). The SpaceTime3.ViewsExt.VendorsLib.resx
    /// contains the names of the services on the consortium (as on WS3/WS4...).
    /// The id's of these services accessed in the itemTypeHierarchy should
    /// be exactly same as they are defined in this file. So if any new serv-
    /// ices are added to the vendors.xml, then that service would also have
    /// to be added to the itemTypeHierarchy (which as of now is described in
    /// SpaceTime3.ViewsExt.ItemTypeHierarchy.xml ).
    /// </summary>
    public interface ItemTypeInfo
    {
        /// <summary>
        /// The top of the item type tree.
        /// </summary>
        string RootItemType { get; }

        string getParentType(string childType);

        string[] getChildTypes(string parentType);

        /// <summary>
        /// Looks up whether an item type supports a service. Service ids must match the ids used
        /// for vendor services exactly.
        /// </summary>
        ServiceSupport supportsService(string itemType, string serviceType);

        /// <summary>
        /// Setter overload that records the support value.
        /// </summary>
        void supportsService(string itemType, string serviceType, ServiceSupport val);
    }

    // The user may specify if a certain item currently supports a service type.
    // Or he/she may not know ( or learn that information )
    public enum ServiceSupport 
    {
        /// <summary>
        /// Unknown is separate from Maybe: it means no information has been given.
        /// </summary>
        Yes,
        No,
        Maybe,
        Sometimes,
        Unknown
    }
}
