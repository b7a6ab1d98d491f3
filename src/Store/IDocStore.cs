/*
 * Adds a settable store id and store location handling to a business document. The location
 * browser members work on arrays of flow ids: a bool query, a preparation step returning Cancel,
 * Continue or SkipBrowser, a refresh from placed and to-be-placed collections, and a hook that
 * adds browser parameters to a dictionary the caller supplies.
 */
using AvalancheX.Business;
using System.Collections.Generic;
using VELVITO.Library.Doc;
using VELVITO.Library.Main;

namespace VELVITO.Library.Store
{
    public interface IDocStore: IDocBiz
    {
        #region Store

        int IDStore { get; set; }
        bool StoreHasLocation { get; }

        #region StoreLocation
        bool CanOpenFlowStoreLocationBrowser { get; }
        bool HasOpenFlowStoreLocationBrowserBefore(int[] idFlowList);
        /// <summary>
        /// generateLocation defaults to true, so callers passing only the flow ids get that
        /// setting.
        /// </summary>
        OpenFlowStoreLocationBrowserBeforeState OpenFlowStoreLocationBrowserBefore(int[] idFlowList, bool generateLocation = true);
        bool FlowStoreLocationBrowserRemoveOnly{get;}
        bool HasStoreLocationAnyFlow { get; }
        bool HasNotStoreLocationAnyFlow { get; }
        bool HasStoreLocationAnyFlowForDelete { get; }
        void RefreshFlowStoreLocation(FlowStoreLocationCollection placed, FlowStoreLocationCollection toBePlaced, int[] idFlowList);
        void AddFlowStoreLocationBrowserParameters(int[] idFlowList, Dictionary<string,object> parameters);
        #endregion StoreLocation



        #endregion Store

    }
}
