/*
 * Service is an Item whose creation sets IDObjectType to 2020 and checks that rule, while fetch,
 * update and delete reuse Item's logic. New and NewAsync build a new instance either in-process on
 * the server or through DataPortal. Get with a callback fetches through DataPortal, while Get with
 * only an id returns an instance holding just that id with no data access. Saves and deletes run
 * the inherited logic inside a transaction scope.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Item
{
    [Serializable()]
    public class Service : Item
    {
        #region Methods

        public static Service New(int idCatalog)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                Service service = new Service();
                service.Create(new Criteria(idCatalog, false, int.MinValue, ""));
                return service;
            }
            else
            {
                return DataPortal.Create<Service>(new Criteria(idCatalog, false, int.MinValue, ""));
            }
        }


        public static Task<Service> NewAsync(int idCatalog)
        {
            return DataPortal.CreateAsync<Service>(new Criteria(idCatalog, false, int.MinValue, ""));
        }

       
        public static void Get(EventHandler<DataPortalResult<Service>> callback, int idItem)
        {
            DataPortal.BeginFetch<Service>(new Criteria(idItem, int.MinValue), callback);
        }

        
        /// <summary>
        /// No data is read: the instance only has IDItemProperty loaded and MarkOld called, so
        /// every other property keeps what the parameterless constructor leaves.
        /// </summary>
        public static Service Get(int idItem)
        {
            return new Service(idItem);
        }

        private Service(int idItem)
            : this()
        {
            LoadProperty(IDItemProperty, idItem);
            MarkOld();
        }

        #endregion

        #region Constructors

        // called to deserialize object

        protected Service(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected Service()
        { /* Require use of factory methods */ }

        /// <summary>
        /// base.Create runs first, so 2020 replaces any IDObjectType it may have loaded, and the
        /// rule check then sees the final value.
        /// </summary>
        protected override void Create(Criteria criteria)
        {
            base.Create(criteria);

            LoadProperty(IDObjectTypeProperty, 2020);

            ValidationRules.CheckRules(IDObjectTypeProperty);
        }

        private void Create(DataMap map)
        {
            FetchValues(map);
        }

        public override void Update()
        {
            base.Update();
        }

        protected override void DeleteSelf()
        {
            base.DeleteSelf();
        }

        #endregion

        #region Data Access

        protected override void DataPortalCreate(object criteria)
        {
            // Calls the override Create, so the type 2020 is applied on this path as well.
            Create((Criteria)criteria);
        }


        // called to fetch data from the database
        protected override void DataPortalFetch(object criteria)
        {
            base.Fetch((Criteria)criteria);
        }

        // called to save data to the database
        protected override void DataPortalUpdate()
        {
            // Complete runs only after Update returns; if Update throws, the scope is disposed
            // without Complete.
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        protected override void DataPortalDeleteSelf()
        {
            // Same pattern as the update path, so Complete is reached only when DeleteSelf returns
            // without throwing.
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                scope.Complete();
            }
        }

        #endregion
    }
}
