using System;
using AvalancheX.Data;
using AvalancheX.Services;


namespace VELVITO.Library.Item
{
    public partial class ServiceEdit
    {
        #region Factory Methods

        #region New

        /// <summary>
        /// Create a new object.
        /// </summary>
        protected override void DataPortalCreate(Object criteria)
        {
            Create((Criteria)criteria);
        }
        #endregion New

        #region Fetch

        /// <summary>
        /// Load an existing object from the database based on the criteria.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        protected override void DataPortalFetch(Object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion Fetch

        #region Update

        /// <summary>
        /// Save the object to the database.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            // Item, children and the export queue entry commit together; if anything throws,
            // Complete is skipped and the whole save rolls back.
            using (var tr = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                tr.Complete();
            }
        }

        #endregion Update

        #region Delete Self
        /// <summary>
        /// Self deletion.
        /// </summary>
        protected override void DataPortalDeleteSelf()
        {
            using (var tr = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                // The delete runs in its own transaction and is committed only when it does not
                // throw.
                DeleteSelf();
                tr.Complete();
            }
           
        }
        #endregion DeleteSelf
        #endregion Factory Methods
    }
}
