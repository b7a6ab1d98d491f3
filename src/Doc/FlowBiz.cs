/*
 * Keeps the prices, discounts, VAT figures, notes and number lists of one document line ("flow")
 * on top of the generic Flow<T> base. Most money values are not plain fields: they live in a
 * lazily loaded FlowPriceCollection under string keys such as "PriceUnit", "PriceTotal",
 * "PriceReward", the discount keys and "FeePriceUnitPHE", and the accessors read and write those
 * entries. Price setters come in layers: an External setter for user input checks write rights and
 * turns decimal.MinValue into 0, a public setter asks IDocBizService to react when the value
 * really changed, and an Internal setter writes the entry, creating it if missing, and raises
 * property-changed and rule checks. VAT id, rate, base and value are registered properties that
 * Update writes through the pFlowVAT_IU procedure before saving whichever child collections were
 * loaded. Derived types tune behaviour through virtual flags, empty hook methods and the
 * minimum-sale-price rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Data;
using System.ComponentModel;
using System.Threading.Tasks;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Tools;
using AvalancheX.Validation;
using AvalancheX.Data;
using AvalancheX.Services;

using VELVITO.Library.Common;

using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Abstract base for priced document lines; the self-referencing constraint on T lets the
    /// static rule adapters further down cast the rule target to T and call its virtual instance
    /// validation methods.
    /// </summary>
    [Serializable()]
    public abstract class FlowBiz<T> : Flow<T>, IFlowBiz
        where T : FlowBiz<T>
    {
        /// <summary>
        /// Each concrete line type must state whether VAT is calculated for it.
        /// </summary>
        public abstract bool CalcVAT { get; }

        #region Property declaration
        /// <summary>
        /// Every price property info here is registered with Fetch, Insert and Update set to false;
        /// the info supplies the name, label and rule hook, while the accessors below keep the
        /// actual value in FlowPriceCollection. The External variant shares its label resource with
        /// PriceUnitInclVAT.
        /// </summary>
        protected static IPropertyInfo<decimal> PriceUnitInclVATExternalProperty = RegisterProperty<decimal>(p => p.PriceUnitInclVATExternal, Resources.FlowBiz_PriceUnitInclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        protected static IPropertyInfo<decimal> PriceUnitInclVATProperty = RegisterProperty<decimal>(p => p.PriceUnitInclVAT, Resources.FlowBiz_PriceUnitInclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// The excl-VAT pair mirrors the incl-VAT pair above, including the shared label resource.
        /// </summary>
        protected static IPropertyInfo<decimal> PriceUnitExclVATExternalProperty = RegisterProperty<decimal>(p => p.PriceUnitExclVATExternal, Resources.FlowBiz_PriceUnitExclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        protected static IPropertyInfo<decimal> PriceUnitExclVATProperty = RegisterProperty<decimal>(p => p.PriceUnitExclVAT, Resources.FlowBiz_PriceUnitExclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Registered without a label, unlike the other price properties; its value is the
        /// price-list detail id stored on the "PriceUnit" entry.
        /// </summary>
        protected static IPropertyInfo<int> PriceUnitIDPriceListDetailProperty = RegisterProperty<int>(p => p.PriceUnitIDPriceListDetail, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Totals for the whole line; both read the "PriceTotal" entry.
        /// </summary>
        protected static IPropertyInfo<decimal> PriceTotalInclVATProperty = RegisterProperty<decimal>(p => p.PriceTotalInclVAT, Resources.FlowBiz_PriceTotalInclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        protected static IPropertyInfo<decimal> PriceTotalExclVATProperty = RegisterProperty<decimal>(p => p.PriceTotalExclVAT, Resources.FlowBiz_PriceTotalExclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        protected static IPropertyInfo<decimal> MinSalePriceProperty;

        protected static IPropertyInfo<decimal> RewardProperty = RegisterProperty<decimal>(p => p.Reward, Resources.FlowBiz_Reward, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Discount totals are read straight from FlowPriceCollection aggregates, so these infos
        /// serve for names and labels only.
        /// </summary>
        protected static IPropertyInfo<decimal> DiscountPriceTotalInclVATProperty = RegisterProperty<decimal>(p => p.DiscountPriceTotalInclVAT, Resources.FlowBiz_DiscountPriceTotalInclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        protected static IPropertyInfo<decimal> DiscountPriceTotalExclVATProperty = RegisterProperty<decimal>(p => p.DiscountPriceTotalExclVAT, Resources.FlowBiz_DiscountPriceTotalExclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Recycling-fee figures; the values live in the "FeePriceUnitPHE" entry.
        /// </summary>
        protected static IPropertyInfo<decimal> PHEPriceUnitInclVATProperty = RegisterProperty<decimal>(p => p.PHEPriceUnitInclVAT, Resources.FlowBiz_PHEPriceUnitInclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        protected static IPropertyInfo<decimal> PHEPriceUnitExclVATProperty = RegisterProperty<decimal>(p => p.PHEPriceUnitExclVAT, Resources.FlowBiz_PHEPriceUnitExclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        protected static IPropertyInfo<decimal> PHEPriceTotalExclVATProperty = RegisterProperty<decimal>(p => p.PHEPriceTotalExclVAT, Resources.FlowBiz_PHEPriceTotalExclVAT, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Unlike the price infos, the VAT infos carry no Fetch/Insert/Update flags; Update below
        /// writes them explicitly. The first three share one label resource.
        /// </summary>
        protected static IPropertyInfo<int> IDTaxVATProperty = RegisterProperty<int>(p => p.IDTaxVAT, Resources.FlowBiz_TaxVATRate);
        protected static IPropertyInfo<decimal> TaxVATRateProperty = RegisterProperty<decimal>(p => p.TaxVATRate, Resources.FlowBiz_TaxVATRate);
        protected static IPropertyInfo<decimal> TaxVATPercentProperty = RegisterProperty<decimal>(p => p.TaxVATPercent, Resources.FlowBiz_TaxVATRate);
        protected static IPropertyInfo<decimal> VATBaseProperty = RegisterProperty<decimal>(p => p.VATBase, Resources.FlowBiz_VATBase);
        protected static IPropertyInfo<decimal> VATValueProperty = RegisterProperty<decimal>(p => p.VATValue, Resources.FlowBiz_VATValue);
        /// <summary>
        /// Optional reverse-charge type; int.MinValue means not set, and Update then leaves it out
        /// of the parameters.
        /// </summary>
        protected static IPropertyInfo<int> IDVATReverseChargeTypeProperty = RegisterProperty<int>(p => p.IDVATReverseChargeType);

        /// <summary>
        /// The note text lives in FlowTextCollection under DocText.Note, so the framework is told
        /// not to insert or update it as a field.
        /// </summary>
        protected static IPropertyInfo<string> FlowNoteProperty = RegisterProperty<string>(p => p.FlowNote, Resources.FlowBiz_FlowNote, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Child collections are loaded on first access by the getters below, and Update saves only
        /// those that were loaded.
        /// </summary>
        protected static IPropertyInfo<FlowNumberCollection> FlowNumberCollectionProperty = RegisterProperty<FlowNumberCollection>(p => p.FlowNumberCollection);
        protected static IPropertyInfo<FlowPriceCollection> FlowPriceCollectionProperty = RegisterProperty<FlowPriceCollection>(p => p.FlowPriceCollection);
        protected static IPropertyInfo<FlowTextCollection> FlowTextCollectionProperty = RegisterProperty<FlowTextCollection>(p => p.FlowTextCollection);
        #endregion

        /// <summary>
        /// Changing the VAT id lets the document service react; VATChange sets the id with
        /// SetProperty directly and so raises no such call.
        /// </summary>
        public int IDTaxVAT
        {
            get { return ReadProperty(IDTaxVATProperty); }
            set
            {
                // The old value is read before SetProperty so that a real change can be told from
                // a repeated value; setting 5 twice calls FlowIDTaxVATChanged only on the first
                // set.
                int idTaxVAT = ReadProperty(IDTaxVATProperty);
                SetProperty(IDTaxVATProperty, value);
                if (!idTaxVAT.Equals(value))
                {
                    ServiceProvider.GetService<IDocBizService>().FlowIDTaxVATChanged(this);
                }
            }
        }

        public decimal TaxVATRate
        {
            get { return ReadProperty(TaxVATRateProperty); }
            set { SetProperty(TaxVATRateProperty, value); }
        }

        /// <summary>
        /// The rate is held as a fraction and shown as a percent: 0.21 becomes 21. decimal.MinValue
        /// marks an unset rate and is passed through as is, because multiplying it by 100 would
        /// throw an OverflowException.
        /// </summary>
        public decimal TaxVATPercent
        {
            get
            {
                if (ReadProperty(TaxVATRateProperty) != decimal.MinValue)
                {
                    return ReadProperty(TaxVATRateProperty) * 100;
                }
                return decimal.MinValue;
            }
        }

        /// <summary>
        /// The base is rounded by the document service with the TaxBase rounding type before it is
        /// stored, so reads always return the rounded figure; no change call is made to the
        /// service.
        /// </summary>
        public decimal VATBase
        {
            get { return ReadProperty(VATBaseProperty); }
            set
            {
                SetProperty(VATBaseProperty, ServiceProvider.GetService<IDocBizService>().Round(this, DocRoundType.TaxBase, value));
            }
        }

        /// <summary>
        /// Same as VATBase but rounded with the TaxValue rounding type.
        /// </summary>
        public decimal VATValue
        {
            get { return ReadProperty(VATValueProperty); }
            set
            {
                SetProperty(VATValueProperty,
                    ServiceProvider.GetService<IDocBizService>().Round(this, DocRoundType.TaxValue, value));
            }
        }

        /// <summary>
        /// Plain stored value; int.MinValue means no reverse-charge type, which Update checks
        /// before adding the parameter.
        /// </summary>
        public int IDVATReverseChargeType
        {
            get { return ReadProperty(IDVATReverseChargeTypeProperty); }
            set
            {
                SetProperty(IDVATReverseChargeTypeProperty, value);
            }
        }

        /// <summary>
        /// Entry point for user input of the unit price incl. VAT. The getter simply reads
        /// PriceUnitInclVAT.
        /// </summary>
        public decimal PriceUnitInclVATExternal
        {
            get { return PriceUnitInclVAT; }
            set
            {
                // Write rights are checked on the External name before anything is changed.
                CanWriteProperty(PriceUnitInclVATExternalProperty.Name, true);

                // A cleared input (decimal.MinValue) is stored as 0, so the entry never receives
                // the unset marker through this path.
                if (value == decimal.MinValue)
                {
                    value = 0;
                }

                decimal oldValue = PriceUnitInclVAT;

                // Going through the public setter means FlowPriceUnitInclVATChanged runs first,
                // then FlowPriceUnitInclVATExternalChanged below; both fire only when the value
                // differs, e.g. 10 to 12 calls both, 12 to 12 calls neither.
                PriceUnitInclVAT = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPriceUnitInclVATExternalChanged(this);
                }
            }
        }

        /// <summary>
        /// Public unit price incl. VAT. Unlike PriceUnitExclVAT, this setter stores
        /// decimal.MinValue unchanged, and it calls FlowPriceUnitInclVATChanged only on a real
        /// change.
        /// </summary>
        public decimal PriceUnitInclVAT
        {
            get { return PriceUnitInclVATInternal; }
            set
            {
                decimal oldValue = PriceUnitInclVATInternal;

                PriceUnitInclVATInternal = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPriceUnitInclVATChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw access to the incl-VAT slot of the "PriceUnit" entry; reading gives 0 when the entry
        /// does not exist yet.
        /// </summary>
        public decimal PriceUnitInclVATInternal
        {
            get
            {
                decimal priceUnitInclVAT = 0;


                if (FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    priceUnitInclVAT = FlowPriceCollection["PriceUnit"].ValueInclVAT;
                }


                return priceUnitInclVAT;
            }
            set
            {
                // The first write creates the entry. Judging by how the other setters call AddNew,
                // its arguments are key, price-list detail id, incl VAT, excl VAT and list price,
                // so the slots not being set start as int.MinValue or decimal.MinValue.
                if (!FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    FlowPriceCollection.AddNew("PriceUnit", int.MinValue, value, decimal.MinValue, decimal.MinValue);

                    // All four unit-price views read the same entry, so each is notified and its
                    // rules re-checked; the two discount figures derived from the unit price are
                    // refreshed as well. The early return skips the comparison branch.
                    OnPropertyChanged(PriceUnitInclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATProperty);

                    OnPropertyChanged(PriceUnitExclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATProperty);

                    OnPropertyChanged(PriceUnitInclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATExternalProperty);


                    OnPropertyChanged(PriceUnitExclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATExternalProperty);

                    OnPropertyChanged("DiscountListPriceRate");
                    OnPropertyChanged("DiscountListPriceInclVATTotal");

                    return;
                }

                // On an existing entry, nothing is written or raised when the value is unchanged.
                if (FlowPriceCollection["PriceUnit"].ValueInclVAT != value)
                {
                    FlowPriceCollection["PriceUnit"].ValueInclVAT = value;

                    OnPropertyChanged(PriceUnitInclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATProperty);

                    OnPropertyChanged(PriceUnitExclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATProperty);

                    OnPropertyChanged(PriceUnitInclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATExternalProperty);


                    OnPropertyChanged(PriceUnitExclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATExternalProperty);

                    OnPropertyChanged("DiscountListPriceRate");
                    OnPropertyChanged("DiscountListPriceInclVATTotal");

                }
            }
        }

        /// <summary>
        /// User-input counterpart of PriceUnitInclVATExternal for the excl-VAT price, with the same
        /// check, MinValue-to-zero rule and call order.
        /// </summary>
        public decimal PriceUnitExclVATExternal
        {
            get { return PriceUnitExclVAT; }
            set
            {
                CanWriteProperty(PriceUnitExclVATExternalProperty.Name, true);

                if (value == decimal.MinValue)
                {
                    value = 0;
                }

                decimal oldValue = PriceUnitExclVAT;

                PriceUnitExclVAT = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPriceUnitExclVATExternalChanged(this);
                }
            }
        }

        /// <summary>
        /// Public unit price excl. VAT; decimal.MinValue is turned into 0 here as well, and
        /// FlowPriceUnitExclVATChanged runs only on a real change.
        /// </summary>
        public decimal PriceUnitExclVAT
        {
            get { return PriceUnitExclVATInternal; }
            set
            {
                if (value == decimal.MinValue)
                {
                    value = 0;
                }

                decimal oldValue = PriceUnitExclVATInternal;

                PriceUnitExclVATInternal = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPriceUnitExclVATChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw access to the excl-VAT slot of "PriceUnit"; 0 when the entry is missing.
        /// </summary>
        public decimal PriceUnitExclVATInternal
        {
            get
            {
                decimal priceUnitExclVAT = 0;


                if (FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    priceUnitExclVAT = FlowPriceCollection["PriceUnit"].ValueExclVAT;
                }


                return priceUnitExclVAT;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    // A new entry gets only the excl-VAT slot; incl VAT and list price start as
                    // decimal.MinValue.
                    FlowPriceCollection.AddNew("PriceUnit", int.MinValue, decimal.MinValue, value, decimal.MinValue);

                    // Same refresh set as the incl-VAT internal setter, because every unit-price
                    // view and both list-price discount figures read this entry.
                    OnPropertyChanged(PriceUnitInclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATProperty);

                    OnPropertyChanged(PriceUnitExclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATProperty);

                    OnPropertyChanged(PriceUnitInclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATExternalProperty);


                    OnPropertyChanged(PriceUnitExclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATExternalProperty);

                    OnPropertyChanged("DiscountListPriceRate");
                    OnPropertyChanged("DiscountListPriceInclVATTotal");

                    return;
                }

                if (FlowPriceCollection["PriceUnit"].ValueExclVAT != value)
                {
                    FlowPriceCollection["PriceUnit"].ValueExclVAT = value;

                    OnPropertyChanged(PriceUnitInclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATProperty);

                    OnPropertyChanged(PriceUnitExclVATProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATProperty);

                    OnPropertyChanged(PriceUnitInclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitInclVATExternalProperty);


                    OnPropertyChanged(PriceUnitExclVATExternalProperty.Name);
                    ValidationRules.CheckRules(PriceUnitExclVATExternalProperty);

                    OnPropertyChanged("DiscountListPriceRate");
                    OnPropertyChanged("DiscountListPriceInclVATTotal");
                }
            }
        }

        /// <summary>
        /// Price-list detail id on the "PriceUnit" entry; reads give int.MinValue when the entry is
        /// missing.
        /// </summary>
        public int PriceUnitIDPriceListDetail
        {
            get
            {
                int priceUnitIDPriceListDetail = int.MinValue;


                if (FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    priceUnitIDPriceListDetail = FlowPriceCollection["PriceUnit"].IDPriceListValueDetail;
                }


                return priceUnitIDPriceListDetail;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    // Creating the entry from here seeds the excl-VAT slot with 0 rather than
                    // decimal.MinValue. This setter raises no property change and no service call.
                    FlowPriceCollection.AddNew("PriceUnit", value, decimal.MinValue, 0, decimal.MinValue);

                    return;
                }

                if (FlowPriceCollection["PriceUnit"].IDPriceListValueDetail != value)
                {
                    FlowPriceCollection["PriceUnit"].IDPriceListValueDetail = value;
                }
            }
        }

        /// <summary>
        /// List price on the "PriceUnit" entry; 0 when the entry is missing.
        /// </summary>
        public decimal PriceUnitListPrice
        {
            get
            {
                decimal priceUnitListPrice = 0;


                if (FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    priceUnitListPrice = FlowPriceCollection["PriceUnit"].ListPrice;
                }


                return priceUnitListPrice;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("PriceUnit"))
                {
                    // As with the detail id, a new entry gets 0 excl VAT and the list price, and
                    // no notification is raised.
                    FlowPriceCollection.AddNew("PriceUnit", int.MinValue, decimal.MinValue, 0, value);
                    return;
                }

                if (FlowPriceCollection["PriceUnit"].ListPrice != value)
                {
                    FlowPriceCollection["PriceUnit"].ListPrice = value;

                }
            }
        }

        /// <summary>
        /// Discount off the list price in percent. With list 100 and unit excl. VAT 85 the getter
        /// gives (1 - 85/100) * 100 = 15, passed through PriceRoundDial.Round with 0.1m; it returns
        /// 0 when either price is not positive.
        /// </summary>
        public decimal DiscountListPriceRate
        {
            get
            {
                if (PriceUnitListPrice > 0 &&
                    PriceUnitExclVAT > 0)
                {
                    return PriceRoundDial.Round((1 - PriceUnitExclVAT / PriceUnitListPrice) * 100, 0.1m);
                }
                return 0;
            }
            set
            {
                // The rate can only be applied when both prices are already positive and a value
                // was given. Setting 20 with list 100 stores 80 through the public setter, which
                // calls FlowPriceUnitExclVATChanged if the price changed.
                if (PriceUnitListPrice > 0 &&
                    PriceUnitExclVAT > 0 &&
                    value != decimal.MinValue)
                {
                    PriceUnitExclVAT = (1 - value / 100) * PriceUnitListPrice;

                    OnPropertyChanged("DiscountListPriceRate");
                    OnPropertyChanged("DiscountListPriceInclVATTotal");
                }
            }
        }

        /// <summary>
        /// Printable list price with two decimals in the current culture's N2 format. An unset list
        /// price falls back to the unit price; a list price below the unit price prints as an empty
        /// string.
        /// </summary>
        public string PriceUnitListPricePrint
        {
            get
            {
                decimal priceUnitListPrice = PriceUnitListPrice;

                if (priceUnitListPrice == decimal.MinValue)
                {
                    priceUnitListPrice = PriceUnitExclVAT;
                }
                else if (priceUnitListPrice < PriceUnitExclVAT)
                {
                    return string.Empty;
                }

                return String.Format("{0:N2}", priceUnitListPrice);
            }
        }

        /// <summary>
        /// List price grossed up by the VAT rate, unrounded: 100 at rate 0.21 gives 121. A rate of
        /// zero, negative or unset leaves the price as is.
        /// </summary>
        public decimal PriceUnitListPriceInclVAT
        {
            get
            {
                decimal priceUnitListPrice = PriceUnitListPrice;

                if (priceUnitListPrice == decimal.MinValue)
                {
                    priceUnitListPrice = PriceUnitExclVAT;
                }

                if (TaxVATRate > 0)
                {
                    return priceUnitListPrice * (1 + TaxVATRate);
                }
                return priceUnitListPrice;
            }
        }

        /// <summary>
        /// Printable list price incl. VAT; it applies the same empty-string rule as
        /// PriceUnitListPricePrint, then grosses up and rounds with 0.01m before N2 formatting,
        /// e.g. 99.99 at 0.21 gives 120.9879 before that rounding.
        /// </summary>
        public string PriceUnitListPriceInclVATPrint
        {
            get
            {
                decimal priceUnitListPrice = PriceUnitListPrice;

                if (priceUnitListPrice == decimal.MinValue)
                {
                    priceUnitListPrice = PriceUnitExclVAT;
                }
                else if (priceUnitListPrice < PriceUnitExclVAT)
                {
                    return string.Empty;
                }

                if (TaxVATRate > 0)
                {
                    priceUnitListPrice = PriceRoundDial.Round(priceUnitListPrice * (1 + TaxVATRate), 0.01m);
                }

                return String.Format("{0:N2}", priceUnitListPrice);
            }
        }

        /// <summary>
        /// Unit price incl. VAT times Amount, computed on each read and independent of the stored
        /// "PriceTotal" entry.
        /// </summary>
        public decimal PriceTotalInclVATRaw
        {
            get { return (PriceUnitInclVAT * Amount); }
        }

        /// <summary>
        /// Total incl. VAT without the recycling fee, which is only subtracted when
        /// IncludePHEInTotalPrice is true: total 130, fee 5, Amount 2 gives 120. With the base flag
        /// of false it equals PriceTotalInclVAT.
        /// </summary>
        public decimal PriceTotalInclVATExclPHE
        {
            get
            {
                return PriceTotalInclVAT - (IncludePHEInTotalPrice ? PHEPriceUnitInclVAT * Amount : 0);
            }
        }

        /// <summary>
        /// Public line total incl. VAT; FlowPriceTotalInclVATChanged runs only when the stored
        /// value changes.
        /// </summary>
        public decimal PriceTotalInclVAT
        {
            get { return PriceTotalInclVATInternal; }
            set
            {
                decimal oldValue = PriceTotalInclVATInternal;

                PriceTotalInclVATInternal = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPriceTotalInclVATChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw access to the incl-VAT slot of "PriceTotal"; 0 when missing. The setter notifies
        /// only its own public name and, unlike the unit price, re-checks no rules.
        /// </summary>
        public decimal PriceTotalInclVATInternal
        {
            get
            {
                decimal priceTotalInclVAT = 0;


                if (FlowPriceCollection.FlowPriceExists("PriceTotal"))
                {
                    priceTotalInclVAT = FlowPriceCollection["PriceTotal"].ValueInclVAT;
                }


                return priceTotalInclVAT;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("PriceTotal"))
                {
                    FlowPriceCollection.AddNew("PriceTotal", int.MinValue, value, decimal.MinValue, decimal.MinValue);
                    OnPropertyChanged("PriceTotalInclVAT");
                    return;
                }

                if (FlowPriceCollection["PriceTotal"].ValueInclVAT != value)
                {
                    FlowPriceCollection["PriceTotal"].ValueInclVAT = value;
                    OnPropertyChanged("PriceTotalInclVAT");
                }
            }
        }

        /// <summary>
        /// Excl-VAT counterpart of PriceTotalInclVATExclPHE, using the fee's excl-VAT unit price.
        /// </summary>
        public decimal PriceTotalExclVATExclPHE
        {
            get
            {
                return PriceTotalExclVAT - (IncludePHEInTotalPrice ? PHEPriceUnitExclVAT * Amount : 0);
            }
        }

        /// <summary>
        /// Public line total excl. VAT; FlowPriceTotalExclVATChanged runs only on a real change.
        /// </summary>
        public decimal PriceTotalExclVAT
        {
            get { return PriceTotalExclVATInternal; }
            set
            {
                decimal oldValue = PriceTotalExclVATInternal;

                PriceTotalExclVATInternal = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPriceTotalExclVATChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw access to the excl-VAT slot of "PriceTotal", with the same create-or-compare pattern
        /// as the incl-VAT total.
        /// </summary>
        public decimal PriceTotalExclVATInternal
        {
            get
            {
                decimal priceTotalExclVAT = 0;


                if (FlowPriceCollection.FlowPriceExists("PriceTotal"))
                {
                    priceTotalExclVAT = FlowPriceCollection["PriceTotal"].ValueExclVAT;
                }


                return priceTotalExclVAT;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("PriceTotal"))
                {
                    FlowPriceCollection.AddNew("PriceTotal", int.MinValue, decimal.MinValue, value, decimal.MinValue);
                    OnPropertyChanged("PriceTotalExclVAT");
                    return;
                }

                if (FlowPriceCollection["PriceTotal"].ValueExclVAT != value)
                {
                    FlowPriceCollection["PriceTotal"].ValueExclVAT = value;
                    OnPropertyChanged("PriceTotalExclVAT");
                }
            }
        }

        /// <summary>
        /// Reward is held in the incl-VAT slot of the "PriceReward" entry and reads 0 when missing.
        /// Writes also notify RewardMultiplied, and no service call is made.
        /// </summary>
        public decimal Reward
        {
            get
            {
                decimal reward = 0;


                if (FlowPriceCollection.FlowPriceExists("PriceReward"))
                {
                    reward = FlowPriceCollection["PriceReward"].ValueInclVAT;
                }


                return reward;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("PriceReward"))
                {
                    FlowPriceCollection.AddNew("PriceReward", int.MinValue, value, decimal.MinValue, decimal.MinValue);
                    OnPropertyChanged("Reward");
                    OnPropertyChanged("RewardMultiplied");
                    return;
                }

                if (FlowPriceCollection["PriceReward"].ValueInclVAT != value)
                {
                    FlowPriceCollection["PriceReward"].ValueInclVAT = value;
                    OnPropertyChanged("Reward");
                    OnPropertyChanged("RewardMultiplied");
                }
            }
        }

        /// <summary>
        /// Discounts are editable only for lines counted in the document price, while the object is
        /// writable and the EditDiscounts method is permitted.
        /// </summary>
        public virtual bool CanEditDiscounts
        {
            get
            {
                return IsIncludedInDocPrice && !IsReadOnly && CanExecuteMethod("EditDiscounts");
            }
        }

        /// <summary>
        /// Unit price excl. VAT less the discount per measure unit summed by FlowPriceCollection:
        /// 100 less 10 gives 90.
        /// </summary>
        public decimal PriceUnitAfterDiscountExclVAT
        {
            get { return (PriceUnitExclVAT - DiscountExclVATPerMUTotal); }
        }

        /// <summary>
        /// Incl-VAT counterpart, using the incl-VAT discount per measure unit.
        /// </summary>
        public decimal PriceUnitAfterDiscountInclVAT
        {
            get { return (PriceUnitInclVAT - DiscountInclVATPerMUTotal); }
        }

        /// <summary>
        /// Total discount in percent against the list price: list 100 and 72 after discounts give
        /// 28, passed through PriceRoundDial.Round with 0.1m. Without a positive list price or
        /// discounted price it falls back to the rate total kept by FlowPriceCollection.
        /// </summary>
        public decimal DiscountRateTotal
        {
            get
            {
                if (PriceUnitListPrice > 0 &&
                PriceUnitAfterDiscountExclVAT > 0)
                {
                    return PriceRoundDial.Round((1 - PriceUnitAfterDiscountExclVAT / PriceUnitListPrice) * 100, 0.1m);
                }
                return FlowPriceCollection.DiscountPriceTotalRateTotal;
            }
        }


		
        /// <summary>
        /// Prints the total discount with one decimal; a negative rate, i.e. a price above the list
        /// price, prints as an empty string.
        /// </summary>
        public string DiscountRateTotalPrint
        {
            get
            {
                decimal discountRateTotal = DiscountRateTotal;

                if (discountRateTotal < 0)
                {
                    return string.Empty;
                }

                return String.Format("{0:N1}", discountRateTotal);
            }
        }

        /// <summary>
        /// Discount amount for the whole line against the list price: (100 - 90) * 3 gives 30.
        /// Otherwise the collection's excl-VAT discount total is used.
        /// </summary>
        public decimal DiscountListPriceTotal
        {
            get
            {
                if (PriceUnitListPrice > 0 && PriceUnitAfterDiscountExclVAT > 0)
                {
                    return (PriceUnitListPrice - PriceUnitAfterDiscountExclVAT) * Amount;
                }
                return FlowPriceCollection.DiscountPriceTotalExclVAT;
            }
        }

        /// <summary>
        /// Incl-VAT version; it compares the grossed-up list price with the discounted incl-VAT
        /// unit price and falls back to the collection's incl-VAT discount total.
        /// </summary>
        public decimal DiscountListPriceInclVATTotal
        {
            get
            {
                if (PriceUnitListPriceInclVAT > 0 &&
                    PriceUnitAfterDiscountInclVAT > 0)
                {
                    return (PriceUnitListPriceInclVAT - PriceUnitAfterDiscountInclVAT) * Amount;
                }
                return FlowPriceCollection.DiscountPriceTotalInclVAT;
            }
        }

        /// <summary>
        /// These four discount figures are read straight from the aggregates of
        /// FlowPriceCollection, so they reflect every discount entry the collection holds.
        /// </summary>
        public decimal DiscountExclVATPerMUTotal
        {
            get { return this.FlowPriceCollection.DiscountPriceTotalExclVATPerMUTotal; }
        }

        public decimal DiscountInclVATPerMUTotal
        {
            get { return this.FlowPriceCollection.DiscountPriceTotalInclVATPerMUTotal; }
        }

        public decimal DiscountPriceTotalInclVAT
        {
            get { return this.FlowPriceCollection.DiscountPriceTotalInclVAT; }
        }

        public decimal DiscountPriceTotalExclVAT
        {
            get { return this.FlowPriceCollection.DiscountPriceTotalExclVAT; }
        }

        /// <summary>
        /// Staff discount rate on the "DiscountPriceTotalSTAFF" entry, which it shares with the
        /// staff amounts and note; 0 when missing. No service call is made.
        /// </summary>
        public decimal DiscountPriceTotalSTAFFRate
        {
            get
            {
                decimal discountPriceTotalSTAFF = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    discountPriceTotalSTAFF = FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate;
                }


                return discountPriceTotalSTAFF;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    // A new staff entry is created with incl VAT 0 and the other slots unset, and
                    // the rate is then written onto it.
                    FlowPriceCollection.AddNew("DiscountPriceTotalSTAFF", int.MinValue, 0, decimal.MinValue, decimal.MinValue);
                    FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate = value;
                    OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                    return;
                }

                if (FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate != value)
                {
                    FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate = value;
                    OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                }
            }
        }

        /// <summary>
        /// Note text on the same staff discount entry; an empty string when the entry is missing.
        /// </summary>
        public string DiscountPriceTotalSTAFFNote
        {
            get
            {
                string discountPriceTotalSTAFF = string.Empty;

                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    discountPriceTotalSTAFF = FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountNote;
                }


                return discountPriceTotalSTAFF;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    // Creating the entry from the note setter seeds it exactly as the rate setter
                    // does, so either may run first.
                    FlowPriceCollection.AddNew("DiscountPriceTotalSTAFF", int.MinValue, 0, decimal.MinValue, decimal.MinValue);
                    FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountNote = value;
                    OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                    return;
                }

                if (FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountNote != value)
                {
                    FlowPriceCollection["DiscountPriceTotalSTAFF"].DiscountNote = value;
                    OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                }
            }
        }

        /// <summary>
        /// Staff discount amount incl. VAT for this assembly only;
        /// FlowDiscountPriceTotalInclVATSTAFFChanged runs only when the value changes.
        /// </summary>
        internal decimal DiscountPriceTotalInclVATSTAFF
        {
            get { return DiscountPriceTotalInclVATSTAFFInternal; }
            set
            {
                decimal oldValue = DiscountPriceTotalInclVATSTAFFInternal;

                DiscountPriceTotalInclVATSTAFFInternal = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowDiscountPriceTotalInclVATSTAFFChanged(this);
                }
            }
        }

        /// <summary>
        /// Virtual so derived lines can change how the staff incl-VAT amount is stored or read.
        /// </summary>
        public virtual decimal DiscountPriceTotalInclVATSTAFFInternal
        {
            get
            {
                decimal discountPriceTotalInclVATSTAFF = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    discountPriceTotalInclVATSTAFF = FlowPriceCollection["DiscountPriceTotalSTAFF"].ValueInclVAT;
                }


                return discountPriceTotalInclVATSTAFF;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    FlowPriceCollection.AddNew("DiscountPriceTotalSTAFF", int.MinValue, value, decimal.MinValue, decimal.MinValue);
                    OnPropertyChanged("DiscountPriceTotalInclVATSTAFF");
                    return;
                }


                if (FlowPriceCollection["DiscountPriceTotalSTAFF"].ValueInclVAT != value)
                {
                    FlowPriceCollection["DiscountPriceTotalSTAFF"].ValueInclVAT = value;
                    OnPropertyChanged("DiscountPriceTotalInclVATSTAFF");
                }
            }
        }

        /// <summary>
        /// Excl-VAT staff amount, internal like the incl-VAT one, with
        /// FlowDiscountPriceTotalExclVATSTAFFChanged on a real change.
        /// </summary>
        internal decimal DiscountPriceTotalExclVATSTAFF
        {
            get { return DiscountPriceTotalExclVATSTAFFInternal; }
            set
            {
                decimal oldValue = DiscountPriceTotalExclVATSTAFFInternal;


                DiscountPriceTotalExclVATSTAFFInternal = value;


                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowDiscountPriceTotalExclVATSTAFFChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw excl-VAT slot of the staff entry; a new entry gets only this slot set.
        /// </summary>
        public decimal DiscountPriceTotalExclVATSTAFFInternal
        {
            get
            {
                decimal discountPriceTotalExclVATSTAFF = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    discountPriceTotalExclVATSTAFF = FlowPriceCollection["DiscountPriceTotalSTAFF"].ValueExclVAT;
                }


                return discountPriceTotalExclVATSTAFF;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSTAFF"))
                {
                    FlowPriceCollection.AddNew("DiscountPriceTotalSTAFF", int.MinValue, decimal.MinValue, value, decimal.MinValue);
                    OnPropertyChanged("DiscountPriceTotalExclVATSTAFF");
                    return;
                }

                if (FlowPriceCollection["DiscountPriceTotalSTAFF"].ValueExclVAT != value)
                {
                    FlowPriceCollection["DiscountPriceTotalSTAFF"].ValueExclVAT = value;
                    OnPropertyChanged("DiscountPriceTotalExclVATSTAFF");
                }
            }
        }

        /// <summary>
        /// Shared document discount spread onto this line, kept on "DiscountPriceTotalSHARE";
        /// unlike the staff and additional amounts it is public and has no rate or note property.
        /// </summary>
        public decimal DiscountPriceTotalInclVATSHARE
        {
            get { return DiscountPriceTotalInclVATSHAREInternal; }
            set
            {
                decimal oldValue = DiscountPriceTotalInclVATSHAREInternal;


                DiscountPriceTotalInclVATSHAREInternal = value;


                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowDiscountPriceTotalInclVATSHAREChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw incl-VAT slot of the share entry; 0 when missing.
        /// </summary>
        public decimal DiscountPriceTotalInclVATSHAREInternal
        {
            get
            {
                decimal discountPriceTotalInclVATSHARE = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSHARE"))
                {
                    discountPriceTotalInclVATSHARE = FlowPriceCollection["DiscountPriceTotalSHARE"].ValueInclVAT;
                }


                return discountPriceTotalInclVATSHARE;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSHARE"))
                {
                    FlowPriceCollection.AddNew("DiscountPriceTotalSHARE", int.MinValue, value, decimal.MinValue, decimal.MinValue);
                    OnPropertyChanged("DiscountPriceTotalInclVATSHARE");
                    return;
                }

                if (FlowPriceCollection["DiscountPriceTotalSHARE"].ValueInclVAT != value)
                {
                    FlowPriceCollection["DiscountPriceTotalSHARE"].ValueInclVAT = value;
                    OnPropertyChanged("DiscountPriceTotalInclVATSHARE");
                }
            }
        }

        /// <summary>
        /// Excl-VAT share amount; FlowDiscountPriceTotalExclVATSHAREChanged runs only on a real
        /// change.
        /// </summary>
        public decimal DiscountPriceTotalExclVATSHARE
        {
            get { return DiscountPriceTotalExclVATSHAREInternal; }
            set
            {
                decimal oldValue = DiscountPriceTotalExclVATSHAREInternal;


                DiscountPriceTotalExclVATSHAREInternal = value;


                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowDiscountPriceTotalExclVATSHAREChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw excl-VAT slot of the share entry, with the same create-or-compare pattern.
        /// </summary>
        public decimal DiscountPriceTotalExclVATSHAREInternal
        {
            get
            {
                decimal discountPriceTotalExclVATSHARE = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSHARE"))
                {
                    discountPriceTotalExclVATSHARE = FlowPriceCollection["DiscountPriceTotalSHARE"].ValueExclVAT;
                }


                return discountPriceTotalExclVATSHARE;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalSHARE"))
                {
                    FlowPriceCollection.AddNew("DiscountPriceTotalSHARE", int.MinValue, decimal.MinValue, value, decimal.MinValue);
                    OnPropertyChanged("DiscountPriceTotalExclVATSHARE");
                    return;
                }

                if (FlowPriceCollection["DiscountPriceTotalSHARE"].ValueExclVAT != value)
                {
                    FlowPriceCollection["DiscountPriceTotalSHARE"].ValueExclVAT = value;
                    OnPropertyChanged("DiscountPriceTotalExclVATSHARE");
                }
            }
        }

        /// <summary>
        /// Additional discount rate on "DiscountPriceTotalADDITIONAL"; a new entry is seeded with
        /// incl VAT 0 before the rate is written, as for the staff rate.
        /// </summary>
        public decimal DiscountPriceTotalADDITIONALRate
        {
            get
            {
                decimal discountPriceTotalADDITIONAL = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalADDITIONAL"))
                {
                    discountPriceTotalADDITIONAL = FlowPriceCollection["DiscountPriceTotalADDITIONAL"].DiscountRate;
                }


                return discountPriceTotalADDITIONAL;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalADDITIONAL"))
                {
                    FlowPriceCollection.AddNew("DiscountPriceTotalADDITIONAL", int.MinValue, 0, decimal.MinValue, decimal.MinValue);
                    FlowPriceCollection["DiscountPriceTotalADDITIONAL"].DiscountRate = value;
                    OnPropertyChanged("DiscountPriceTotalADDITIONALRate");
                    return;
                }


                if (FlowPriceCollection["DiscountPriceTotalADDITIONAL"].DiscountRate != value)
                {
                    FlowPriceCollection["DiscountPriceTotalADDITIONAL"].DiscountRate = value;
                    OnPropertyChanged("DiscountPriceTotalADDITIONALRate");
                }
            }
        }

        /// <summary>
        /// Internal additional discount amount incl. VAT; the service hook runs only on a real
        /// change.
        /// </summary>
        internal decimal DiscountPriceTotalInclVATADDITIONAL
        {
            get { return DiscountPriceTotalInclVATADDITIONALInternal; }
            set
            {
                decimal oldValue = DiscountPriceTotalInclVATADDITIONALInternal;


                DiscountPriceTotalInclVATADDITIONALInternal = value;


                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowDiscountPriceTotalInclVATADDITIONALChanged(this);
                }
            }
        }

        /// <summary>
        /// Virtual like the staff counterpart, so derived lines may override the storage.
        /// </summary>
        public virtual decimal DiscountPriceTotalInclVATADDITIONALInternal
        {
            get
            {
                decimal discountPriceTotalInclVATADDITIONAL = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalADDITIONAL"))
                {
                    discountPriceTotalInclVATADDITIONAL = FlowPriceCollection["DiscountPriceTotalADDITIONAL"].ValueInclVAT;
                }


                return discountPriceTotalInclVATADDITIONAL;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalADDITIONAL"))
                {
                    FlowPriceCollection.AddNew("DiscountPriceTotalADDITIONAL", int.MinValue, value, decimal.MinValue, decimal.MinValue);
                    OnPropertyChanged("DiscountPriceTotalInclVATADDITIONAL");
                    return;
                }


                if (FlowPriceCollection["DiscountPriceTotalADDITIONAL"].ValueInclVAT != value)
                {
                    FlowPriceCollection["DiscountPriceTotalADDITIONAL"].ValueInclVAT = value;
                    OnPropertyChanged("DiscountPriceTotalInclVATADDITIONAL");
                }
            }
        }

        /// <summary>
        /// Internal additional discount amount excl. VAT with its own service hook.
        /// </summary>
        internal decimal DiscountPriceTotalExclVATADDITIONAL
        {
            get { return DiscountPriceTotalExclVATADDITIONALInternal; }
            set
            {
                decimal oldValue = DiscountPriceTotalExclVATADDITIONALInternal;


                DiscountPriceTotalExclVATADDITIONALInternal = value;


                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowDiscountPriceTotalExclVATADDITIONALChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw excl-VAT slot of the additional discount entry.
        /// </summary>
        public decimal DiscountPriceTotalExclVATADDITIONALInternal
        {
            get
            {
                decimal discountPriceTotalExclVATADDITIONAL = 0;


                if (FlowPriceCollection.FlowPriceExists("DiscountPriceTotalADDITIONAL"))
                {
                    discountPriceTotalExclVATADDITIONAL = FlowPriceCollection["DiscountPriceTotalADDITIONAL"].ValueExclVAT;
                }


                return discountPriceTotalExclVATADDITIONAL;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("DiscountPriceTotalADDITIONAL"))
                {
                    FlowPriceCollection.AddNew("DiscountPriceTotalADDITIONAL", int.MinValue, decimal.MinValue, value, decimal.MinValue);
                    OnPropertyChanged("DiscountPriceTotalExclVATADDITIONAL");
                    return;
                }


                if (FlowPriceCollection["DiscountPriceTotalADDITIONAL"].ValueExclVAT != value)
                {
                    FlowPriceCollection["DiscountPriceTotalADDITIONAL"].ValueExclVAT = value;
                    OnPropertyChanged("DiscountPriceTotalExclVATADDITIONAL");
                }
            }
        }

        /// <summary>
        /// Base lines do not count the recycling fee in their totals; derived types that return
        /// true change the ExclPHE totals and VATValueExclPHE.
        /// </summary>
        public virtual bool IncludePHEInTotalPrice
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Off by default; derived types switch on recycling-fee handling.
        /// </summary>
        public virtual bool PHEHandle
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Recycling fee per unit incl. VAT; only this assembly may set it, and
        /// FlowPHEPriceUnitInclVATChanged runs on a real change.
        /// </summary>
        public decimal PHEPriceUnitInclVAT
        {
            get { return PHEPriceUnitInclVATInternal; }
            internal set
            {
                decimal oldValue = PHEPriceUnitInclVATInternal;


                PHEPriceUnitInclVATInternal = value;


                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPHEPriceUnitInclVATChanged(this);
                }
            }
        }

        /// <summary>
        /// Raw incl-VAT slot of "FeePriceUnitPHE"; any write notifies both fee views because both
        /// read this entry.
        /// </summary>
        public decimal PHEPriceUnitInclVATInternal
        {
            get
            {
                decimal pheInclVAT = 0;


                if (FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    pheInclVAT = FlowPriceCollection["FeePriceUnitPHE"].ValueInclVAT;
                }


                return pheInclVAT;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    FlowPriceCollection.AddNew("FeePriceUnitPHE", int.MinValue, value, decimal.MinValue, decimal.MinValue);
                    OnPropertyChanged("PHEPriceUnitInclVAT");
                    OnPropertyChanged("PHEPriceUnitExclVAT");
                    return;
                }

                if (FlowPriceCollection["FeePriceUnitPHE"].ValueInclVAT != value)
                {
                    FlowPriceCollection["FeePriceUnitPHE"].ValueInclVAT = value;
                    OnPropertyChanged("PHEPriceUnitInclVAT");
                    OnPropertyChanged("PHEPriceUnitExclVAT");
                }
            }
        }

        /// <summary>
        /// Excl-VAT fee per unit with its own service hook on change.
        /// </summary>
        public decimal PHEPriceUnitExclVAT
        {
            get { return PHEPriceUnitExclVATInternal; }
            internal set
            {
                decimal oldValue = PHEPriceUnitExclVATInternal;

                PHEPriceUnitExclVATInternal = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowPHEPriceUnitExclVATChanged(this);
                }
            }
        }

        public decimal PHEPriceUnitExclVATInternal
        {
            get
            {
                decimal pheExclVAT = 0;


                if (FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    pheExclVAT = FlowPriceCollection["FeePriceUnitPHE"].ValueExclVAT;
                }


                return pheExclVAT;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    FlowPriceCollection.AddNew("FeePriceUnitPHE", int.MinValue, decimal.MinValue, value, decimal.MinValue);
                    OnPropertyChanged("PHEPriceUnitInclVAT");
                    OnPropertyChanged("PHEPriceUnitExclVAT");
                    return;
                }

                if (FlowPriceCollection["FeePriceUnitPHE"].ValueExclVAT != value)
                {
                    FlowPriceCollection["FeePriceUnitPHE"].ValueExclVAT = value;
                    OnPropertyChanged("PHEPriceUnitInclVAT");
                    OnPropertyChanged("PHEPriceUnitExclVAT");
                }
            }
        }

        /// <summary>
        /// Tax id of the fee entry, int.MinValue when missing. Setting it throws
        /// InvalidOperationException unless a fee price was set first, since only the price setters
        /// create the entry.
        /// </summary>
        internal int PHEPriceUnitIDTaxInternal
        {
            get
            {
                int idTax = int.MinValue;


                if (FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    idTax = FlowPriceCollection["FeePriceUnitPHE"].IDTax;
                }


                return idTax;
            }
            set
            {
                if (!FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    throw new InvalidOperationException();
                }

                if (FlowPriceCollection["FeePriceUnitPHE"].IDTax != value)
                {
                    FlowPriceCollection["FeePriceUnitPHE"].IDTax = value;
                }
            }
        }

        /// <summary>
        /// Tax name of the fee entry, empty when missing; the setter has the same precondition and
        /// throws likewise.
        /// </summary>
        public string PHEPriceUnitTaxName
        {
            get
            {
                string taxName = string.Empty;


                if (FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    taxName = FlowPriceCollection["FeePriceUnitPHE"].TaxName;
                }


                return taxName;
            }
            protected set
            {
                if (!FlowPriceCollection.FlowPriceExists("FeePriceUnitPHE"))
                {
                    throw new InvalidOperationException();
                }

                if (FlowPriceCollection["FeePriceUnitPHE"].TaxName != value)
                {
                    FlowPriceCollection["FeePriceUnitPHE"].TaxName = value;
                }
            }
        }

        /// <summary>
        /// Fee total excl. VAT: Amount 3 times 2.50 gives 7.50.
        /// </summary>
        public decimal PHEPriceTotalExclVAT
        {
            get
            {
                return Amount * PHEPriceUnitExclVAT;
            }
        }

        /// <summary>
        /// Reading or writing the note loads FlowTextCollection first if needed.
        /// </summary>
        public string FlowNote
        {
            get { return FlowTextCollection.GetText(DocText.Note); }
            set { FlowTextCollection.SetText(DocText.Note, value); }
        }

        /// <summary>
        /// Gets the collection of <see cref="FlowNumber"/> objects for this <see cref="FlowBiz{T}"/>.
        /// </summary>
        [Browsable(false)]
        public FlowNumberCollection FlowNumberCollection
        {
            get
            {
                // Loaded once with this flow's ID and the obligatory number types from
                // GetObligatoryIDFlowNumberTypeList; unlike the price and text collections there
                // is no separate path for new objects.
                if (!FieldManager.FieldHasValue(FlowNumberCollectionProperty)) LoadProperty(FlowNumberCollectionProperty, VELVITO.Library.Doc.FlowNumberCollection.Get(ID, GetObligatoryIDFlowNumberTypeList()));
                return ReadProperty(FlowNumberCollectionProperty);
            }
        }

        /// <summary>
        /// Gets the IDFlowPriceType collection of <see cref="FlowPrice"/> objects for this <see cref="FlowBiz{T}"/>.
        /// </summary>
        public FlowPriceCollection FlowPriceCollection
        {
            get
            {
                // First access fetches existing entries for a saved flow or starts an empty
                // collection for a new one. Since every price accessor goes through here, the
                // first price read on a saved flow triggers the load.
                if (!FieldManager.FieldHasValue(FlowPriceCollectionProperty))
                {
                    if (!IsNew)
                    {
                        LoadProperty(FlowPriceCollectionProperty, VELVITO.Library.Doc.FlowPriceCollection.Get(ID));
                    }
                    else
                    {
                        LoadProperty(FlowPriceCollectionProperty, VELVITO.Library.Doc.FlowPriceCollection.New(ID));
                    }
                } return ReadProperty(FlowPriceCollectionProperty);
            }
            set
            {
                // Replaces the whole collection; Update then saves the supplied one.
                LoadProperty(FlowPriceCollectionProperty, value);
            }
        }

        /// <summary>
        /// Derived types without prices can return false.
        /// </summary>
        public virtual bool HasFlowPriceCollection
        {
            get { return true; }
        }

        public FlowTextCollection FlowTextCollection
        {
            get
            {
                // Same lazy pattern as the price collection: fetched for saved flows, created
                // empty for new ones.
                if (!FieldManager.FieldHasValue(FlowTextCollectionProperty))
                {
                    if (!IsNew)
                    {
                        LoadProperty(FlowTextCollectionProperty, VELVITO.Library.Doc.FlowTextCollection.Get(ID));
                    }
                    else
                    {
                        LoadProperty(FlowTextCollectionProperty, VELVITO.Library.Doc.FlowTextCollection.New(ID));
                    }
                } return ReadProperty(FlowTextCollectionProperty);
            }
            set
            {
                LoadProperty(FlowTextCollectionProperty, value);
            }
        }

        /// <summary>
        /// Loads the texts by ID when not yet loaded; unlike the property getter it fetches even
        /// when the object is new.
        /// </summary>
        public FlowTextCollection EnsureFlowTextCollectionLoaded()
        {
            if (!FieldManager.FieldHasValue(FlowTextCollectionProperty))
            {
                LoadProperty(FlowTextCollectionProperty, VELVITO.Library.Doc.FlowTextCollection.Get(ID));
            } 
            return ReadProperty(FlowTextCollectionProperty);
        }

        /// <summary>
        /// Async form of the loader. An already loaded collection is returned at once; otherwise
        /// the fetched one is stored and a property change is raised so bound views pick it up.
        /// </summary>
        public async Task<FlowTextCollection> EnsureFlowTextCollectionLoadedAsync()
        {
            if (FieldManager.FieldHasValue(FlowTextCollectionProperty))
            {
                return FlowTextCollection;
            }

            FlowTextCollection flowTextCollection = await VELVITO.Library.Doc.FlowTextCollection.GetAsync(ID);

            LoadProperty(FlowTextCollectionProperty, flowTextCollection);            
            
            OnPropertyChanged(FlowTextCollectionProperty);

            return flowTextCollection;
        }

        /// <summary>
        /// Defaults for derived types: the line takes part in the shared document discount and in
        /// the document price.
        /// </summary>
        public virtual bool IsDocDiscountPriceShare
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsIncludedInDocPrice
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Lines other than the main flow may not write PriceUnitExclVAT; every other name is left
        /// to the base rule.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            if (propertyName == "PriceUnitExclVAT" && !this.IsMainFlow)
            {
                return false;
            }

            return base.CanWriteProperty(propertyName);
        }

        /// <summary>
        /// Changes the VAT rate of the line and re-derives its prices. The id and rate are set
        /// directly, so the IDTaxVAT setter's service call is not made.
        /// </summary>
        public virtual void VATChange(int idTaxVAT, decimal taxVATRate, bool changeValueInclVAT)
        {
            SetProperty(IDTaxVATProperty, idTaxVAT);
            SetProperty(TaxVATRateProperty, taxVATRate);

            IDocBizService docBizService = ServiceProvider.GetService<IDocBizService>();

            // Every price entry except those of types 1040 and 1050 is recomputed by the service,
            // on the incl-VAT side when changeValueInclVAT is true and on the excl-VAT side
            // otherwise.
            foreach (FlowPrice flowPrice in FlowPriceCollection.Where(p => p.IDFlowPriceType != 1040 && p.IDFlowPriceType != 1050))
            {
                if (changeValueInclVAT)
                {
                    docBizService.FlowPriceSetValueInclVATInternal(this, flowPrice);
                }
                else
                {
                    docBizService.FlowPriceSetValueExclVATInternal(this, flowPrice);
                }
            }

            // Totals are recalculated after all entries are updated, and TaxVATPercent is
            // refreshed because it is derived from the new rate.
            docBizService.FlowTotalPriceReCalc(this, true);

            OnPropertyChanged("TaxVATPercent");
        }

        /// <summary>
        /// VAT may only be changed when the method is permitted, the state is 0, the object is
        /// valid and it is not read-only.
        /// </summary>
        public virtual bool CanVATChange
        {
            get
            {
                if (!CanExecuteMethod("VATChange"))
                {
                    return false;
                }

                return ReadProperty(IDStateProperty) == 0 && IsValid && !IsReadOnly;
            }
        }

        public virtual bool DiscountStaffReasonTypeRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// VAT value less the VAT part of the recycling fee when the fee is in the total. Fee 1.21
        /// incl., Amount 10 and fee total 10.00 excl. give 2.10, so VATValue 50 becomes 47.90.
        /// </summary>
        public decimal VATValueExclPHE
        {
            get
            {
                decimal vatValueExclPHE = VATValue;

                if (IncludePHEInTotalPrice &&
                    VATValue > 0 &&
                    PHEPriceUnitInclVAT > 0 &&
                    PHEPriceTotalExclVAT > 0)
                {
                    decimal phePriceTotalImFlow = PHEPriceUnitInclVAT * Amount - PHEPriceTotalExclVAT;

                    vatValueExclPHE -= phePriceTotalImFlow;
                }

                return vatValueExclPHE;
            }
        }

        /// <summary>
        /// VAT value in the tax currency, used only when the parent document's tax currency differs
        /// from its currency and the tax rate is positive. Otherwise, or with no parent, the plain
        /// VATValue is returned with any fee VAT still in it.
        /// </summary>
        public decimal VATValueExclPHECurrency
        {
            get
            {
                decimal vatValueExclPHECurrency = VATValue;

                if (VATValue > 0)
                {
                    IDocBiz doc;

                    if (TryGetParent<IDocBiz>(out doc))
                    {
                        if (doc.IDCurrencyTax != doc.IDCurrency &&
                            doc.CurrencyRateTaxRate > 0)
                        {
                            if (IncludePHEInTotalPrice &&
                                PHEPriceUnitInclVAT > 0 &&
                                PHEPriceTotalExclVAT > 0)
                            {
                                decimal phePriceTotalImFlow = PHEPriceUnitInclVAT * Amount - PHEPriceTotalExclVAT;

                                vatValueExclPHECurrency -= phePriceTotalImFlow;
                            }

                            // The fee VAT is removed first, then the result is converted: 47.90 at
                            // a rate of 25 gives 1197.50 before the service rounds it with the
                            // TaxBase type.
                            vatValueExclPHECurrency = ServiceProvider.GetService<IDocBizService>().Round(this, DocRoundType.TaxBase, vatValueExclPHECurrency * doc.CurrencyRateTaxRate);
                        }
                    }
                }

                return vatValueExclPHECurrency;
            }
        }

        /// <summary>
        /// A new list on each read with zero or one entry; the fee row is added only when both fee
        /// unit prices are non-zero, and its percent is the line's VAT percent.
        /// </summary>
        public List<PrintPHEData> PrintPHEDataCollection
        {
            get
            {
                List<PrintPHEData> printPHEDataCollection = new List<PrintPHEData>();

                if (PHEPriceUnitExclVAT != 0 &&
                    PHEPriceUnitInclVAT != 0)
                {
                    printPHEDataCollection.Add(new PrintPHEData(PHEPriceUnitExclVAT, PHEPriceUnitInclVAT, Amount, PHEPriceUnitTaxName, TaxVATPercent));
                }

                return printPHEDataCollection;
            }
        }

        #region Print Methods
        /// <summary>
        /// Read-only snapshot of the recycling fee for printing; every value is fixed by the
        /// constructor.
        /// </summary>
        [Serializable()]
        public sealed class PrintPHEData
        {
            public decimal PHEPriceUnitExclVAT
            {
                get;
                private set;
            }

            public decimal PHEPriceUnitInclVAT
            {
                get;
                private set;
            }

            public decimal PHEPriceTotalExclVAT
            {
                get;
                private set;
            }

            public decimal PHEPriceTotalInclVAT
            {
                get;
                private set;
            }

            public string PHEPriceUnitTaxName
            {
                get;
                private set;
            }

            public decimal PHETaxVATPercent
            {
                get;
                private set;
            }

            public decimal PHEVATValue
            {
                get;
                private set;
            }

            /// <summary>
            /// Totals are unit price times amount: excl. 2, incl. 2.42 and amount 5 give 10, 12.10
            /// and a VAT value of 2.10. PHEVATValue stays 0 when either total equals
            /// decimal.MinValue.
            /// </summary>
            public PrintPHEData(decimal phePriceUnitExclVAT, decimal phePriceUnitInclVAT, decimal amount, string phePriceUnitTaxName, decimal pheTaxVATPercent)
            {
                PHEPriceUnitExclVAT = phePriceUnitExclVAT;
                PHEPriceUnitInclVAT = phePriceUnitInclVAT;
                PHEPriceTotalExclVAT = phePriceUnitExclVAT * amount;
                PHEPriceTotalInclVAT = phePriceUnitInclVAT * amount;
                PHEPriceUnitTaxName = phePriceUnitTaxName;
                PHETaxVATPercent = pheTaxVATPercent;

                if (PHEPriceTotalInclVAT != decimal.MinValue && PHEPriceTotalExclVAT != decimal.MinValue)
                {
                    PHEVATValue = PHEPriceTotalInclVAT - PHEPriceTotalExclVAT;
                }
            }
        }
        #endregion

        #region Events Methods
        /// <summary>
        /// Empty hooks that derived lines override to react to reward, amount and price changes.
        /// </summary>
        public virtual void RewardReCalc()
        {
        }

        public virtual void OnAmountChanged(bool isAmountRestStoreEnabled)
        {
        }

        public virtual void OnAmountBackorderBlockChanged(string propertyName, int idDocType)
        {
        }

        public virtual void OnAmountShiftChanged(bool isAmountRestStoreEnabled)
        {
        }

        public virtual void OnPriceUnitInclVATChanged()
        {
        }

        public virtual void OnPriceTotalInclVATChanged()
        {
        }

        public virtual void OnPriceUnitExclVATChanged()
        {
        }

        public virtual void OnPriceTotalExclVATChanged()
        {
        }

        /// <summary>
        /// Refreshes both discount totals, which are read from FlowPriceCollection aggregates;
        /// overrides should call base to keep that.
        /// </summary>
        public virtual void OnDiscountChanged()
        {
            OnPropertyChanged("DiscountPriceTotalExclVAT");
            OnPropertyChanged("DiscountPriceTotalInclVAT");
        }
        #endregion

        #region Private / protected methods
        /// <summary>
        /// Number types that FlowNumberCollection.Get must always provide for this line; none by
        /// default.
        /// </summary>
        protected virtual int[] GetObligatoryIDFlowNumberTypeList()
        {
            return new int[] { };
        }
        #endregion

        #region Custom Validation Rules
        /// <summary>
        /// Adds the required-price rule on all four stored prices and the minimum-sale-price rule
        /// on both unit prices. The severity passed in RuleArgs is read from
        /// MinSalePriceValidationSeverity when the rules are added.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // The internal unit-price setters call CheckRules on these properties, so a price
            // change re-runs both rules at once.
            ValidationRules.AddRule(ValidatePriceRequired, new RuleArgs(PriceUnitInclVATProperty), RuleSeverity.Error);
            ValidationRules.AddRule(ValidatePriceRequired, new RuleArgs(PriceTotalInclVATProperty), RuleSeverity.Error);
            ValidationRules.AddRule(ValidatePriceRequired, new RuleArgs(PriceUnitExclVATProperty), RuleSeverity.Error);
            ValidationRules.AddRule(ValidatePriceRequired, new RuleArgs(PriceTotalExclVATProperty), RuleSeverity.Error);

            ValidationRules.AddRule(ValidateMinSalePrice, new RuleArgs(PriceUnitInclVATProperty, MinSalePriceValidationSeverity), RuleSeverity.Warning);
            ValidationRules.AddRule(ValidateMinSalePrice, new RuleArgs(PriceUnitExclVATProperty, MinSalePriceValidationSeverity), RuleSeverity.Warning);
        }

        /// <summary>
        /// Fails only when the price equals decimal.MinValue; a missing entry reads as 0 and
        /// passes. Any other property name passes, and the bool becomes a RuleResult through its
        /// implicit conversion.
        /// </summary>
        protected virtual RuleResult ValidatePriceRequired(RuleArgs e)
        {
            bool result = true;

            if (e.PropertyName == PriceUnitInclVATProperty.Name)
            {
                result = PriceUnitInclVAT != decimal.MinValue;
            }
            else if (e.PropertyName == PriceUnitExclVATProperty.Name)
            {
                result = PriceUnitExclVAT != decimal.MinValue;
            }
            else if (e.PropertyName == PriceTotalInclVATProperty.Name)
            {
                result = PriceTotalInclVAT != decimal.MinValue;
            }
            else if (e.PropertyName == PriceTotalExclVATProperty.Name)
            {
                result = PriceTotalExclVAT != decimal.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Static adapter the framework calls; it casts the target to T and replaces a failure with
        /// the framework's value-required message built from the property's friendly name.
        /// </summary>
        protected static RuleResult ValidatePriceRequired(object target, RuleArgs e)
        {
            RuleResult result = ((T)target).ValidatePriceRequired(e);

            if (!result.Result)
            {
                return RuleResult.Failure(
                    string.Format(AvalancheX.Properties.Resources.ValueRequiredRule, e.PropertyFriendlyName));
            }

            return result;
        }

        /// <summary>
        /// Passes by default; an override that fails should set minSalePrice so the message can
        /// show it.
        /// </summary>
        protected virtual RuleResult ValidateMinSalePrice(ref decimal minSalePrice)
        {
            return true;
        }

        /// <summary>
        /// Derived types may lower the min-price check to a warning or other severity.
        /// </summary>
        protected virtual RuleSeverity MinSalePriceValidationSeverity
        {
            get
            {
                return RuleSeverity.Error;
            }
        }

        /// <summary>
        /// minSalePrice starts at 0, so a failing override that never assigns it produces a message
        /// showing 0.
        /// </summary>
        private static RuleResult ValidateMinSalePrice(object target, RuleArgs e)
        {
            decimal minSalePrice = default(decimal);
                        
            RuleResult result = ((T)target).ValidateMinSalePrice(ref minSalePrice);

            if (!result.Result)
            {
                return RuleResult.Failure(
                    string.Format(Resources.FlowBiz_MinSalePriceErrorText, minSalePrice));
            }

            return result;
        }

        /// <summary>
        /// Rules are attached to PriceUnitExclVAT only, so errors asked for the External name are
        /// read from it; other names are passed on unchanged.
        /// </summary>
        protected override System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == PriceUnitExclVATExternalProperty.Name)
            {
                return base.GetErrors(PriceUnitExclVATProperty.Name);
            }

            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// Error changes on PriceUnitExclVAT are raised again for its External name; that second
        /// call does not match, so it does not recurse further.
        /// </summary>
        protected override void OnErrorsChanged(string propertyName)
        {
            base.OnErrorsChanged(propertyName);

            if (propertyName == PriceUnitExclVATProperty.Name)
            {
                OnErrorsChanged(PriceUnitExclVATExternalProperty.Name);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="map"></param>
        protected FlowBiz(DataMap map)
            : base(map)
        {
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        protected FlowBiz()
        {
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected FlowBiz(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region DB Methods
        /// <summary>
        /// The VAT id and rate come from this class's Criteria, so a plain Flow&lt;T&gt;.Criteria
        /// would fail the cast. Base and value start at 0 rather than unset.
        /// </summary>
        protected override void Create(Flow<T>.Criteria criteria)
        {
            base.Create(criteria);

            LoadProperty(IDTaxVATProperty, ((Criteria)criteria).IDTaxVAT);
            LoadProperty(TaxVATRateProperty, ((Criteria)criteria).TaxVATRate);

            LoadProperty(VATBaseProperty, 0m);
            LoadProperty(VATValueProperty, 0m);
        }

        /// <summary>
        /// Does nothing when neither the line nor its children changed; base.Update runs first, and
        /// new collections are then given the ID it leaves.
        /// </summary>
        internal override void Update()
        {
            if (!IsDirty)
            {
                return;
            }

            base.Update();

            // The VAT row is written only when the line's own fields changed and a VAT id is set;
            // reverse charge is added only when set.
            if (IsSelfDirty && IDTaxVAT != int.MinValue)
            {
                DataMap parameters = new DataMap(6);
                parameters.Add("IDFlow", ID);
                parameters.Add("IDTaxVAT", IDTaxVAT);
                parameters.Add("TaxVATRate", TaxVATRate);
                parameters.Add("VATBase", VATBase);
                parameters.Add("VATValue", VATValue);
                
                if (IDVATReverseChargeType != int.MinValue)
                {
                    parameters.Add("IDVATReverseChargeType", IDVATReverseChargeType);
                }

                ServiceProvider.GetService<IPersister>().Execute("pFlowVAT_IU", parameters, -1, true);
            }

            // Only loaded collections are saved, so an untouched lazy collection costs no query;
            // new ones first take the line's ID.
            if (FieldManager.FieldHasValue(FlowNumberCollectionProperty))
            {
                if (IsNew)
                {
                    FlowNumberCollection.IDFlow = ID;
                }

                FlowNumberCollection.Update();
            }

            if (FieldManager.FieldHasValue(FlowPriceCollectionProperty))
            {
                if (IsNew)
                {
                    FlowPriceCollection.IDFlow = ID;
                }

                FlowPriceCollection.Update();
            }

            if (FieldManager.FieldHasValue(FlowTextCollectionProperty))
            {
                if (IsNew)
                {
                    FlowTextCollection.IDFlow = ID;
                }

                FlowTextCollection.Update();
            }
        }

        /// <summary>
        /// After the base copy, prices and texts are fetched again by ID and every item is marked
        /// new, so the next Update stores them as fresh rows; number lists are not copied here.
        /// </summary>
        internal override void Copy(IFlowData flowData)
        {
            base.Copy(flowData);

            LoadProperty(FlowPriceCollectionProperty, VELVITO.Library.Doc.FlowPriceCollection.Get(ID));

            foreach (FlowPrice flowPrice in FlowPriceCollection)
            {
                flowPrice.MarkNew();
            }

            LoadProperty(FlowTextCollectionProperty, VELVITO.Library.Doc.FlowTextCollection.Get(ID));

            foreach (FlowText flowText in FlowTextCollection)
            {
                flowText.MarkNew();
            }
        }
        #endregion

        #region Criteria
        /// <summary>
        /// Creation criteria carrying the starting VAT id and rate; both are set once by the
        /// constructor and cannot be changed later.
        /// </summary>
        [Serializable()]
        protected new class Criteria : Flow<T>.Criteria
        {
            private static IPropertyInfo<int> IDTaxVATProperty = RegisterProperty<int>(p => ((Criteria)p).IDTaxVAT);
            private static IPropertyInfo<decimal> TaxVATRateProperty = RegisterProperty<decimal>(p => ((Criteria)p).TaxVATRate);

            public decimal TaxVATRate
            {
                get { return ReadProperty(TaxVATRateProperty); }
                private set { LoadProperty(TaxVATRateProperty, value); }
            }

            public int IDTaxVAT
            {
                get { return ReadProperty(IDTaxVATProperty); }
                private set { LoadProperty(IDTaxVATProperty, value); }
            }

            /// <summary>
            /// Flow, object, document and row arguments go to the base criteria; only the two VAT
            /// values are kept here.
            /// </summary>
            public Criteria(int idFlowParent, int idObjectType, int idDoc, int rowNumber, int idTaxVAT, decimal taxVATRate)
                : base(idFlowParent, idObjectType, idDoc, rowNumber)
            {
                IDTaxVAT = idTaxVAT;
                TaxVATRate = taxVATRate;
            }

            /// <summary>
            /// Lets the framework rebuild the criteria from serialized data.
            /// </summary>
            protected Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }
        #endregion
    }
}
