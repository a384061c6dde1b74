using System;

namespace OrderElicitation
{
    /** A vendor has many resource items, each of which is provided at a specific cost. */
    public interface ResourceItemInfo
    {
        string Id { get; }
        string Name { get; }

        /// <summary>
        /// Index i runs from 0 to ServicesCount - 1.
        /// </summary>
        String serviceAt(int i);

        void addService(String newServiceName);
        int ServicesCount { get; }
        /// <summary>
        /// An integer code whose values are not defined here.
        /// </summary>
        int CostType { get; }
    }
}
