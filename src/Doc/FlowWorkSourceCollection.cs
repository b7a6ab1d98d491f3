using AvalancheX;
using AvalancheX.Business.FieldManager;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Transport.Client;
using AvalancheX.Data;

namespace VELVITO.Library.Doc
{
  /// <summary>
  /// FlowWorkSourceCollection (editable child list).<br/>
  /// This is a generated <see cref="FlowWorkSourceCollection"/> business object.
  /// </summary>
  /// <remarks>
  /// This class is an item of <see cref="Flow"/> collection.
  /// </remarks>
  [Serializable]  
  public sealed class FlowWorkSourceCollection : BusinessListBase<FlowWorkSourceCollection, FlowWorkSource>
  {
    #region Methods

    /// <summary>
    /// Add <see cref="FlowWorkSource"/> to the collection.
    /// </summary>
    public FlowWorkSource AddNew(int idFlow, int idWorkSource)
    {
      // int.MinValue is the "no value" marker, so neither id may carry it; the exception message
      // holds the parameter name.
      if (idFlow == int.MinValue)
      {
        throw new ArgumentException("idFlow");
      }
      if (idWorkSource == int.MinValue)
      {
        throw new ArgumentException("idWorkSource");
      }

      FlowWorkSource item = FlowWorkSource.New(idFlow, idWorkSource);
      this.Add(item);
      return item;
    }

    /// <summary>
    /// Creates a new <see cref="FlowWorkSourceCollection"/> object.
    /// </summary>
    public static FlowWorkSourceCollection New()
    {
        // Built directly with no database access; the list starts empty.
        return new FlowWorkSourceCollection();
    }

    /// <summary>
    /// Gets <see cref="FlowWorkSourceCollection"/> collection.
    /// </summary>
    public static void Get(EventHandler<DataPortalResult<FlowWorkSourceCollection>> callback, int idDoc)
    {
        // IDDoc selects every work source for all flow items of the document, not for a single
        // flow item.
        DataPortal.BeginFetch<FlowWorkSourceCollection>(new Criteria(idDoc), callback);
    }

    /// <summary>
    /// Gets <see cref="FlowWorkSourceCollection"/> collection.
    /// </summary>
    public static FlowWorkSourceCollection Get(int idDoc)
    {
        return Get(new Criteria(idDoc));
    }

    /// <summary>
    /// On the server the fetch runs in place, avoiding a second trip through the data portal.
    /// </summary>
    private static FlowWorkSourceCollection Get(Criteria criteria)
    {
        // when already on the server, fetch directly
        if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        {
            var obj = new FlowWorkSourceCollection();
            obj.Fetch(criteria);
            return obj;
        }
        else
            return DataPortal.Fetch<FlowWorkSourceCollection>(criteria);
    }

    /// <summary>
    /// Gets <see cref="FlowWorkSourceCollection"/> collection.
    /// </summary>
    public static Task<FlowWorkSourceCollection> GetAsync(int idDoc)
    {
        // Unlike the synchronous Get, this always goes through the data portal, even when it is
        // already running on the server.
        return DataPortal.FetchAsync<FlowWorkSourceCollection>(new Criteria(idDoc));
    }

    #endregion

    #region Serialization

    /// <summary>
    /// For internal use.
    /// </summary>
    private FlowWorkSourceCollection()
    { /* Require use of factory methods */ }

    /// <summary>
    /// Used on server side after object was deserialized.
    /// </summary>
    private FlowWorkSourceCollection(SerializationInfo info, StreamingContext context) : base(info, context)
     { /* Used for deserialization */ }

    #endregion

    #region Data Access

    [Serializable]
    private sealed class Criteria : CriteriaBase<Criteria>
    {
        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

        public int IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
            private set { LoadProperty(IDDocProperty, value); }
        }

        public Criteria(int idDoc)
        {
            IDDoc = idDoc;
        }

        private Criteria(SerializationInfo info, StreamingContext context)
         : base(info, context)
        { /* Used for deserialization */ }
    }

    /// <summary>
    /// Loads the <see cref="FlowWorkSourceCollection"/> collection from the database.
    /// </summary>
    private void Fetch(Criteria criteria)
    {
      this.Fetch("pFlowWorkSource_S", criteria, FlowWorkSource.Get);
    }

    /// <summary>
    /// Update all child objects.
    /// </summary>
    public void Update()
    {
      // disables events for the duration of the batch
      using (CollectionChangedBatch(false))
      {
        // delete all objects that should be deleted from database
        foreach (FlowWorkSource Object in this.DeletedList)
          Object.DeleteSelf();  // delete records marked by IsDeleted (update with IsDelete=1)

        // clean deleted object list
        this.DeletedList.Clear();

        // save all changed and new objects
        foreach (FlowWorkSource Object in this)
          Object.Update();    // save one object
      }
    }

    #region DataPortal methods

    protected override void DataPortalFetch(object criteria)
    {
      this.Fetch((Criteria)criteria);
    }

    protected override void DataPortalUpdate()
    {
      // Deletes and saves share one transaction; without Complete, an exception leaves the scope
      // uncommitted.
      using (var ctx = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        this.Update();
        ctx.Complete();
      }
    }
    #endregion

    #endregion
  }
}
