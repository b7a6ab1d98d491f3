/*
 * Extends an item flow with a read-only store id, a related flow id and store location data, where
 * the location string is the only settable member.
 */
using VELVITO.Library.Doc;

namespace VELVITO.Library.Store
{
    public interface IFlowItemRestStore : IFlowItem
    {
        #region Store

        int IDStore { get; }

        bool StoreHasLocation { get; }

        string StoreLocation { get; set; }

        bool StoreLocationRequired { get; }

        int IDFlowRelated { get; }


        #region StoreLocation

        bool CanOpenFlowStoreLocationBrowser { get; }

        bool HasStoreLocation { get; }

        bool HasStoreLocationForDelete { get; }

        #endregion StoreLocation

        #endregion Store
    }
}
