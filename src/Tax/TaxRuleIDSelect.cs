/*
 * A command that takes an owner, a tax business type, a VAT date and an optional partner, and asks
 * the stored procedure "pTaxRule_ID_S" for a tax rule ID, a tax currency ID and an OSS mode flag.
 * Execute and ExecuteAsync load the inputs into a new instance and send it through the data
 * portal. There, DataPortalExecute runs the private Execute, which builds a DataMap of inputs plus
 * three typed output slots, runs the persister and loads the outputs into read-only properties. If
 * the procedure gives no rule ID, an exception is thrown instead of a result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

using BRATEREX.Library.Properties;

#pragma warning disable CS1591

namespace VELVITO.Library.Tax
{
    [Serializable]
    public sealed class TaxRuleIDSelect : CommandBase<TaxRuleIDSelect>
    {
        static IPropertyInfo<Int32> IDOwnerProperty = RegisterProperty<Int32>(p => p.IDOwner);
        public Int32 IDOwner { get { return this.ReadProperty(IDOwnerProperty); } }

        static IPropertyInfo<Int32> IDTaxBizTypeProperty = RegisterProperty<Int32>(p => p.IDTaxBizType);
        public Int32 IDTaxBizType { get { return this.ReadProperty(IDTaxBizTypeProperty); } }

        static IPropertyInfo<DateTime> VATDateProperty = RegisterProperty<DateTime>(p => p.VATDate);
        public DateTime VATDate { get { return this.ReadProperty(VATDateProperty); } }
        
        static IPropertyInfo<Int32> IDTaxRuleProperty = RegisterProperty<Int32>(p => p.IDTaxRule);
        public Int32 IDTaxRule { get { return this.ReadProperty(IDTaxRuleProperty); } }

        static IPropertyInfo<Int32> IDCurrencyTaxProperty = RegisterProperty<Int32>(p => p.IDCurrencyTax);
        public Int32 IDCurrencyTax { get { return this.ReadProperty(IDCurrencyTaxProperty); } }

        static IPropertyInfo<Int32> IDContactPartnerProperty = RegisterProperty<Int32>(p => p.IDContactPartner);
        public Int32 IDContactPartner { get { return this.ReadProperty(IDContactPartnerProperty); } }

        static IPropertyInfo<Boolean> OSSModeProperty = RegisterProperty<Boolean>(p => p.OSSMode);
        public Boolean OSSMode { get { return this.ReadProperty(OSSModeProperty); } }

        #region Factory Methods

        /// <summary>
        /// The caller reads IDTaxRule, IDCurrencyTax and OSSMode from the returned instance. Pass
        /// Int32.MinValue as idContactPartner to leave the partner out.
        /// </summary>
        public static TaxRuleIDSelect Execute(Int32 idOwner, Int32 idTaxBizType, DateTime vatDate, Int32 idContactPartner)
        {
            return DataPortal.Execute<TaxRuleIDSelect>(new TaxRuleIDSelect(idOwner, idTaxBizType, vatDate, idContactPartner));
        }

        public static System.Threading.Tasks.Task<TaxRuleIDSelect> ExecuteAsync(Int32 idOwner, Int32 idTaxBizType, DateTime vatDate, Int32 idContactPartner)
        {
            return DataPortal.ExecuteAsync<TaxRuleIDSelect>(new TaxRuleIDSelect(idOwner, idTaxBizType, vatDate, idContactPartner));
        }

        #endregion

        #region Construction

        private TaxRuleIDSelect(Int32 idOwner, Int32 idTaxBizType, DateTime vatDate, Int32 idContactPartner)
        {
            // The inputs are stored as registered properties so they travel with the command to
            // wherever Execute runs.
            this.LoadProperty(IDOwnerProperty, idOwner);
            this.LoadProperty(IDTaxBizTypeProperty, idTaxBizType);
            this.LoadProperty(VATDateProperty, vatDate);
            this.LoadProperty(IDContactPartnerProperty, idContactPartner);
        }

        private TaxRuleIDSelect() { }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId  = "1", Justification = "Je validováno frameworkem.")]
        private TaxRuleIDSelect(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            var data = new DataMap(5)
            {
                { nameof(this.IDOwner), this.IDOwner },
                { nameof(this.IDTaxBizType), this.IDTaxBizType },
                { nameof(this.VATDate), this.VATDate },
            };

            // The partner is sent only when it is set. Unlike the bare property names used for the
            // other inputs, its key carries an "@" prefix.
            if (this.IDContactPartner != Int32.MinValue) { data.Add("@IDContactPartner", this.IDContactPartner); }

            // Each DataMapping entry with a null value declares a typed output that the procedure
            // fills in.
            data.Add(new DataMapping(nameof(this.IDTaxRule), typeof(Int32)), null);
            data.Add(new DataMapping(nameof(this.IDCurrencyTax), typeof(Int32)), null);
            data.Add(new DataMapping(nameof(this.OSSMode), typeof(Boolean)), null);

            persister.Execute("pTaxRule_ID_S", data, -1, false);
            // A null rule ID means no rule matched. The exception uses the Suppress report mode.
            if (data[nameof(this.IDTaxRule)] == null) { throw new AvalancheException(Resources.TaxRuleIDSelect_IDTaxRuleNotFound, ExceptionReportMode.Suppress); }

            this.LoadProperty(IDTaxRuleProperty, (Int32)data[nameof(this.IDTaxRule)]);
            // These outputs are unboxed without a null check, so the procedure must fill them
            // whenever it returns a rule ID.
            this.LoadProperty(IDCurrencyTaxProperty, (Int32)data[nameof(this.IDCurrencyTax)]);
            this.LoadProperty(OSSModeProperty, (Boolean)data[nameof(this.OSSMode)]);
        }

        #region DataPortal Implementation

        protected override void DataPortalExecute()
        {
            this.Execute();
        }

        #endregion
    }
}
