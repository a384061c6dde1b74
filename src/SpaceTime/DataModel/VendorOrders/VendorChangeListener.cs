/*
 * Declares one parameterless callback; VendorsManagerImpl implements it to flag a backup.
 */
namespace SpaceTime.DataModel.VendorOrders
{
    public interface VendorChangeListener
    {
        void NotifyChange();
    }
}
