/*
 * Holds the logins of one customer in one project and keeps the project and customer ids that new
 * items receive. When the execution location is Local, the factories run Create or Fetch in place.
 * Otherwise they send the criteria through the DataPortal, which calls back into DataPortalCreate
 * or DataPortalFetch. Fetch fills the list from a stored procedure, turning each row into an item
 * through ProjectCustomerAuthentication.Get. Saving goes through DataPortalUpdate, which runs
 * Update inside a transaction scope: deleted items are removed first, then each remaining item
 * writes itself.
 */
using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Transport;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Serialization;
using AvalancheX.Services;


namespace VELVITO.Library.Common
{
    [Serializable]
    [RunLocalAttribute]
    public sealed class ProjectCustomerAuthenticationCollection : BusinessListBase<ProjectCustomerAuthenticationCollection, ProjectCustomerAuthentication>
    {
        /// <summary>
        /// Int32.MinValue means not yet set; Create, Fetch and OnSetState assign it.
        /// </summary>
        private int _idProject = Int32.MinValue;
        public int IDProject
        {
            get
            {
                return _idProject;
            }
        }

        private int _idCustomer = Int32.MinValue;
        public int IDCustomer
        {
            get
            {
                return _idCustomer;
            }
            // Changing the id rewrites it on every held item; assigning the current value again
            // changes nothing.
            internal set
            {
                if (!_idCustomer.Equals(value))
                {
                    _idCustomer = value;

                    foreach (var item in this)
                    {
                        item.IDCustomer = _idCustomer;
                    }
                }
            }
        }

        /// <summary>
        /// Int32.MinValue makes PasswordHash take the algorithm from the project entry.
        /// </summary>
        public ProjectCustomerAuthentication AddNew(string login, string password)
        {
            return AddNew(login, password, Int32.MinValue);
        }

        /// <summary>
        /// Hashes first so the lookup can compare stored values. An item with the same login and
        /// the same stored value is returned unchanged; otherwise a new item is built from the
        /// hash, salt and algorithm id and appended. Both comparisons use string.Equals, which is
        /// case-sensitive and ordinal.
        /// </summary>
        public ProjectCustomerAuthentication AddNew(string login, string password, int idHashAlgo)
        {
            (int hashAlgo, string passwordHash, string salt) =
                ProjectCustomerAuthentication.PasswordHash(IDProject, password, idHashAlgo);

            ProjectCustomerAuthentication item = this.FirstOrDefault(p => (p.Login.Equals(login) &&
                         p.Password.Equals(passwordHash)));
            if (item == null)
            {
                item = ProjectCustomerAuthentication.New(_idProject, _idCustomer, login, passwordHash, salt, hashAlgo);
                this.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Matches by login only. An existing item gets the password through its setter, which
        /// rehashes it with a new salt; a new item hashes it during Create.
        /// </summary>
        public ProjectCustomerAuthentication AddOrUpdate(string login, string password)
        {
            ProjectCustomerAuthentication item = this.FirstOrDefault(p => (p.Login.Equals(login)));
            if (item == null)
            {
                item = ProjectCustomerAuthentication.New(_idProject, _idCustomer, login, password);
                this.Add(item);
            }
            else
            {
                item.Password = password;
            }
            return item;
        }

        /// <summary>
        /// Works like AddOrUpdate but takes a hash that is already computed, so neither path hashes
        /// again. An existing item has its hash, salt and algorithm id replaced through
        /// SetPasswordHash.
        /// </summary>
        public ProjectCustomerAuthentication AddOrUpdateWithSalt(string login, string passwordHash, string salt, int idHashAlgo)
        {
            ProjectCustomerAuthentication item = this.FirstOrDefault(p => (p.Login.Equals(login)));
            if (item == null)
            {
                item = ProjectCustomerAuthentication.New(_idProject, _idCustomer, login, passwordHash, salt, idHashAlgo);
                this.Add(item);
            }
            else
            {
                item.SetPasswordHash(passwordHash, salt, idHashAlgo);
            }
            return item;
        }

        #region Factory Methods

        public static ProjectCustomerAuthenticationCollection New(int idProject, int idCustomer)
        {
            return ProjectCustomerAuthenticationCollection.New(new Criteria(idProject, idCustomer));
        }

        static ProjectCustomerAuthenticationCollection New(Criteria criteria)
        {
            // When running Local, the collection is created in this process; otherwise
            // DataPortal.Create carries the criteria, and the call ends in DataPortalCreate.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Local)
            {
                var item = new ProjectCustomerAuthenticationCollection();
                item.Create(criteria);
                return item;
            }
            else
            {
                return DataPortal.Create<ProjectCustomerAuthenticationCollection>(criteria);
            }
        }

        /// <summary>
        /// Asynchronous form: the result or error reaches the callback through BeginFetch instead
        /// of a return value.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ProjectCustomerAuthenticationCollection>> callback, int idProject, int idCustomer)
        {
            DataPortal.BeginFetch<ProjectCustomerAuthenticationCollection>(new Criteria(idProject, idCustomer), 
                callback);
        }

        public static ProjectCustomerAuthenticationCollection Get(int idProject, int idCustomer)
        {
            return ProjectCustomerAuthenticationCollection.Get(new Criteria(idProject, idCustomer));
        }

        /// <summary>
        /// This criteria holds logins instead of a customer id, yet Fetch still copies the
        /// criteria's IDCustomer into _idCustomer.
        /// </summary>
        public static ProjectCustomerAuthenticationCollection Get(int idProject,
            string[] logins)
        {
            return ProjectCustomerAuthenticationCollection.Get(new Criteria(idProject, logins));
        }

        static ProjectCustomerAuthenticationCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Local)
            {
                var item = new ProjectCustomerAuthenticationCollection();
                item.Fetch(criteria);
                return item;
            }
            else
            {
                return DataPortal.Fetch<ProjectCustomerAuthenticationCollection>(criteria);
            }
        }

        #endregion

        #region Constructors

        private ProjectCustomerAuthenticationCollection() { }

        private ProjectCustomerAuthenticationCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

    #endregion

        #region Serialization

        /// <summary>
        /// The two ids are plain fields, not registered properties, so they are written to and read
        /// from the state by hand.
        /// </summary>
        protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idProject", _idProject);
            info.AddValue("_idCustomer", _idCustomer);
        }

        protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
        {
            base.OnSetState(info);

            // Each key is read only if it is present; a missing key leaves that field's current
            // value unchanged.
            var names = info.GetNameSet();
            if (names.Contains("_idProject"))
            {
                _idProject = info.GetValue<int>("_idProject");
            }
            if (names.Contains("_idCustomer"))
            {
                _idCustomer = info.GetValue<int>("_idCustomer");
            }
        }

        #endregion

        #region Criteria

        [Serializable]
        sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            public int IDProject
            {
                get { return ReadProperty(IDProjectProperty); }
                private set { LoadProperty(IDProjectProperty, value); }
            }
            private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
            public int IDCustomer
            {
                get { return ReadProperty(IDCustomerProperty); }
                private set { LoadProperty(IDCustomerProperty, value); }
            }
            private static readonly IPropertyInfo<string[]> LoginsProperty = RegisterProperty<string[]>(p => p.Logins);
            public string[] Logins
            {
                get { return ReadProperty(LoginsProperty); }
                private set { LoadProperty(LoginsProperty, value); }
            }

            public Criteria(int idProject, int idCustomer)
            {
                IDProject = idProject;
                IDCustomer = idCustomer;
            }

            public Criteria(int idProject, string[] logins)
            {
                IDProject = idProject;
                Logins = logins;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// Only records the ids; a new collection starts with no items.
        /// </summary>
        private void Create(Criteria criteria)
        {
            _idProject = criteria.IDProject;
            _idCustomer = criteria.IDCustomer;
        }

        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            _idProject = criteria.IDProject;
            _idCustomer = criteria.IDCustomer;

            // The criteria goes to pProjectCustomerAuthentication_S, and each returned row is
            // passed to ProjectCustomerAuthentication.Get, which builds an item and marks it old.
            Fetch("pProjectCustomerAuthentication_S", criteria, ProjectCustomerAuthentication.Get);
        }

       internal void Update()
      {
        // Change notifications are batched while the list is saved. Deletions run before the
        // remaining items are written, and DeletedList is cleared afterwards so a second save does
        // not delete the same items again.
        using (CollectionChangedBatch())
        {

                foreach (ProjectCustomerAuthentication deleted in DeletedList)
                    deleted.DeleteSelf();

                DeletedList.Clear();

          foreach (var item in this)
          {
              item.Update();
          }
        }
      }

    protected override void DataPortalCreate(object criteria)
    {
      Create((Criteria)criteria);
    }

    protected override void DataPortalFetch(object criteria)
    {
      Fetch((Criteria)criteria);
    }
    
    protected override void DataPortalUpdate()
    {
            // scope.Complete is reached only if Update does not throw; an exception leaves the
            // using block without completing the scope.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                this.Update();
                scope.Complete();
            }
        }

        #endregion
    }
}
