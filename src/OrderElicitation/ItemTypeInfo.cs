/*
 * Walks a tree of item types from its root, and reads and sets a per-type, per-service support
 * answer.
 */
using System;
namespace OrderElicitation
{
	public interface ItemTypeInfo
	{
		String RootItemType { get; }
		String getParentType(String childType);
		String[] getChildTypes(String parentType);
		YesNoMaybeSometimesUnknown supportsService(String itemType, String serviceType);
		void supportsService(String itemType, String serviceType, YesNoMaybeSometimesUnknown val);
	}
}
