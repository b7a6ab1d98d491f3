/*
 * One node of the ProjectUserToolDial tree, adding a tool type id and a project id list to what
 * TreeBase provides. IDParent, Code and ChildItems, which HasPermission reads, come from that base
 * class. Both properties here are getter-only and are filled from a row map through the base
 * constructor.
 */
using System;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using AvalancheX.Tools;
using static AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ProjectUserToolEntry : TreeBase<ProjectUserToolEntry>
    {
        #region IDToolType

        /// <summary>
        /// IDToolType property metadata.
        /// </summary>
        private static readonly IPropertyInfo<Int32> IDToolTypeProperty;

        /// <summary>
        /// Gets IDToolType value.
        /// </summary>
        public Int32 IDToolType
        {
            get { return ReadProperty(IDToolTypeProperty); }
        }

        #endregion
        #region IDProjectList

        private static readonly IPropertyInfo<int[]> IDProjectListProperty;

        /// <summary>
        /// Gets IDProjectList value.
        /// </summary>
        public int[] IDProjectList
        {
            get { return ReadProperty(IDProjectListProperty); }
        }

        #endregion

        #region Factory Methods
        /// <summary>
        /// Child factory handed out by ProjectUserToolDial.GetGetChildMethod.
        /// </summary>
        internal static ProjectUserToolEntry Get(DataMap map)
        {
            return new ProjectUserToolEntry(map);
        }

        #endregion

        #region Constructors

        static ProjectUserToolEntry()
        {
            IDToolTypeProperty = RegisterProperty<Int32>(p => p.IDToolType);
            // IDProjectList is registered with an empty int array and with Fetch metadata whose
            // converter is ListConverter<int>.Instance, so the fetched value passes through that
            // converter before it becomes the int[] that HasPermission searches.
            IDProjectListProperty = RegisterProperty<int[]>(p => p.IDProjectList, string.Empty, new int[] { },
                new Fetch { Converter = AvalancheX.Data.ListConverter<int>.Instance });
        }

        private ProjectUserToolEntry()
        { }

        private ProjectUserToolEntry(DataMap map)
            : base(map)
        {
        }

        private ProjectUserToolEntry(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
