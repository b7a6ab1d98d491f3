using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Serialization;
using AvalancheX.Data;
using AvalancheX.Services;
using VELVITO.Library.Common;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Mit ProjectCustomerCollection ist es möglich alle Projecte eines bestimmten Customers zu holen.
    /// </summary>
    [Serializable]
    [RunLocal(default(DataPortalOperation))]
    public sealed class ProjectCustomerCollection : BusinessListBase<ProjectCustomerCollection, ProjectCustomer>
    {
        #region Business Properties

        // IDCustomer
        private int _idCustomer = int.MinValue;
        /// <summary>
        /// Starts at int.MinValue until Create, Fetch or deserialization sets it.
        /// </summary>
        public int IDCustomer
        {
            get
            {
                return _idCustomer;
            }
            internal set
            {
                // Assigning the same value again does nothing, so the links are not marked dirty.
                if (!_idCustomer.Equals(value))
                {
                    _idCustomer = value;
                    foreach (ProjectCustomer projectCustomer in this)
                    {
                        // Keeps every link on the collection's customer id.
                        projectCustomer.IDCustomer = _idCustomer;
                    }
                }
            }
        }
        #endregion // Business Properties

        #region Public Methods

        /// <summary>
        /// Erstellt ein neues einzelnes ProjecCustomer in der ProjectCustomerCollection.
        /// </summary>
        /// <param name="idProject">Das IDProject des Projects.</param>
        /// <returns>ProjectCustomer.</returns>
        public ProjectCustomer AddNew(int idProject)
        {
            // Uses the current _idCustomer; a collection still at int.MinValue passes that value
            // to the new link.
            ProjectCustomer projectCustomer = ProjectCustomer.New(idProject, _idCustomer);
            base.Add(projectCustomer);
            return projectCustomer;
        }
        /// <summary>
        /// Erstellt eine neue ProjectCustomerCollection mit dem IDCustomer.
        /// </summary>
        /// <param name="idCustomer">Das IDCustomer des Customers.</param>
        /// <returns>Eine neue ProjectCustomerCollection.</returns>
        public static ProjectCustomerCollection New(int idCustomer)
        {
            return New(new Criteria(idCustomer));
        }

        /// <summary>
        /// Erstellt die ProjectCustomerCollection auf Basis der Criteria.
        /// </summary>
        /// <param name="criteria"><see cref="Criteria"/>Das Criteria.</param>
        /// <returns>Eine neue ProjectCustomerCollection.</returns>
        private static ProjectCustomerCollection New(Criteria criteria)
        {
            // On the server the object is built directly; elsewhere the data portal call goes
            // through DataPortalCreate.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ProjectCustomerCollection projectCustomerCollection = new ProjectCustomerCollection();
                projectCustomerCollection.Create(criteria);
                return projectCustomerCollection;
            }

            // Läuft die Applikation nicht aufm Server, wird die ProjectCustomerCollection über das DataPortal erstellt.
            return DataPortal.Create<ProjectCustomerCollection>(criteria);
        }

        /// <summary>
        /// Ladet Asynchron ein bestehendes ProjectCustomerCollection zurück via Datenbank.
        /// </summary>
        /// <param name="callback">Das daraus resultierende EventHandler.<see cref="EventHandler{T}"/></param>
        /// <param name="idCustomer">Das IDCustomer des Customers.</param>
        public static void Get(EventHandler<DataPortalResult<ProjectCustomerCollection>> callback, int idCustomer)
        {
            // The result or any error reaches the caller only through the callback.
            DataPortal.BeginFetch<ProjectCustomerCollection>(new Criteria(idCustomer), callback);
        }
        /// <summary>
        /// Ladet ein bestehendes ProjectCustomerCollection zurück via Datenbank.
        /// </summary>
        /// <param name="idCustomer">Das IDCustomer des Customers.</param>
        /// <returns>Ein ProjectCustomerCollection.</returns>
        public static ProjectCustomerCollection Get(int idCustomer)
        {
            return Get(new Criteria(idCustomer));
        }
        /// <summary>
        /// Ladet die ProjectCustomerCollection auf Basis der Criteria.
        /// </summary>
        /// <param name="criteria"><see cref="Criteria"/>Das Criteria.</param>
        /// <returns>Eine ProjectCustomerCollection.</returns>
        private static ProjectCustomerCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ProjectCustomerCollection projectCustomerCollection = new ProjectCustomerCollection();
                projectCustomerCollection.Fetch(criteria);
                return projectCustomerCollection;
            }

            // Läuft die Applikation nicht aufm Server, wird die ProjectCustomerCollection über das DataPortal geholt.
            return DataPortal.Fetch<ProjectCustomerCollection>(criteria);
        }
        /// <summary>
        /// Ladet Asynchron ein bestehendes ProjectCustomerCollection zurück via Datenbank.
        /// </summary>
        /// <param name="idCustomer">Das IDCustomer des Customers.</param>
        /// <returns>Ein Task.<see cref="Task{T}"/></returns>
        public static Task<ProjectCustomerCollection> GetAsync(int idCustomer)
        {
            Criteria criteria = new Criteria(idCustomer);
            // On the server the fetch runs on a thread-pool thread; elsewhere the data portal does
            // it asynchronously.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return System.Threading.Tasks.Task.Run(() =>
                {
                    ProjectCustomerCollection projectCustomerCollection = new ProjectCustomerCollection();
                    projectCustomerCollection.Fetch(criteria);
                    return projectCustomerCollection;
                });
            }
            return DataPortal.FetchAsync<ProjectCustomerCollection>(criteria);
        }

        #endregion // Public Methods

        #region Constructors
        /// <summary>
        /// Erstellt ein neues ProjectCustomerCollection.
        /// </summary>
        private ProjectCustomerCollection() { /* Suppress creation from outside */ }
        /// <summary>
        /// Serialisierungskonstruktor für eine ProjectCustomerCollection.
        /// </summary>
        private ProjectCustomerCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion // Constructors

        #region Serialization
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // _idCustomer is a plain field, not a registered property, so it has to be written to
            // the state by hand.
            info.AddValue("_idCustomer", _idCustomer);
        }
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // State without the key leaves _idCustomer at int.MinValue instead of failing.
            if (info.GetNameSet().Contains("_idCustomer"))
            {
                _idCustomer = info.GetValue<int>("_idCustomer");
            }
        }
        #endregion // Serialization

        #region Database Calls
        /// <summary>
        /// Erstellt ein neue ProjectCustomerCollection.
        /// </summary>
        /// <param name="criteria">Criteria mit dem IDCustomer.</param>
        private void Create(Criteria criteria)
        {
            _idCustomer = criteria.IDCustomer;
        }
        /// <summary>
        /// Holt die vorhandenen Projecte vom entsprechenden Customer in der Collection ProjectCustomerCollection.
        /// </summary>
        /// <param name="criteria">Criteria mit dem IDCustomer.</param>
        private void Fetch(Criteria criteria)
        {
            _idCustomer = criteria.IDCustomer;
            // Each row becomes a link through ProjectCustomer.Get, which also loads that link's
            // credentials.
            Fetch("pProjectCustomer_S", criteria, ProjectCustomer.Get);
        }
        /// <summary>
        /// Updatet die Daten in der Datenbank mit diversen Stored Procedures.
        /// </summary>
        internal void Update()
        {
            // Change notifications are batched while the list is saved.
            using (this.CollectionChangedBatch(false))
            {
                // Deletions go first, so a removed link is gone before the remaining links are
                // saved. DeleteSelf skips links that are new or unchanged.
                foreach (ProjectCustomer projectCustomers in DeletedList)
                {
                    projectCustomers.DeleteSelf();
                }
                // Emptying DeletedList keeps a second Update from deleting the same links again.
                DeletedList.Clear();
                foreach (ProjectCustomer projectCustomers in this)
                {
                    projectCustomers.Update();
                }
            }
        }
        /// <summary>
        /// Wird aufgerufen um ein neues Objekt zu erstellen.
        /// </summary>
        /// <param name="criteria">Criteria mit dem IDCustomer</param>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }
        /// <summary>
        /// Wird aufgerufen um die Daten aus der Datenbank zu holen.
        /// </summary>
        /// <param name="criteria">Criteria mit dem IDCustomer</param>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        /// <summary>
        /// Wird aufgerufen um Daten in der Datenbank zu aktualisiern.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // Deletions and saves for all links commit as one; an exception before Complete leaves
            // the transaction uncompleted.
            using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                transactionScope.Complete();
            }
        }
        #endregion // Database Calls
        #region Criteria

        /// <summary>
        /// Criteria für Objekt der ProjectCustomerCollection.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Property Definitions
            // IDCustomer
            private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
            public int IDCustomer
            {
                get { return ReadProperty(IDCustomerProperty); }
                private set { LoadProperty(IDCustomerProperty, value); }
            }
            #endregion // Property Definitions

            #region Constructors
            public Criteria(int idCustomer)
            {
                IDCustomer = idCustomer;
            }

            /// <summary>
            /// Serialisierungskonstruktor für ein Objekt.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
            #endregion // Constructors
        }
        #endregion // Criteria
    }
}
