/*
 * Models a flow that applies part of an advance block to a document and keeps a pending edit,
 * PriceNew, apart from the committed Price. Each PriceNew assignment adds its net difference to
 * _priceChange. ValidatePriceNew checks that change against PriceAdvanceBlockRest and Price,
 * CommitPriceNew moves it into Price and the rest, and RollbackPriceNew discards it. Instances
 * come from New, which creates directly on the server and through the data portal otherwise, or
 * from Get with a DataMap. Update saves this type's own row after the base save. A suppress flag
 * taken from the criteria turns off the price rules and blocks writes to Price and PriceNew.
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
    /// <summary>
    /// Serializable, with a serialization constructor below, so the object can travel through the
    /// client data portal's Create call.
    /// </summary>
    [Serializable()]
    public sealed class FlowForAdvanceApply : FlowForDebtPayment
    {
      /// <summary>
      /// Loaded only from the criteria in Create, and sent as IDFlowAffected in the map that Update
      /// saves.
      /// </summary>
      private static readonly IPropertyInfo<int> IDFlowAffectedProperty =
        RegisterProperty<int>(p => ((FlowForAdvanceApply) p).IDFlowAffected,
          new PropertyMetadata.Insert(false),
          new PropertyMetadata.Update(false));

      private static readonly IPropertyInfo<int> IDDocAdvanceBlockProperty =
        RegisterProperty<int>(
          p => ((FlowForAdvanceApply) p).IDDocAdvanceBlock,
          new PropertyMetadata.Insert(false),
          new PropertyMetadata.Update(false));

      private static readonly IPropertyInfo<string>
        DocNumberAdvanceBlockProperty =
          RegisterProperty<string>(
            p => ((FlowForAdvanceApply) p).DocNumberAdvanceBlock,
            Resources.FlowForAdvanceApply_DocNumberAdvanceBlock,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

      /// <summary>
      /// Its Mapping metadata names DocPaymentDateAdvanceBlock rather than the property's own name.
      /// </summary>
      private static readonly IPropertyInfo<DateTime>
        DocDocDateAdvanceBlockProperty =
          RegisterProperty<DateTime>(
            p => ((FlowForAdvanceApply) p).DocDocDateAdvanceBlock,
            Resources.FlowForAdvanceApply_DocDocDateAdvanceBlock,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.Mapping("DocPaymentDateAdvanceBlock"));

      /// <summary>
      /// Holds the edited but uncommitted price; Create and Fetch both start it equal to Price, so
      /// no change is pending at first.
      /// </summary>
      private static readonly IPropertyInfo<decimal> PriceNewProperty =
        RegisterProperty<decimal>(p => ((FlowForAdvanceApply) p).PriceNew,
          Resources.FlowForDebtPayment_Price,
          new PropertyMetadata.Insert(false),
          new PropertyMetadata.Update(false),
          new PropertyMetadata.TrackStatus(false, false, false));

      /// <summary>
      /// The part of the advance block still free to apply. Create computes it, and CommitPriceNew
      /// lowers it by each committed change.
      /// </summary>
      private static readonly IPropertyInfo<decimal>
        PriceAdvanceBlockRestProperty =
          RegisterProperty<decimal>(
            p => ((FlowForAdvanceApply) p).PriceAdvanceBlockRest,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, false, false));

      /// <summary>
      /// Written only in Create from the criteria; nothing else in this class changes it.
      /// </summary>
      private static readonly IPropertyInfo<bool>
        SuppressPriceRuleCheckingProperty =
          RegisterProperty<bool>(
            p => ((FlowForAdvanceApply) p).SuppressPriceRuleChecking,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, false, false));

      /// <summary>
      /// Net sum of PriceNew edits since the last commit or rollback. It is a plain field, not a
      /// registered property, and ValidatePriceNew reads it.
      /// </summary>
      private decimal _priceChange;

      public override bool CalcVAT => true;

      public int IDFlowAffected => ReadProperty(IDFlowAffectedProperty);

      public int IDDocAdvanceBlock => ReadProperty(IDDocAdvanceBlockProperty);

      public string DocNumberAdvanceBlock =>
        ReadProperty(DocNumberAdvanceBlockProperty);

      public DateTime DocDocDateAdvanceBlock =>
        ReadProperty(DocDocDateAdvanceBlockProperty);

      public override bool IsIncludedInDocPrice => true;

      public override decimal Price
      {
        get => base.Price;
        // Keeps the tax-inclusive total as the negative of the price, and deletes the flow when
        // the price reaches zero.
        set
        {
          base.Price = value;
          PriceTotalInclVAT = -base.Price;
          // A zero price removes this flow and then tells the parent, so the parent reacts after
          // the deletion.
          if (base.Price == 0m)
          {
            DeleteFlow();
            Parent.OnFlowForAdvanceApplyChanged();
          }
        }
      }

      public decimal PriceNew
      {
        get => ReadProperty(PriceNewProperty);
        set
        {
          // Each assignment adds new minus old, with decimal.MinValue counted as 0. Setting 100 to
          // 150 adds 50, and then 150 to 120 adds -30, leaving a net 20.
          _priceChange += (value == decimal.MinValue ? 0m : value) -
                          (PriceNew == decimal.MinValue ? 0m : PriceNew);
          // The difference is taken before this call, while PriceNew still returns the old value;
          // swapping the two lines would always add zero.
          SetProperty(PriceNewProperty, value, (Action<decimal, decimal>) null);
        }
      }

      public decimal PriceAdvanceBlockRest =>
        ReadProperty(PriceAdvanceBlockRestProperty);

      private bool SuppressPriceRuleChecking =>
        ReadProperty(SuppressPriceRuleCheckingProperty);

      /// <summary>
      /// Makes the pending PriceNew the real Price and charges the net change against the remaining
      /// block.
      /// </summary>
      public void CommitPriceNew()
      {
        // Price is set first, so a zero PriceNew deletes the flow and notifies the parent before
        // the rest is adjusted.
        Price = PriceNew;
        // With a rest of 200 and a pending change of 20, the rest becomes 180. A negative change
        // gives the amount back to the rest.
        LoadProperty(PriceAdvanceBlockRestProperty,
          PriceAdvanceBlockRest - _priceChange);
        _priceChange = 0m;
      }

      /// <summary>
      /// PriceNew is reset to Price first, then the change is cleared, so nothing stays pending.
      /// </summary>
      public void RollbackPriceNew()
      {
        // Going through the setter adds Price minus the old PriceNew to _priceChange; the next
        // line discards that anyway.
        PriceNew = Price;
        _priceChange = 0m;
      }

      public override bool CanWriteProperty(string propertyName)
      {
        bool result = base.CanWriteProperty(propertyName);
        // When the suppress flag is set, both price properties become read-only, even where the
        // base allows the write.
        if (result && (propertyName == "Price" || propertyName == "PriceNew") &&
            SuppressPriceRuleChecking)
        {
          result = false;
        }

        return result;
      }

      protected override void AddBusinessRules()
      {
        base.AddBusinessRules();
        // Price may be 0, which is the value that deletes the flow, while PriceNew must be at
        // least 0.01. Both checks go through the wrapper, which skips them under the suppress
        // flag.
        ValidationRules.AddRule(ValidatePriceMinValue,
          new CommonRules.MinValueRuleArgs<decimal>(PriceProperty, 0m));
        ValidationRules.AddRule(ValidatePriceMinValue,
          new CommonRules.MinValueRuleArgs<decimal>(PriceNewProperty, 0.01m));
        // Adds the check of the pending change against the remaining block and the current Price.
        ValidationRules.AddRule(ValidatePriceNew,
          new RuleArgs(PriceNewProperty));
      }

      /// <summary>
      /// Runs the standard minimum-value check only for a FlowForAdvanceApply whose suppress flag
      /// is off; in any other case it passes.
      /// </summary>
      private static RuleResult ValidatePriceMinValue(object target,
        RuleArgs e)
      {
        bool result = true;
        FlowForAdvanceApply flow = target as FlowForAdvanceApply;
        if (flow != null && !flow.SuppressPriceRuleChecking)
        {
          return CommonRules.MinValue<decimal>(target, e);
        }

        return (RuleResult) result;
      }

      private static RuleResult ValidatePriceNew(object target, RuleArgs e)
      {
        bool result = true;
        FlowForAdvanceApply flow = target as FlowForAdvanceApply;
        if (flow != null && !flow.SuppressPriceRuleChecking)
        {
          // A zero or positive change takes more from the block. With a rest of 50, a change of 30
          // passes and a change of 60 fails.
          if (flow._priceChange >= 0m)
          {
            result = flow._priceChange <= flow.PriceAdvanceBlockRest;
          }
          else
          {
            // A negative change may lower Price at most to zero, with decimal.MinValue read as 0.
            // Price 100 with change -100 gives 0 and passes, and change -120 fails.
            result = (flow.Price == decimal.MinValue ? 0m : flow.Price) +
                     flow._priceChange >= 0m;
          }

          if (!result)
          {
            return RuleResult.Failure(Resources
              .FlowForAdvanceApply_ValidatePriceNewErrorText);
          }
        }

        return (RuleResult) result;
      }

      /// <summary>
      /// The optional block number, date and suppress flag default to an empty string, no date and
      /// false.
      /// </summary>
      public static FlowForAdvanceApply New(int idFlowAffected, int idDoc,
        int rowNumber, int idTaxVAT, decimal taxVATRate, decimal price,
        decimal priceAdvanceBlock, string docNumberAdvanceBlock = "",
        DateTime? docDateAdvanceBlock = null,
        bool suppressPricesRuleChecking = false)
      {
        return New(new Criteria(idFlowAffected, idDoc, rowNumber, idTaxVAT,
          taxVATRate, price, priceAdvanceBlock, docNumberAdvanceBlock,
          docDateAdvanceBlock, suppressPricesRuleChecking));
      }

      private static FlowForAdvanceApply New(Criteria criteria)
      {
        // On the server the object is built and filled directly; elsewhere the data portal
        // performs the create with the same criteria.
        if (ApplicationContext.ExecutionLocation ==
            ApplicationContext.ExecutionLocations.Server)
        {
          FlowForAdvanceApply flow = new FlowForAdvanceApply();
          flow.Create(criteria);
          return flow;
        }

        return AvalancheX.Transport.Client.DataPortal
          .Create<FlowForAdvanceApply>(criteria);
      }

      internal static FlowForAdvanceApply Get(DataMap map)
      {
        return new FlowForAdvanceApply(map);
      }

      private FlowForAdvanceApply(DataMap map) : base(map)
      {
      }

      private FlowForAdvanceApply()
      {
      }

      private FlowForAdvanceApply(SerializationInfo info,
        StreamingContext context) : base(info, context)
      {
      }

      /// <summary>
      /// Fills the fields specific to this type after the base create, then runs all rules so a new
      /// instance starts validated.
      /// </summary>
      protected override void Create(
        Flow<FlowForDebtPayment>.Criteria criteriaBase)
      {
        base.Create(criteriaBase);
        Criteria criteria = (Criteria) criteriaBase;
        LoadProperty(IDFlowAffectedProperty, criteria.IDFlowAffected);
        LoadProperty(DocNumberAdvanceBlockProperty,
          criteria.DocNumberAdvanceBlock);
        // Without a date in the criteria, the property keeps its default value.
        if (criteria.DocDateAdvanceBlock.HasValue)
        {
          LoadProperty(DocDocDateAdvanceBlockProperty,
            criteria.DocDateAdvanceBlock.Value);
        }

        // Uses the block's absolute value, because the block amount may arrive negative. A block
        // of -500 with a price of 200 leaves a rest of 300.
        LoadProperty(PriceAdvanceBlockRestProperty,
          Math.Abs(criteria.PriceAdvanceBlock) - criteria.Price);
        // LoadProperty skips the PriceNew setter, so _priceChange stays 0.
        LoadProperty(PriceNewProperty, Price);
        LoadProperty(SuppressPriceRuleCheckingProperty,
          criteria.SuppressPriceRuleChecking);
        ValidationRules.CheckRules();
      }

      protected override void Fetch(DataMap map)
      {
        base.Fetch(map);
        // Aligns PriceNew with the fetched Price, so a loaded object starts with no pending edit.
        LoadProperty(PriceNewProperty, Price);
      }

      /// <summary>
      /// Runs the base save first, then this type's own row only when its own fields changed, and
      /// finally marks the object old.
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
          map.Add("IDFlowAffected", IDFlowAffected);
          map.Add("Price", ReadProperty(PriceProperty));
          map.Add("IDCurrency", IDCurrency);
          // Sends the flow id, the affected flow, the raw Price and the currency to the
          // pFlowForAdvanceApply_IU procedure.
          Update("pFlowForAdvanceApply_IU", map, -1, true);
        }

        MarkOld();
      }

      /// <summary>
      /// Carries the creation arguments across the data portal. It adds the affected flow, the
      /// block details, the block amount and the suppress flag to the base debt-payment criteria.
      /// </summary>
      [Serializable()]
      private class Criteria : FlowForDebtPayment.Criteria
      {
        private static readonly IPropertyInfo<int>
          IDFlowAffectedProperty =
            RegisterProperty<int>(
              p => ((FlowForAdvanceApply.Criteria) p).IDFlowAffected);

        private static readonly IPropertyInfo<string>
          DocNumberAdvanceBlockProperty =
            RegisterProperty<string>(
              p => ((FlowForAdvanceApply.Criteria) p).DocNumberAdvanceBlock);

        private static readonly IPropertyInfo<DateTime?>
          DocDateAdvanceBlockProperty =
            RegisterProperty<DateTime?>(
              p => ((FlowForAdvanceApply.Criteria) p).DocDateAdvanceBlock);

        private static readonly IPropertyInfo<decimal>
          PriceAdvanceBlockProperty =
            RegisterProperty<decimal>(
              p => ((FlowForAdvanceApply.Criteria) p).PriceAdvanceBlock);

        private static readonly IPropertyInfo<bool>
          SuppressPriceRuleCheckingProperty =
            RegisterProperty<bool>(
              p => ((FlowForAdvanceApply.Criteria) p)
                .SuppressPriceRuleChecking);

        public bool SuppressPriceRuleChecking
        {
          get => ReadProperty(SuppressPriceRuleCheckingProperty);
          private set => LoadProperty(SuppressPriceRuleCheckingProperty, value);
        }

        public decimal PriceAdvanceBlock
        {
          get => ReadProperty(PriceAdvanceBlockProperty);
          private set => LoadProperty(PriceAdvanceBlockProperty, value);
        }

        public DateTime? DocDateAdvanceBlock
        {
          get => ReadProperty(DocDateAdvanceBlockProperty);
          private set => LoadProperty(DocDateAdvanceBlockProperty, value);
        }

        public string DocNumberAdvanceBlock
        {
          get => ReadProperty(DocNumberAdvanceBlockProperty);
          private set => LoadProperty(DocNumberAdvanceBlockProperty, value);
        }

        public int IDFlowAffected
        {
          get => ReadProperty(IDFlowAffectedProperty);
          private set => LoadProperty(IDFlowAffectedProperty, value);
        }

        /// <summary>
        /// Passes the FlowForAdvanceApply object type and int.MinValue to the base constructor. The
        /// extra values are stored through private setters that call LoadProperty.
        /// </summary>
        public Criteria(int idFlowAffected, int idDoc, int rowNumber,
          int idTaxVAT, decimal taxVATRate, decimal price,
          decimal priceAdvanceBlock, string docNumberAdvanceBlock = "",
          DateTime? docDateAdvanceBlock = null,
          bool suppressPricesRuleChecking = false) : base((int)FlowObjectType.FlowForAdvanceApply, idDoc,
          rowNumber, idTaxVAT, taxVATRate, price, int.MinValue)
        {
          IDFlowAffected = idFlowAffected;
          DocNumberAdvanceBlock = docNumberAdvanceBlock;
          DocDateAdvanceBlock = docDateAdvanceBlock;
          PriceAdvanceBlock = priceAdvanceBlock;
          SuppressPriceRuleChecking = suppressPricesRuleChecking;
        }

        private Criteria(SerializationInfo info, StreamingContext context) :
          base(info, context)
        {
        }
      }
    }
  }
}
