/*
 * Stores a provider-specific state value for one payment transaction and saves it as an extension
 * object behind IPaymentOrderTransEx. New builds it from a transaction id and a state id, either
 * directly on the server or through the DataPortal, and Create only loads those two values. Update
 * sends both to the pPaymentOrderTrans_PayU_IU procedure, together with the current user's id, for
 * new and existing objects alike, and then marks the object old. It is saved through the explicit
 * interface method when a PaymentOrderTrans holding it in IPaymentOrderTransStateEx runs Update,
 * or on its own through DataPortalUpdate inside a transaction scope.
 */
using System;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Payment
{

    /// <summary>
    /// PaymentOrderTransPayU (Editable root object)
    /// </summary>

    [Serializable]
    [RunLocal(DataPortalOperation.None)]
    public sealed class PaymentOrderTransPayU : BusinessBase<PaymentOrderTransPayU>, IPaymentOrderTransEx
    {
        #region Properties

        #region IDPaymentOrderTrans

        private static IPropertyInfo<int> IDPaymentOrderTransProperty = RegisterProperty<int>(p => p.IDPaymentOrderTrans);
        public int IDPaymentOrderTrans
        {
            get { return ReadProperty<int>(IDPaymentOrderTransProperty); }
        }

        #endregion

        #region IDPaymentOrderTransStatePayU

        /// <summary>
        /// The Mapping metadata gives this property the name IDPaymentOrderTransState_PayU, which
        /// differs from the property's own name.
        /// </summary>
        private static IPropertyInfo<int> IDPaymentOrderTransStatePayUProperty = RegisterProperty<int>(p => p.IDPaymentOrderTransStatePayU, 
                                                                                                        new PropertyMetadata.Mapping("IDPaymentOrderTransState_PayU"));
        public int IDPaymentOrderTransStatePayU
        {
            get { return ReadProperty<int>(IDPaymentOrderTransStatePayUProperty); }
        }

        #endregion

       
        #endregion

        #region Factory methods

        /// <summary>
        /// Both values come only from the caller, because neither property has a public setter.
        /// </summary>
        public static PaymentOrderTransPayU New(int idPaymentOrderTrans, int idPaymentOrderTransStatePayU)
        {
            var criteria = new Criteria(idPaymentOrderTrans, idPaymentOrderTransStatePayU);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var savedObject = new PaymentOrderTransPayU();
                savedObject.Create(criteria);
                return savedObject;
            }
            else
                return DataPortal.Create<PaymentOrderTransPayU>(criteria);

        }

        #endregion

        #region Constructors

        private PaymentOrderTransPayU()
        {
            // require use of factory methods
        }


        private PaymentOrderTransPayU(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region Criteria

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDPaymentOrderTransProperty = RegisterProperty<int>(p => p.IDPaymentOrderTrans);
            public int IDPaymentOrderTrans
            {
                get { return ReadProperty<int>(IDPaymentOrderTransProperty); }
                private set { LoadProperty<int>(IDPaymentOrderTransProperty, value); }
            }


            private static IPropertyInfo<int> IDPaymentOrderTransStatePayUProperty = RegisterProperty<int>(p => p.IDPaymentOrderTransStatePayU);
            public int IDPaymentOrderTransStatePayU
            {
                get { return ReadProperty<int>(IDPaymentOrderTransStatePayUProperty); }
                private set { LoadProperty<int>(IDPaymentOrderTransStatePayUProperty, value); }
            }

            public Criteria(int idPaymentOrderTrans, int idPaymentOrderTransStatePayU)
            {
                this.IDPaymentOrderTrans = idPaymentOrderTrans;
                this.IDPaymentOrderTransStatePayU = idPaymentOrderTransStatePayU;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }

        #endregion

        #region DataPortal implementation

        /// <summary>
        /// No database call happens here; the row is written only when Update runs.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty(IDPaymentOrderTransProperty, criteria.IDPaymentOrderTrans);
            LoadProperty(IDPaymentOrderTransStatePayUProperty, criteria.IDPaymentOrderTransStatePayU);
        }

        internal void Update()
        {
            if (!this.IsDirty)
                return;
            // Unlike PaymentOrderTrans, there is no insert/update branch: the same procedure
            // handles both cases and receives the current user's id as IDUser.
            if (this.IsSelfDirty)
                Update<PaymentOrderTransPayU>("pPaymentOrderTrans_PayU_IU", new DataMap 
                    { 
                        { "IDUser", ApplicationContext.User.Identity.IDUser }
                    }, 
                    forceUpdates: true);
            // After MarkOld, a repeat Update with no changes returns at the IsDirty check.
            this.MarkOld();
        }

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }

        /// <summary>
        /// Explicit implementation, so callers holding only the interface, such as
        /// PaymentOrderTrans.Update, reach the internal Update.
        /// </summary>
        void IPaymentOrderTransEx.Update()
        {
            this.Update();
        }

        #endregion

    }

}
