using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using System;
using System.Linq;
using AvalancheX.Transport.Client;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
  /// <summary>
  /// FlowWorkSource (editable child object).<br/>
  /// This is a generated <see cref="FlowWorkSource"/> business object.
  /// </summary>
  /// <remarks>
  /// This class is an item of <see cref="FlowWorkSourceCollection"/> collection.
  /// </remarks>
  [Serializable]
  public sealed class FlowWorkSource : BusinessBase<FlowWorkSource>
  {
    #region Properties

    /// <summary>
    /// Read-only outside the object: the value is set only by Create or by a fetch from the
    /// database.
    /// </summary>
    private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);

    /// <summary>
    /// Gets the IDFlow.
    /// </summary>
    /// <value>The IDFlow.</value>
    public int IDFlow
    {
      get { return this.ReadProperty(IDFlowProperty); }
    }

    private static IPropertyInfo<int> IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);

    /// <summary>
    /// Gets the IDWorkSource.
    /// </summary>
    /// <value>The IDWorkSource.</value>
    public int IDWorkSource
    {
      get { return this.ReadProperty(IDWorkSourceProperty); }
    }        

    #endregion

    #region Business methods
    
    /// <summary>
    /// Creates an object.
    /// </summary>
    internal static FlowWorkSource New(int idFlow, int idWorkSource)
    {
      var child = new FlowWorkSource();
      // The new child keeps IsNew, so its first Update inserts it and DeleteSelf before saving
      // does nothing.
      child.Create(new Criteria(idFlow, idWorkSource));
      return child;
    }

    /// <summary>
    /// Loads a <see cref="FlowWorkSource"/> object from the database.
    /// </summary>
    internal static FlowWorkSource Get(DataMap map)
    {
      return new FlowWorkSource(map);
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Loads property values from the database.
    /// </summary>
    private FlowWorkSource(DataMap map) 
    {
      this.Fetch(map);
    }
    
    /// <summary>
    /// For internal use.
    /// </summary>
    private FlowWorkSource() 
    { /* Use factory methods instead */ }

    /// <summary>
    /// Used on server side after object was deserialized.
    /// </summary>
    private FlowWorkSource(SerializationInfo info, StreamingContext context) : base(info, context)
     { /* Used for deserialization */ }

    #endregion

    #region Data Access

    /// <summary>
    /// Creates <see cref="FlowWorkSource"/> object and loads default values.
    /// </summary>
    private void Create(Criteria criteria)
    {
      this.LoadProperty<int>(IDFlowProperty, criteria.IDFlow);
      this.LoadProperty<int>(IDWorkSourceProperty, criteria.IDWorkSource);
    }

    /// <summary>
    /// Loads <see cref="FlowWorkSource"/> object from the database.
    /// </summary>
    private void Fetch(DataMap map)
    {
      this.FetchValues(map);
      // Loaded rows are marked old so an unchanged row is not written back on save.
      this.MarkOld();
    }

    [Serializable]
    private sealed class Criteria : CriteriaBase<Criteria>
    {   
      private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
      public int IDFlow
      {
        get { return ReadProperty(IDFlowProperty); }
        private set { LoadProperty(IDFlowProperty, value); }
      }

      private static IPropertyInfo<int> IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);
      public int IDWorkSource
      {
        get { return ReadProperty(IDWorkSourceProperty); }
        private set { LoadProperty(IDWorkSourceProperty, value); }
      }
      
      public Criteria(int idFlow, int idWorkSource)
      {
        this.IDFlow = idFlow;
        this.IDWorkSource = idWorkSource;
      }
      
      private Criteria(SerializationInfo info, StreamingContext context)
       : base(info, context)
      { /* Used for deserialization */ }
    }
    
    /// <summary>
    /// Updates in the database.
    /// </summary>
    internal void Update()
    {
      // if we're not dirty then don't update the database
      if (!this.IsDirty)
        return;

      // A child that is dirty only because of its own children skips the write but is still marked
      // old below.
      if (this.IsSelfDirty)
        base.Update("pFlowWorkSource_IU", -1, true); // triggery nemuzou instntly commit

      // Marking old after saving means a second Update with no changes does nothing.
      this.MarkOld();
    }

    /// <summary>
    /// Self deletes the <see cref="FlowWorkSource"/> object from database.
    /// </summary>
    internal void DeleteSelf()
    {
      // if we're not dirty then don't update database
      if (!this.IsDirty || this.IsNew)
        return;

      // Marking new after deleting means a repeated DeleteSelf call is skipped.
      base.Update("pFlowWorkSource_D", -1, true); // triggery nemuzou instntly commit
      this.MarkNew();      
    }
    #endregion
  }
}
