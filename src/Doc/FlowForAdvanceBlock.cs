/*
 * Models an advance-block flow: the debt-side entry that ties a document row to an advance flow
 * and stays out of the document price. New builds it from criteria holding the advance flow id. On
 * the server it creates directly, elsewhere through the data portal, and Get builds it from a
 * DataMap. Create adds the advance flow id on top of the base debt create. Update saves the base
 * first, then this type's own row through a stored procedure, and marks the object old.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;

namespace VELVITO.Library
{
  namespace Doc
  {
    [Serializable()]
    public sealed class FlowForAdvanceBlock : FlowForDebt
    {
      /// <summary>
      /// Unlike the other ids here, it is registered without Insert or Update metadata and has an
      /// internal setter.
      /// </summary>
      private static readonly IPropertyInfo<int> IDFlowDebtProperty =
        RegisterProperty<int>(p => ((FlowForAdvanceBlock) p).IDFlowDebt);

      private static readonly IPropertyInfo<int> IDFlowAdvanceProperty =
        RegisterProperty<int>(p => ((FlowForAdvanceBlock) p).IDFlowAdvance,
          new PropertyMetadata.Insert(false),
          new PropertyMetadata.Update(false));

      private static readonly IPropertyInfo<int> IDDocAdvanceProperty =
        RegisterProperty<int>(p => ((FlowForAdvanceBlock) p).IDDocAdvance,
          new PropertyMetadata.Insert(false),
          new PropertyMetadata.Update(false));

      private static readonly IPropertyInfo<string> DocNumberAdvanceProperty =
        RegisterProperty<string>(
          p => ((FlowForAdvanceBlock) p).DocNumberAdvance,
          new PropertyMetadata.Insert(false),
          new PropertyMetadata.Update(false));

      private static readonly IPropertyInfo<DateTime>
        DocDocDateAdvanceProperty =
          RegisterProperty<DateTime>(
            p => ((FlowForAdvanceBlock) p).DocDocDateAdvance,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

      public override bool CalcVAT => true;

      /// <summary>
      /// Both ids can be set only from inside the assembly, and they go through SetProperty rather
      /// than LoadProperty.
      /// </summary>
      public int IDFlowDebt
      {
        get => ReadProperty(IDFlowDebtProperty);
        internal set =>
          SetProperty(IDFlowDebtProperty, value, (Action<int, int>) null);
      }

      public int IDFlowAdvance
      {
        get => ReadProperty(IDFlowAdvanceProperty);
        internal set =>
          SetProperty(IDFlowAdvanceProperty, value, (Action<int, int>) null);
      }

      public int IDDocAdvance => ReadProperty(IDDocAdvanceProperty);

      public string DocNumberAdvance => ReadProperty(DocNumberAdvanceProperty);

      public DateTime DocDocDateAdvance =>
        ReadProperty(DocDocDateAdvanceProperty);

      /// <summary>
      /// Excluded from the document price, while FlowForAdvanceApply reports true.
      /// </summary>
      public override bool IsIncludedInDocPrice => false;

      protected override void AddBusinessRules()
      {
        base.AddBusinessRules();
      }

      /// <summary>
      /// Internal factory. The price defaults to 0 when omitted.
      /// </summary>
      internal static FlowForAdvanceBlock New(int idFlowAdvance, int idDoc,
        int rowNumber, int idTaxVat, decimal taxVATRate, decimal price = 0m)
      {
        return New(new Criteria(idFlowAdvance, idDoc, rowNumber, idTaxVat,
          taxVATRate, price));
      }

      private static FlowForAdvanceBlock New(Criteria criteria)
      {
        if (ApplicationContext.ExecutionLocation ==
            ApplicationContext.ExecutionLocations.Server)
        {
          FlowForAdvanceBlock flow = new FlowForAdvanceBlock();
          flow.Create(criteria);
          return flow;
        }

        return AvalancheX.Transport.Client.DataPortal
          .Create<FlowForAdvanceBlock>(criteria);
      }

      internal static FlowForAdvanceBlock Get(DataMap map)
      {
        return new FlowForAdvanceBlock(map);
      }

      private FlowForAdvanceBlock(DataMap map) : base(map)
      {
      }

      private FlowForAdvanceBlock()
      {
      }

      private FlowForAdvanceBlock(SerializationInfo info,
        StreamingContext context) : base(info, context)
      {
      }

      /// <summary>
      /// The criteria are cast to this type's own Criteria to read IDFlowAdvance, so they must come
      /// from New.
      /// </summary>
      protected override void Create(
        Flow<FlowForDebtPayment>.Criteria criteria)
      {
        base.Create(criteria);
        LoadProperty(IDFlowAdvanceProperty,
          ((Criteria) criteria).IDFlowAdvance);
      }

      protected override void Fetch(DataMap map)
      {
        base.Fetch(map);
      }

      /// <summary>
      /// A clean object is skipped entirely. Otherwise the base saves first, and this type's row is
      /// written only if its own fields changed.
      /// </summary>
      internal override void Update()
      {
        if (!IsDirty)
        {
          return;
        }

        base.Update();
        if (IsSelfDirty)
        {
          DataMap map = new DataMap();
          map.Add("IDFlow", ID);
          // The map carries only the flow id, the raw Price and the currency to
          // pFlowForAdvanceBlock_IU; the advance and debt ids are not part of it.
          map.Add("Price", ReadProperty(PriceProperty));
          map.Add("IDCurrency", IDCurrency);
          Update("pFlowForAdvanceBlock_IU", map, -1, true);
        }

        MarkOld();
      }

      [Serializable()]
      private class Criteria : FlowForDebt.Criteria
      {
        private static readonly IPropertyInfo<int> IDFlowAdvanceProperty =
          RegisterProperty<int>(p =>
            ((FlowForAdvanceBlock.Criteria) p).IDFlowAdvance);

        public int IDFlowAdvance
        {
          get => ReadProperty(IDFlowAdvanceProperty);
          private set => LoadProperty(IDFlowAdvanceProperty, value);
        }

        /// <summary>
        /// Fixes the document type to DocType.Advance and the object type to FlowForAdvanceBlock,
        /// and passes int.MinValue for the last two base arguments.
        /// </summary>
        public Criteria(int idFlowAdvance, int idDoc, int rowNumber,
          int idTaxVAT, decimal taxVATRate, decimal price) : base(idDoc,
          rowNumber, DocType.Advance, idTaxVAT, taxVATRate, price, (int)FlowObjectType.FlowForAdvanceBlock,
          int.MinValue, int.MinValue)
        {
          IDFlowAdvance = idFlowAdvance;
        }

        private Criteria(SerializationInfo info, StreamingContext context) :
          base(info, context)
        {
        }
      }
    }
  }
}
