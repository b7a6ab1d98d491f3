/*
 * Internal contract with one hook for a change of the IsSelectable property.
 */
using AvalancheX.Business;

namespace VELVITO.Library.Item
{ 
    internal interface IHierarchySelectBaseCollection
    {
      void OnIsSelectablePropertyChanged();

    }
}
