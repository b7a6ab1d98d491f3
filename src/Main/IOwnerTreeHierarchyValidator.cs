/*
 * Checks hierarchy rules for an owner tree parent against either a child node or an object type
 * id.
 */
using AvalancheX.Business;

namespace VELVITO.Library.Main
{
  public interface IOwnerTreeHierarchyValidator
  {
    bool CheckHierarchyRules (OwnerTree parent, OwnerTree child);
    bool CheckHierarchyRules(OwnerTree parent, int idObjectType);
  }
}
