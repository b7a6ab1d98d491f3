/*
 * Adds read-only item identity, object type, item kind flags and the unit id and name to a
 * business flow.
 */
using AvalancheX.Business;
using VELVITO.Library.Item;

namespace VELVITO.Library.Doc
{
  public interface IFlowItem: IFlowBiz
  {
    int IDItem { get; }
    string ItemCode { get; }
    string ItemName { get; }
    int ItemIDObjectType { get; }
    bool IsSetItem { get; }
    bool IsSadaItem { get; }
    bool IsServiceItem { get; }
    bool IsGiftItem { get; }
    int IDUnit { get; }
    string UnitName { get; }
  }
}
