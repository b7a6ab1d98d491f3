/*
 * Holds one row pairing a task type ID with a task value type ID and a Required flag. The
 * properties are registered once in the static constructor and exposed only through getters.
 * Values therefore arrive only through the DataMap constructor used by Get, the per-row factory
 * the list fetches with, or stay at their defaults when New builds a blank entry.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Tools;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class TaskType2TaskValueTypeEntry : DialEntryBase<TaskType2TaskValueTypeEntry>
    {
        /// <summary>
        /// Each static IPropertyInfo field must be assigned here before any instance is read, since
        /// every getter passes these fields to ReadProperty.
        /// </summary>
        static TaskType2TaskValueTypeEntry()
        {
            // declare properties
            IDTaskTypeProperty = RegisterProperty<int>(p => p.IDTaskType);
            IDTaskValueTypeProperty = RegisterProperty<int>(p => p.IDTaskValueType);
            RequiredProperty = RegisterProperty<bool>(p => p.Required);
        }

        #region Properties

        #region IDTaskType

        private static IPropertyInfo<int> IDTaskTypeProperty;

        public int IDTaskType
        {
            get { return ReadProperty(IDTaskTypeProperty); }
        }
        #endregion
        #region IDTaskValueType

        private static IPropertyInfo<int> IDTaskValueTypeProperty;

        public int IDTaskValueType
        {
            get { return ReadProperty(IDTaskValueTypeProperty); }
        }
        #endregion
        #region Required

        private static IPropertyInfo<bool> RequiredProperty;

        public bool Required
        {
            get { return ReadProperty(RequiredProperty); }
        }
        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Returns an entry with nothing loaded; TaskType2TaskValueType.GetNewEntry adds it to its
        /// list.
        /// </summary>
        internal static TaskType2TaskValueTypeEntry New()
        {
            return new TaskType2TaskValueTypeEntry();
        }

        internal static TaskType2TaskValueTypeEntry Get(DataMap map)
        {
            return new TaskType2TaskValueTypeEntry(map);
        }
        private TaskType2TaskValueTypeEntry() { }
        private TaskType2TaskValueTypeEntry(DataMap map) : base(map) { }
        private TaskType2TaskValueTypeEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
