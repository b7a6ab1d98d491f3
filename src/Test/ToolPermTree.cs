/*
 * Tree node for tool permission data, built from a DataMap that goes straight to the base
 * constructor; this class only reads IDToolType and ToolPermStock and never loads them itself.
 */
using AvalancheX.Data;
using AvalancheX.Tools;
using System;

namespace VELVITO.Library.Test
{
    [Serializable]
    public sealed class ToolPermTree : TreeBase<ToolPermTree>
    {
        #region Business properties

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDToolTypeProperty = RegisterProperty<int>(p => p.IDToolType);

        public int IDToolType => ReadProperty(IDToolTypeProperty);

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<bool> ToolPermStockProperty = RegisterProperty<bool>(p => p.ToolPermStock);

        public bool ToolPermStock => ReadProperty(ToolPermStockProperty);

        #endregion Business properties

        /// <summary>
        /// Factory handed to ToolPermTreeCollection as its child builder, so the collection can
        /// turn maps into nodes.
        /// </summary>
        internal static ToolPermTree Get(DataMap map)
        {
            return new ToolPermTree(map);
        }

        #region Constructors

        private ToolPermTree()
        {
        }

        private ToolPermTree(DataMap map) : base(map)
        {
        }

        private ToolPermTree(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
            base(info, context)
        {
        }

        #endregion Constructors
    }
}
