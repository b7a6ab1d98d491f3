using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// FlowWork collection (editable child list).<br/>
    /// This is a generated <see cref="FlowWorkCollection"/> business object.
    /// </summary>
    [Serializable]
    public sealed class FlowWorkCollection : FlowCollection<FlowWorkCollection, FlowWork>
    {
        #region Methods
        /// <summary>
        /// Add FlowWork to the collection.
        /// </summary>
        public FlowWork Add(int idWorkPlan)
        {
            // Passes int.MinValue as the requirement id, which this code uses as the "no value"
            // marker for int fields.
            return this.Add(idWorkPlan, int.MinValue);
        }

        /// <summary>
        /// Add FlowWork to the collection.
        /// </summary>
        public FlowWork Add(int idWorkPlan, int idWorkRequirement)
        {
            // The row number comes from GetNewRowNumber, so rows added here are numbered by the
            // parent document when there is one, not only within this list.
            FlowWork newObj = VELVITO.Library.Doc.FlowWork.New(this.IDDoc, this.GetNewRowNumber(), idWorkPlan, idWorkRequirement);
            base.Add(newObj);
            return newObj;
        }

        /// <summary>
        /// Add FlowWork to the collection.
        /// </summary>
        public Task<FlowWork> AddAsync(int idWorkPlan)
        {
            // Same int.MinValue "no requirement" marker as the synchronous overload.
            return this.AddAsync(idWorkPlan, int.MinValue);
        }

        /// <summary>
        /// Add FlowWork to the collection.
        /// </summary>
        public async Task<FlowWork> AddAsync(int idWorkPlan, int idWorkRequirement)
        {
            // Row number is taken before the await, so two overlapping calls can each read a
            // number before either item is added to the list.
            FlowWork newObj = await VELVITO.Library.Doc.FlowWork.NewAsync(this.IDDoc, this.GetNewRowNumber(), idWorkPlan, idWorkRequirement);
            this.Add(newObj);
            return newObj;
        }

        /// <summary>
        /// Checks if requested IDWorkPlan was removed from this collection.
        /// </summary>
        public bool ContainsDeleted(int idWorkPlan)
        {
            // Only looks at rows removed from the list and still pending deletion; rows still in
            // the list are not checked.
            return this.DeletedList.Any(i => i.IDWorkPlan == idWorkPlan);
        }

        /// <summary>
        /// Gets IDWorkPlan for all records that are deleted from this collection.
        /// </summary>
        public int[] GetDeletedIDWorkPlanList()
        {
            // Duplicates are kept: a work plan removed twice appears twice.
            return this.DeletedList.Select(i => i.IDWorkPlan).ToArray();
        }

        /// <summary>
        /// Row numbers are delegated to the owning document when the parent implements IDocBiz, so
        /// numbering stays unique across all of that document's row lists; a detached collection
        /// falls back to the base numbering.
        /// </summary>
        public override int GetNewRowNumber()
        {
            IDocBiz parent = this.Parent as IDocBiz;
            
            return parent == null ? base.GetNewRowNumber() : parent.GetNewRowNumber();
        }

        /// <summary>
        /// Creates an empty <see cref="FlowWorkCollection"/> collection.
        /// </summary>
        /// <remarks>
        /// Used by dependency container when requesting a new instance.
        /// </remarks>
        public static FlowWorkCollection Empty()
        {
            return new FlowWorkCollection();
        }

        /// <summary>
        /// Creates a new <see cref="FlowWorkCollection"/> object.
        /// </summary>
        public static void New(EventHandler<DataPortalResult<FlowWorkCollection>> callback, int idDoc)
        {
            // This fetches with CreateCriteria rather than creating, so the asynchronous New
            // returns the stored rows, the same as Get.
            DataPortal.BeginFetch<FlowWorkCollection>(new CreateCriteria(idDoc), callback);
        }

        /// <summary>
        /// Creates a new <see cref="FlowWorkCollection"/> object.
        /// </summary>
        public static FlowWorkCollection New(int idDoc)
        {
            return VELVITO.Library.Doc.FlowWorkCollection.New(new CreateCriteria(idDoc));
        }

        /// <summary>
        /// On the server the object is built in place, which avoids a second trip through the data
        /// portal; elsewhere the call goes through the portal.
        /// </summary>
        static FlowWorkCollection New(CreateCriteria criteria)
        {
            // when already on the server, create directly
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new FlowWorkCollection();
                obj.Create(criteria);
                return obj;
            }
            else
                return DataPortal.Create<FlowWorkCollection>(criteria);
        }

        /// <summary>
        /// Gets <see cref="FlowWork"/> collection.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<FlowWorkCollection>> callback, int idDoc)
        {
            DataPortal.BeginFetch<FlowWorkCollection>(new CreateCriteria(idDoc), callback);
        }

        /// <summary>
        /// Gets <see cref="FlowWork"/> collection.
        /// </summary>
        public static FlowWorkCollection Get(int idDoc)
        {
            return VELVITO.Library.Doc.FlowWorkCollection.Get(new CreateCriteria(idDoc));
        }

        static FlowWorkCollection Get(CreateCriteria criteria)
        {
            // when already on the server, fetch directly
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new FlowWorkCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
                return DataPortal.Fetch<FlowWorkCollection>(criteria);
        }

        #endregion

        #region Serialization

        private FlowWorkCollection()
        { /* Require use of factory methods */ }

        /// <summary>
        /// The factory that turns one data row into a child item, handed to the base class for
        /// loading.
        /// </summary>
        protected override Func<DataMap, FlowWork> GetGetChildMethod()
        {
            return FlowWork.Get;
        }

        /// <summary>
        /// Used on server side after object was deserialized.
        /// </summary>
        private FlowWorkCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        { /* Used for deserialization */ }

        #endregion

        #region Data Access

        /// <summary>
        /// Loads a <see cref="FlowWorkCollection"/> collection from the database.
        /// </summary>
        protected override void Fetch(CreateCriteria criteria)
        {
            // The base fetch runs first; the IDDoc read on the next line relies on it having set
            // _idDoc from the criteria.
            base.Fetch(criteria);
            var map = new DataMap() { { "IDDoc", this._idDoc } };
            // Rows come from pFlowWorkPlan_S filtered by document id only.
            base.Fetch("pFlowWorkPlan_S", map, FlowWork.Get);
        }

        /// <summary>
        /// Update collection in database using stored procedure.
        /// </summary>
        protected override void UpdateCore()
        {
            // Conflict state is cleared on every item before saving, so a conflict left over from
            // an earlier attempt does not block this save.
            foreach (FlowWork item in this)
                item.ClearConflict();

            base.UpdateCore();
        }

        #endregion
    }
}
