using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.B2B
{
    /// <summary>
    /// An entry for the <see cref="B2BMethod"/> class.
    /// </summary>
    [Serializable]
    public sealed class B2BMethodEntry : DialEntryBase<B2BMethodEntry>
    {
        #region Business Methods

        private static readonly IPropertyInfo<int> IDB2BMethodExecutiveProperty =
            RegisterProperty<int>(p => p.IDB2BMethodExecutive);

        /// <summary>
        /// This is read-only. It is filled only from the data map when an entry is loaded, and
        /// stays at its default for entries made with New.
        /// </summary>
        public int IDB2BMethodExecutive
        {
            get { return ReadProperty(IDB2BMethodExecutiveProperty); }
        }

        #endregion

        #region Factory methods

        internal static B2BMethodEntry New()
        {
            return new B2BMethodEntry();
        }

        /// <summary>
        /// This builds an entry from a row that has already been read. It is the method that
        /// GetGetChildMethod hands to the base class.
        /// </summary>
        internal static B2BMethodEntry Get(DataMap map)
        {
            return new B2BMethodEntry(map);
        }

        #endregion

        #region Constructors

        private B2BMethodEntry()
                : base()
        {

        }

        private B2BMethodEntry(DataMap map)
                : base(map)
        {

        }

        /// <summary>
        /// Used by serialization to create a copy of the reference object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        private B2BMethodEntry(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        #endregion
    }

    /// <summary>
    /// A dial for the <see cref="B2BMethodEntry"/> class.
    /// </summary>
    [Serializable]
    public sealed class B2BMethod : DialBase<B2BMethod, B2BMethodEntry>
    {
        #region Dial Methods

        /// <summary>
        /// The new entry is added to this dial before it is returned, so the caller gets an entry
        /// that is already a member of the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var item = B2BMethodEntry.New();
            Add(item);

            return item;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// This loads the dial for the given code. On the server it fetches directly; elsewhere it
        /// fetches through the data portal.
        /// </summary>
        public static B2BMethod Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new B2BMethod();
                item.Fetch(new Criteria(code));
                return item;
            }
            else
                return DataPortal.Fetch<B2BMethod>(new Criteria(code));

        }

        private B2BMethod()
                : base()
        {

        }

        /// <summary>
        /// Used by serialization to create a copy of the reference object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        private B2BMethod(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        /// <summary>
        /// Each row map read by the base fetch becomes an entry through B2BMethodEntry.Get.
        /// </summary>
        protected override Func<DataMap, B2BMethodEntry> GetGetChildMethod()
        {
            return B2BMethodEntry.Get;
        }

        #endregion
    }
}
