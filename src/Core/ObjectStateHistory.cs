/*
 * Represents one read-only row of an object's state history: the object, the state, the user and
 * the creation time, plus an icon value. Instances are created only through the internal Get,
 * which ObjectStateHistoryCollection passes as its row factory. The map constructor loads the
 * field values from the row and then marks the instance as old. No property has a setter and no
 * business rules are added, so values change only by loading a row again.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using Res = VECTON.Library.Properties.Resources;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectStateHistory : BusinessBase<ObjectStateHistory>
    {
        #region Data

        /// <summary>
        /// IDObject and Icon are registered without a resource label, unlike the other three
        /// properties.
        /// </summary>
        private static IPropertyInfo<int> IDObjectProperty =
            RegisterProperty<int>(p => p.IDObject);
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
        }

        private static IPropertyInfo<int> IDStateProperty =
            RegisterProperty<int>(p => p.IDState, Res.ObjectStateHistory_IDState);
        public int IDState
        {
            get { return ReadProperty(IDStateProperty); }
        }

        private static IPropertyInfo<int> IDUserProperty =
            RegisterProperty<int>(p => p.IDUser, Res.ObjectStateHistory_IDUser);
        public int IDUser
        {
            get { return ReadProperty(IDUserProperty); }
        }

        private static IPropertyInfo<DateTime> CreateTimeProperty =
            RegisterProperty<DateTime>(p => p.CreateTime, Res.ObjectStateHistory_CreateTime);
        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }

        private static IPropertyInfo<string> IconProperty =
            RegisterProperty<string>(p => p.Icon);
        public string Icon
        {
            get { return ReadProperty(IconProperty); }
        }

        #endregion

        protected override void AddBusinessRules()
        { }

        #region Factory

        /// <summary>
        /// Row factory: each DataMap read by the history query becomes one instance.
        /// </summary>
        internal static ObjectStateHistory Get(DataMap map)
        {
            return new ObjectStateHistory(map);
        }

        #endregion

        #region Construction

        private ObjectStateHistory(DataMap map)
            : base()
        {
            Fetch(map);
        }

        private ObjectStateHistory()
        { }

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectStateHistory(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        { }

        #endregion

        #region Database access

        /// <summary>
        /// Values are loaded first and MarkOld runs after, so a loaded instance is flagged as an
        /// existing row rather than a new one.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);

            MarkOld();
        }

        #endregion
    }

}
