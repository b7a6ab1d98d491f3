/*
 * Holds a list of tax entries. Each entry carries a current rate, a fixed value, a flag giving its
 * kind, and dated values parsed from an XML string when the entry is fetched. TaxDial.Get fetches
 * the list in-process on the server, or through the data portal on a client. The static helpers
 * fetch the dial registered as "TaxDialX" from ToolSupport and forward the call to the matching
 * Core method. Every Core method first finds the entry by ID through GetTaxItem, which throws when
 * no entry matches, and then applies that entry's ValidRate, ValidValue or RateValueFlag.
 */
using System;
using System.Linq;
using System.Xml;
using XmlConvert = System.Xml.XmlConvert;
using System.Xml.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Components;

using BRATEREX.Library;
using BRATEREX.Library.Common;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;

#pragma warning disable CS1591

namespace VELVITO.Library.Tax
{
    [Serializable]
    public class TaxDialEntry : DialEntryBase<TaxDialEntry>
    {
        static IPropertyInfo<System.Int32> IDTaxTypeProperty = RegisterProperty<System.Int32>(p => p.IDTaxType);
        public System.Int32 IDTaxType { get { return ReadProperty<System.Int32>(IDTaxTypeProperty); } set { SetProperty(IDTaxTypeProperty, value); } }

        static IPropertyInfo<System.Int32> IDTaxBizTypeProperty = RegisterProperty<System.Int32>(p => p.IDTaxBizType);
        public System.Int32 IDTaxBizType { get { return ReadProperty<System.Int32>(IDTaxBizTypeProperty); } set { SetProperty(IDTaxBizTypeProperty, value); } }

        static IPropertyInfo<System.Int32> IDCountryProperty = RegisterProperty<System.Int32>(p => p.IDCountry);
        public System.Int32 IDCountry { get { return ReadProperty<System.Int32>(IDCountryProperty); } set { SetProperty(IDCountryProperty, value); } }

        static IPropertyInfo<System.Int32> RateValueFlagProperty = RegisterProperty<System.Int32>(p => p.RateValueFlag);
        public System.Int32 RateValueFlag { get { return ReadProperty<System.Int32>(RateValueFlagProperty); } set { SetProperty(RateValueFlagProperty, value); } }

        static IPropertyInfo<System.Decimal> ValidRateProperty = RegisterProperty<System.Decimal>(p => p.ValidRate);
        public System.Decimal ValidRate { get { return ReadProperty<System.Decimal>(ValidRateProperty); } set { SetProperty(ValidRateProperty, value); } }

        static IPropertyInfo<System.Decimal> ValidValueProperty = RegisterProperty<System.Decimal>(p => p.ValidValue);
        public System.Decimal ValidValue { get { return ReadProperty<System.Decimal>(ValidValueProperty); } set { SetProperty(ValidValueProperty, value); } }

        /// <summary>
        /// "P2" formats the rate as a percentage with two decimals under the current culture, so
        /// 0.21 shows as 21.00 %. The text is empty while ValidRate has no value.
        /// </summary>
        public override string DisplayText { get { return FieldManager.FieldHasValue(ValidRateProperty) ? this.ReadProperty(ValidRateProperty).ToString("P2") : string.Empty; } }

        /// <summary>
        /// The property is filled at fetch time by TaxValuesConverter, which turns the stored XML
        /// string into an array. The property has no setter, so this conversion is its only source.
        /// </summary>
        static IPropertyInfo<TaxDialEntryValue[]> TaxValuesProperty = RegisterProperty<TaxDialEntryValue[]>(p => p.TaxValues,
            new PropertyMetadata.Fetch(true) { Converter = TaxValuesConverter.Instance, });
        public TaxDialEntryValue[] TaxValues { get { return ReadProperty<TaxDialEntryValue[]>(TaxValuesProperty); } }

        /// <summary>
        /// Returns Decimal.MinValue when TaxValues is null or no value covers the date. Callers
        /// must check for that value before doing arithmetic with it.
        /// </summary>
        public Decimal GetValidRate(DateTime date)
        {
            var validRate = Decimal.MinValue;

            if (this.TaxValues != null)
            {
                // Each range is half-open: a date equal to ValidFrom matches, but a date equal to
                // ValidTill falls to the next value. When ranges overlap, the first one in array
                // order wins.
                var taxValue = this.TaxValues.FirstOrDefault(tv => tv.ValidFrom <= date && date < tv.ValidTill);
                if (taxValue != null) { validRate = taxValue.Rate; }
            }

            return validRate;
        }

        private sealed class TaxValuesConverter : DataConverterBase<TaxValuesConverter, System.String, TaxDialEntryValue[]>
        {
            public override TaxDialEntryValue[] ConvertSource(System.String source)
            {
                if (!string.IsNullOrEmpty(source))
                {
                    // The source must be one root element with child "Value" elements. Each child
                    // needs the attributes IDTaxValue, ValidFrom, ValidTill, Rate and Value; a
                    // missing one makes the .Value access fail, and a badly formatted number makes
                    // XmlConvert throw. Dates are read as local time.
                    return XElement.Parse(source).Elements("Value").Select(i => new TaxDialEntryValue(
                        XmlConvert.ToInt32(i.Attribute("IDTaxValue").Value),
                        XmlConvert.ToDateTime(i.Attribute("ValidFrom").Value, XmlDateTimeSerializationMode.Local),
                        XmlConvert.ToDateTime(i.Attribute("ValidTill").Value, XmlDateTimeSerializationMode.Local),
                        XmlConvert.ToDecimal(i.Attribute("Rate").Value),
                        XmlConvert.ToDecimal(i.Attribute("Value").Value))).ToArray();
                }
                else
                {
                    // A null or empty source gives a null array, and GetValidRate then returns its
                    // MinValue result.
                    return null;
                }

            }
            public override System.String ConvertTarget(TaxDialEntryValue[] target)
            {
                // The conversion only runs from string to array; writing the values back is not
                // supported.
                throw new NotSupportedException();
            }
        }

        #region Factory Methods

        internal static TaxDialEntry New()
        {
            return new TaxDialEntry();
        }

        internal static TaxDialEntry Empty()
        {
            // A placeholder entry with ID Int32.MinValue and empty code and name. Int32.MinValue
            // is also the "none" default used for idDPH below.
            var item = new TaxDialEntry() { ID = Int32.MinValue };
            {
                item.Code = item.Name = string.Empty;
            }
            return item;
        }

        internal static TaxDialEntry Get(DataMap map)
        {
            return new TaxDialEntry(map);
        }

        #endregion

        #region Construction

        private TaxDialEntry() { }

        private TaxDialEntry(DataMap map) : base(map) { }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Je validováno frameworkem.")]
        private TaxDialEntry(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }

    [Serializable]
    public sealed class TaxDialEntryValue : MobileObject
    {
        /// <summary>
        /// Every property defaults to its type's MinValue until the constructor or OnSetState sets
        /// it. Private setters keep instances fixed once built.
        /// </summary>
        public System.Int32 IDTaxValue { get; private set; } = Int32.MinValue;
        public System.DateTime ValidFrom { get; private set; } = DateTime.MinValue;
        public System.DateTime ValidTill { get; private set; } = DateTime.MinValue;
        public System.Decimal Rate { get; private set; } = Decimal.MinValue;
        public System.Decimal Value { get; private set; } = Decimal.MinValue;

        public TaxDialEntryValue(System.Int32 idTaxValue, System.DateTime validFrom, System.DateTime validTill, System.Decimal rate, System.Decimal value)
        {
            this.IDTaxValue = idTaxValue;
            this.ValidFrom = validFrom;
            this.ValidTill = validTill;
            this.Rate = rate;
            this.Value = value;
        }


        #region SerializationInfoIO

        private TaxDialEntryValue(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            {
                // These key names must match the ones OnSetState reads. Renaming one side silently
                // leaves that field at its MinValue default.
                info.AddValue("IDTaxValue", this.IDTaxValue);
                info.AddValue("ValidFrom", this.ValidFrom);
                info.AddValue("ValidTill", this.ValidTill);
                info.AddValue("Rate", this.Rate);
                info.AddValue("Value", this.Value);
            }
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            {
                // Only names present in the state are read back. Fields missing from older or
                // partial state keep their MinValue defaults instead of throwing.
                SerializationInfoExtensions.NameSet set = info.GetNameSet();
                if (set.Contains("IDTaxValue")) { this.IDTaxValue = info.GetValue<System.Int32>("IDTaxValue"); }
                if (set.Contains("ValidFrom")) { this.ValidFrom = info.GetValue<System.DateTime>("ValidFrom"); }
                if (set.Contains("ValidTill")) { this.ValidTill = info.GetValue<System.DateTime>("ValidTill"); }
                if (set.Contains("Rate")) { this.Rate = info.GetValue<System.Decimal>("Rate"); }
                if (set.Contains("Value")) { this.Value = info.GetValue<System.Decimal>("Value"); }
            }
        }

        #endregion
    }

    [Serializable]
    public class TaxDial : DialBase<TaxDial, TaxDialEntry>
    {
        public override IDialEntry GetNewEntry()
        {
            var entry = TaxDialEntry.New();
            {
                // The entry is added to the dial before it is returned, so the caller edits an
                // item already in the list.
                this.Add(entry);
            }
            return entry;
        }

        protected override Func<DataMap, TaxDialEntry> GetGetChildMethod()
        {
            // The dial calls this factory once for each fetched data row to build an entry.
            return TaxDialEntry.Get;
        }


        #region Factory Methods

        public static TaxDial Get(System.String code)
        {
            // On the server the dial fetches its data in-process. Elsewhere the same criteria go
            // through the data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new TaxDial();
                {
                    dial.Fetch(new TaxDial.Criteria(code));
                }
                return dial;
            }
            else
            {
                // Client context...
                return DataPortal.Fetch<TaxDial>(new TaxDial.Criteria(code));
            }
        }

        #endregion

        #region Construction

        private TaxDial() { }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId  = "1", Justification = "Je validováno frameworkem.")]
        private TaxDial(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region AddTaxDPHCore

        private TaxDialEntry GetTaxItem(int idTax)
        {
            // Matches on ID and takes the first hit; an unknown ID throws
            // ArgumentOutOfRangeException rather than returning null.
            var taxItem = this.FirstOrDefault(i => i.ID == idTax);
            if (taxItem == null) { throw new ArgumentOutOfRangeException(Resources.TaxDial_NotFoundException); }

            return taxItem;
        }

        public System.Decimal AddDPHCore(System.Int32 idCurrency, System.Decimal value, System.Int32 idDPH)
        {
            var taxItem = this.GetTaxItem(idDPH);
            // No rounding is applied here. For example, value 100 at ValidRate 0.21 gives 100 ×
            // 1.21 = 121.
            return value * (Decimal.One + taxItem.ValidRate);
        }

        /// <summary>
        /// Removes VAT by taking the VAT share out of a gross amount, rounding three times under
        /// the currency's rules 3012, 3010 and 3011. Example at rate 0.21 on 121: the share 0.21 /
        /// 1.21 ≈ 0.173554 is rounded by 3012; 121 × share ≈ 21.00 is rounded by 3010; and the net
        /// 121 − 21 = 100 is rounded by 3011. The result is the net amount.
        /// </summary>
        public System.Decimal RemDPHCore(System.Int32 idCurrency, System.Decimal value, System.Int32 idDPH)
        {
            var dphRate = this.GetTaxItem(idDPH).ValidRate;
            return PriceRoundDial.Round(idCurrency, 3011, value - PriceRoundDial.Round(idCurrency, 3010, value * PriceRoundDial.Round(idCurrency, 3012, dphRate / (Decimal.One + dphRate))));
        }

        public System.Decimal AddPHECore(System.Int32 idCurrency, System.Decimal value, System.Int32 idPHE, Int32 idDPH = Int32.MinValue)
        {
            var taxItem = this.GetTaxItem(idPHE);
            // The entry's fixed ValidValue is added; when idDPH is given, that amount first has
            // DPH added. Example: value 50, ValidValue 10, DPH rate 0.21 gives 50 + 12.1 = 62.1.
            var pheValue = idDPH != Int32.MinValue ? this.AddDPHCore(idCurrency, taxItem.ValidValue, idDPH) : taxItem.ValidValue;
            return value + pheValue;
        }

        public System.Decimal RemPHECore(System.Int32 idCurrency, System.Decimal value, System.Int32 idPHE, Int32 idDPH = Int32.MinValue)
        {
            var taxItem = this.GetTaxItem(idPHE);
            // With idDPH, the subtracted amount is ValidValue with DPH taken out by RemDPHCore, so
            // it passes through the currency rounding. Without idDPH, ValidValue is subtracted as
            // is.
            var pheValue = idDPH != Int32.MinValue ? this.RemDPHCore(idCurrency, taxItem.ValidValue, idDPH) : taxItem.ValidValue;
            return value - pheValue;
        }

        public System.Boolean IsDPHCore(System.Int32 idTax)
        {
            var taxItem = this.GetTaxItem(idTax);
            // RateValueFlag 1 marks a DPH entry and 2 a PHE entry; any other flag makes both
            // IsDPHCore and IsPHECore return false.
            return taxItem.RateValueFlag == 1;
        }

        public System.Boolean IsPHECore(System.Int32 idTax)
        {
            var taxItem = this.GetTaxItem(idTax);
            return taxItem.RateValueFlag == 2;
        }

        #endregion

        #region AddTaxDPHStatic

        public static System.Decimal AddDPH(System.Int32 idCurrency, System.Decimal value, System.Int32 idDPH)
        {
            // Every static helper looks the dial up again on each call. The explicit cast throws
            // InvalidCastException if the object registered under "TaxDialX" is not a TaxDial.
            return ((TaxDial)ToolSupport.GetDial("TaxDialX")).AddDPHCore(idCurrency, value, idDPH);
        }

        public static System.Decimal RemDPH(System.Int32 idCurrency, System.Decimal value, System.Int32 idDPH)
        {
            return ((TaxDial)ToolSupport.GetDial("TaxDialX")).RemDPHCore(idCurrency, value, idDPH);
        }

        public static System.Decimal AddPHE(System.Int32 idCurrency, System.Decimal value, System.Int32 idPHE, Int32 idDPH = Int32.MinValue)
        {
            return ((TaxDial)ToolSupport.GetDial("TaxDialX")).AddPHECore(idCurrency, value, idPHE, idDPH);
        }

        public static System.Decimal RemPHE(System.Int32 idCurrency, System.Decimal value, System.Int32 idPHE, Int32 idDPH = Int32.MinValue)
        {
            return ((TaxDial)ToolSupport.GetDial("TaxDialX")).RemPHECore(idCurrency, value, idPHE, idDPH);
        }

        public static System.Boolean IsDPH(System.Int32 idTax)
        {
            return ((TaxDial)ToolSupport.GetDial("TaxDialX")).IsDPHCore(idTax);
        }

        public static System.Boolean IsPHE(System.Int32 idTax)
        {
            return ((TaxDial)ToolSupport.GetDial("TaxDialX")).IsPHECore(idTax);
        }

        #endregion
    }
}
