namespace VELVITO.Library.Doc {
    using System;
    using System.Linq.Expressions;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Data;
    using AvalancheX.Tools;
    using AvalancheX.Transport;
    using System.Runtime.Serialization;
    using AvalancheX.Transport.Client;

    /// <summary>
    /// Inherits from DialBase
    /// </summary>
    [Serializable]
    public sealed class FlowPriceTypeCollection : DialBase<FlowPriceTypeCollection, FlowPriceType> {

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="FlowPriceTypeCollection" /> class from being created.
        /// </summary>
        private FlowPriceTypeCollection() { }

        private FlowPriceTypeCollection(SerializationInfo info, StreamingContext context) :
            base(info, context) { }

        #endregion

        #region Constants, Fields, Properties

        /// <summary>
        /// Induces a new entry to the collection and returns it.
        /// </summary>
        /// <returns>New IDialEntry derived object.</returns>
        public override IDialEntry GetNewEntry() {
            // The new entry is added to the list before it is returned, so the caller gets an item
            // that already belongs to it.
            FlowPriceType newType = FlowPriceType.New();
            Add(newType);
            return newType;
        }

        /// <summary>
        /// abstract method advertising the function of the parent class 
        /// for creating child objects.
        /// </summary>
        protected override Func<DataMap, FlowPriceType> GetGetChildMethod() {
            // Each loaded row is turned into a FlowPriceType through this factory.
            return FlowPriceType.Get;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// On the server the fetch runs directly; elsewhere it goes through the data portal.
        /// </summary>
        public static FlowPriceTypeCollection Get(string code) {            
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                var fptc = new FlowPriceTypeCollection();
                fptc.Fetch(new Criteria(code));
                return fptc;
            } else {
                return DataPortal.Fetch<FlowPriceTypeCollection>(new Criteria(code));
            }
        }

        #endregion

    }
}
