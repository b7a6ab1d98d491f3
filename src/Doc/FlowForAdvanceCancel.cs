/*
 * Models the cancellation flow for an advance, as a thin subtype of the debt-cancel flow. New
 * creates it on the server or through the data portal from criteria with a document, row, price
 * and origin flow. Create and Update add no fields of their own, and Update marks the object old
 * after the base save.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;

namespace VELVITO.Library
{
  namespace Doc
  {
    [Serializable()]
    public sealed class FlowForAdvanceCancel : FlowForDebtCancel
    {
      internal static FlowForAdvanceCancel New(int idDoc, int rowNumber,
        decimal price, int idFlowOrigin)
      {
        return New(new Criteria(idDoc, rowNumber, price, idFlowOrigin));
      }

      private static FlowForAdvanceCancel New(Criteria criteria)
      {
        if (ApplicationContext.ExecutionLocation ==
            ApplicationContext.ExecutionLocations.Server)
        {
          FlowForAdvanceCancel flow = new FlowForAdvanceCancel();
          flow.Create(criteria);
          return flow;
        }

        return AvalancheX.Transport.Client.DataPortal
          .Create<FlowForAdvanceCancel>(criteria);
      }

      internal static FlowForAdvanceCancel Get(DataMap map)
      {
        return new FlowForAdvanceCancel(map);
      }

      private FlowForAdvanceCancel(DataMap map) : base(map)
      {
      }

      private FlowForAdvanceCancel()
      {
      }

      private FlowForAdvanceCancel(SerializationInfo info,
        StreamingContext context) : base(info, context)
      {
      }

      protected override void Create(
        Flow<FlowForDebtPayment>.Criteria criteriaBase)
      {
        base.Create(criteriaBase);
      }

      /// <summary>
      /// A clean object is left untouched. Otherwise only the base save runs, because this type has
      /// no row of its own.
      /// </summary>
      internal override void Update()
      {
        if (!IsDirty)
        {
          return;
        }

        base.Update();
        MarkOld();
      }

      [Serializable()]
      private class Criteria : FlowForDebtCancel.Criteria
      {
        /// <summary>
        /// Sends the FlowForAdvanceCancel object type, the document, the row, the constant 10, the
        /// price and the origin flow to the base criteria.
        /// </summary>
        public Criteria(int idDoc, int rowNumber, decimal price,
          int idFlowOrigin) : base((int)FlowObjectType.FlowForAdvanceCancel, idDoc, rowNumber, 10, price,
          idFlowOrigin)
        {
        }
      }
    }
  }
}
