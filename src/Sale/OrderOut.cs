/*
 * Business object for outgoing sale documents, where one class serves several numeric document
 * types (IDDocType) and behaves differently for each. Four static tables keyed by IDDocType decide
 * which dates, numbers, amount columns, follow-up actions, closing procedure and payment-flow
 * codes apply. Create and Fetch both call SetDocConfiguration, which copies the table rows into
 * runtime flag properties, and then resolve read-only state; setting IDAttribute re-runs the
 * configuration for some types. Customer and DocBizCond are loaded on first read and cached, and
 * DocBizCond reads Customer, so the customer role row must be in place first. Update saves the
 * base document, then extra order rows, files and a repair price through stored procedures, while
 * the Can* methods combine flags with closed, dirty, branch and task state to decide which actions
 * are offered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using Newtonsoft.Json;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;
using VELVITO.Library.Store;
using VELVITO.Library.Tax;
using static VELVITO.Library.Doc.DocDate;

namespace VELVITO.Library.Sale
{
    /// <summary>
    /// Serializable so instances can travel through DataPortal between client and server. The class
    /// derives from DocStore with order rows and customer-stat business conditions, and implements
    /// the customer and partner selector interfaces.
    /// </summary>
    [Serializable]
    public class OrderOut : DocStore<OrderOutFlowCollection, OrderOutFlow, DocBizCondCustomerStats>
        , IDocCustomerSelector, IDDocPartnerSelector
    {
        /// <summary>
        /// Types 10010, 10036 and 10050 must not use the shared anonymous partner. For these types
        /// Create does not set the anonymous default customer, and IsCustomerValid fails when it is
        /// set. The array is built on first read and cached in a NonSerialized field, so after
        /// serialization it is rebuilt on the next read. The property is virtual so a subclass can
        /// return another list.
        /// </summary>
        public virtual int[] NonAnonymousDocTypes
        {
            get
            {
                if (_nonAnonymousDocTypes == null)
                {
                    _nonAnonymousDocTypes = new int[] {10010, 10036, 10050};
                }

                return _nonAnonymousDocTypes;
            }
        }

        protected override bool IsAuthorizable
        {
            get { return true; }
        }

        /// <summary>
        /// Hides the anonymous partner. When IDCustomer is CoreModule.PartnerIDAnonymous the
        /// property returns int.MinValue, the "no value" marker used throughout this class, so
        /// partner-based logic sees no partner.
        /// </summary>
        public override int IDContactPartner
        {
            get { return IDCustomer == CoreModule.PartnerIDAnonymous ? int.MinValue : IDCustomer; }
        }

        public override int IDUnitRole
        {
            get { return 2; }
        }

        public override int IDCurrencyComputeRole
        {
            get { return 20; }
        }

        public override int IDPriceListValueRole
        {
            get { return 200; }
        }

        public override bool HandleGifts
        {
            get { return true; }
        }

        /// <summary>
        /// A new array is built on every read, so a caller that changes the result does not affect
        /// later reads.
        /// </summary>
        public override int[] IDItemTypeTable
        {
            get { return new int[] {2001, 2020, 2030}; }
        }

        protected override bool AllowStoreDescriptorType
        {
            get { return false; }
        }

        protected override int IDStoreRole
        {
            get { return 10; }
        }
        /// <summary>
        /// Store-location handling is switched on only for types 10010, 10011, 10050 and 10054;
        /// every other type, including 10003, answers false.
        /// </summary>
        internal override bool HandleLocation
        {
            get
            {
                return IDDocType == 10010 || IDDocType == 10011 || IDDocType == 10050 || IDDocType == 10054;
            }
        }

        /// <summary>
        /// Only type 10012 skips the base cancel-reason validation. DeleteSelf still writes a
        /// cancel reason for 10012 with attribute 10010200 when one has been given.
        /// </summary>
        protected override bool SuppressDocCancelReasonValidation
        {
            get { return IDDocType == 10012; }
        }

        /// <summary>
        /// Attribute code that refines the document type and is read from pOrderOut_S in Fetch. The
        /// setter stores the value through SetProperty and then re-runs SetDocConfiguration in two
        /// cases: 10012 with 10010200 or 10010250, and 10036 with 10010250. Those combinations
        /// override amount columns and invoice actions in that method. Without the re-run, the
        /// flags would keep the values computed for the old attribute until the next fetch.
        /// </summary>
        public int IDAttribute
        {
            get { return ReadProperty(IDAttributeProperty); }
            set
            {
                SetProperty<int>(IDAttributeProperty, value);

                if (IDDocType == 10012 && (IDAttribute == 10010200 || IDAttribute == 10010250))
                {
                    SetDocConfiguration();
                }
                else if (IDDocType == 10036 && (IDAttribute == 10010250))
                {
                    SetDocConfiguration();
                }

                // QuickSale has no backing field and is derived from IDAttribute, so its change is
                // raised here on every set for bindings to refresh.
                OnPropertyChanged("QuickSale");
            }
        }

        /// <summary>
        /// True only for attribute 10010500; computed on each read, never stored.
        /// </summary>
        public bool QuickSale
        {
            get { return IDAttribute == 10010500; }
        }

        /// <summary>
        /// Filled by pOrderOut_S during Fetch. The internal setter uses LoadProperty directly,
        /// unlike IDAttribute, which goes through SetProperty.
        /// </summary>
        public int IDTicket
        {
            get { return ReadProperty(IDTicketProperty); }
            internal set { LoadProperty(IDTicketProperty, value); }
        }

        /// <summary>
        /// Task link read from pOrderOut_S, with no setter. Most Can* checks (offer, invoice,
        /// advance, discount, delete, close) refuse while IDTask is set and IDTaskState is not 3.
        /// The cancel and location-dispatch checks instead compare IDTaskState with 0.
        /// </summary>
        public int IDTask
        {
            get { return ReadProperty(IDTaskProperty); }
        }

        /// <summary>
        /// State of the linked task. It is only meaningful when IDTask is set; see the checks
        /// described on IDTask.
        /// </summary>
        public int IDTaskState
        {
            get { return ReadProperty(IDTaskStateProperty); }
        }

        /// <summary>
        /// The web shop is not a field of its own: it is the contact of the contact-role row of
        /// type 3060. The getter returns int.MinValue when that row is missing.
        /// </summary>
        public int IDWebShop
        {
            get
            {
                var result = int.MinValue;
                var docContactRoleWebShop = DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == 3060);

                if (docContactRoleWebShop != null)
                {
                    result = docContactRoleWebShop.IDContact;
                }

                return result;
            }
            // Updates an existing 3060 row only when the value differs. It creates the row only
            // for a real value, so assigning int.MinValue with no row adds nothing. Assigning
            // int.MinValue to an existing row keeps the row with an empty contact.
            set
            {
                var docContactRoleWebShop = DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == 3060);

                if (docContactRoleWebShop != null)
                {
                    if (docContactRoleWebShop.IDContact != value)
                    {
                        docContactRoleWebShop.IDContact = value;
                    }
                }
                else if (value != int.MinValue)
                {
                    docContactRoleWebShop = DocContactRoleCollection.AddNew(3060);
                    docContactRoleWebShop.IDContact = value;
                }
            }
        }

        /// <summary>
        /// Reads IDWebShop, so each call searches the contact-role rows again.
        /// </summary>
        public bool HasWebShop
        {
            get { return IDWebShop != int.MinValue; }
        }

        /// <summary>
        /// Looks up the shop's settings entry by IDWebShop in ContactWebShopSettingDialX and
        /// returns its logo bytes. It returns null when there is no web shop or the stored logo is
        /// null or empty, so callers need only a null check.
        /// </summary>
        public byte[] WebShopLogo
        {
            get
            {
                if (HasWebShop)
                {
                    var webshop = GetContainerDial("ContactWebShopSettingDialX").GetEntry("ID", IDWebShop) as ContactWebShopSettingEntry;

                    if (webshop.LogoBin != null && webshop.LogoBin.Length > 0)
                    {
                        return webshop.LogoBin;
                    }

                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Sums Amount over PrintFlowCollection from the base class, not over FlowCollection, so
        /// rows that collection leaves out are not counted.
        /// </summary>
        public decimal AmountTotalExclSetItems
        {
            get { return PrintFlowCollection.Sum(i => i.Amount); }
        }

        /// <summary>
        /// Counts PrintFlowCollection rows. When a FlowsCount change is raised, OnPropertyChanged
        /// also raises HeaderText.
        /// </summary>
        public int FlowsCount
        {
            get { return PrintFlowCollection.Count(); }
        }

        /// <summary>
        /// Builds "items label, main-flow quantity | price label, total". Only rows with IsMainFlow
        /// are summed, and an unset Amount (decimal.MinValue) counts as 0; an unset
        /// PriceTotalInclVAT shows 0. Example: main rows with Amount 2, 3 and unset and a total of
        /// 149.5 give the items label, 5, the price label and 149.50. N2 formatting follows the
        /// current culture.
        /// </summary>
        public string HeaderText
        {
            get
            {
                return string.Format("{0} {1} | {2} {3:N2}",
                    Resources.OrderOut_HeaderText_Items,
                    FlowCollection.Count(orderOutFlow => orderOutFlow.IsMainFlow) == 0
                        ? 0
                        : FlowCollection.Where(orderOutFlow => orderOutFlow.IsMainFlow).Sum(orderOutFlow => orderOutFlow.Amount == decimal.MinValue ? 0 : orderOutFlow.Amount),
                    Resources.OrderOut_HeaderText_Price,
                    PriceTotalInclVAT == decimal.MinValue ? 0 : PriceTotalInclVAT);
            }
        }

        #region DocDate

        /// <summary>
        /// Stored as the DocDate row of date type 10040 in DocDateCollection; a missing row reads
        /// as DateTime.MinValue. The setter changes only an existing row and raises ValidityDate
        /// only when the date really differs.
        /// </summary>
        public DateTime ValidityDate
        {
            get
            {
                DateTime result = DateTime.MinValue;
                DocDate dd = DocDateCollection.FirstOrDefault(dn => dn.IDDateType == 10040);

                if (dd != null)
                {
                    result = dd.Date;
                }

                return result;
            }
            set
            {
                DocDate dd = DocDateCollection.FirstOrDefault(dn => dn.IDDateType == 10040);

                if (dd != null)
                {
                    if (dd.Date != value)
                    {
                        dd.Date = value;
                        OnPropertyChanged("ValidityDate");
                    }
                }
                else
                {
                    // No row is created here. Setting ValidityDate when the 10040 row does not
                    // exist is a caller error, so the row must already exist before the value is
                    // assigned.
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Same pattern as ValidityDate for date type 10050, which GetDocDateConfigurationList
        /// includes as the delivery row. A missing row reads as DateTime.MinValue and makes the
        /// setter throw InvalidOperationException.
        /// </summary>
        public DateTime DeliveryDate
        {
            get
            {
                DateTime result = DateTime.MinValue;
                DocDate dd = DocDateCollection.FirstOrDefault(dn => dn.IDDateType == 10050);

                if (dd != null)
                {
                    result = dd.Date;
                }

                return result;
            }
            set
            {
                DocDate dd = DocDateCollection.FirstOrDefault(dn => dn.IDDateType == 10050);

                if (dd != null)
                {
                    if (dd.Date != value)
                    {
                        dd.Date = value;
                        OnPropertyChanged("DeliveryDate");
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Používať na načítanie uloženého dátumu. V clientovi keď sa posiela hodnota PayDate by nemal bežať OnPayDateChanged.
        /// Ak je potrebné nastaviť PayDate na základe zmeny IDPaymentType, tak odporúčam volať OnIDPaymentTypeChanged.
        /// </summary>
        public DateTime PayDate
        {
            get
            {
                return PayDateInternal;
            }
            // Only a real change does anything. PayDateInternal updates the 10030 row and raises
            // PayDate, and only after that is the IDocBizService PayDateChanged hook called with
            // this document. A missing 10030 row throws from PayDateInternal before the hook is
            // reached.
            set
            {
                if (PayDateInternal != value)
                {
                    PayDateInternal = value;

                    ServiceProvider.GetService<IDocBizService>().PayDateChanged(this);
                }
            }
        }

        /// <summary>
        /// Používať ak potrebujem bezpečne načítať/vyhľadať/nastaviť hodnotu v <see cref="DocDateCollection"/>.
        /// </summary>
        public DateTime PayDateInternal
        {
            // Reads the 10030 pay-date row, which GetDocDateConfigurationList creates for new
            // documents; a missing row reads as DateTime.MinValue.
            get
            {
                DateTime result = DateTime.MinValue;
                DocDate dd = DocDateCollection.FirstOrDefault(dn => dn.IDDateType == 10030);

                if (dd != null)
                {
                    result = dd.Date;
                }

                return result;
            }
            // Changes only an existing row and throws when there is none, like the other date
            // setters. It skips the service hook, which makes it the setter to use from
            // OnIDPaymentTypeChanged.
            set
            {
                DocDate dd = DocDateCollection.FirstOrDefault(dn => dn.IDDateType == 10030);

                if (dd != null)
                {
                    if (dd.Date != value)
                    {
                        dd.Date = value;
                        // Raises "PayDate", not "PayDateInternal", so bindings to PayDate refresh
                        // whichever of the two properties was set.
                        OnPropertyChanged("PayDate");
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
        #endregion DocDate

        #region DocNumber
        /// <summary>
        /// Kept in DocNumberCollection under number type 10020 rather than in its own field.
        /// </summary>
        public string ReceivedNumber
        {
            get { return DocNumberCollection.GetNumber(10020); }
            set
            {//Doc number is default string.empty
                // Null becomes string.Empty before comparing. This way Equals never gets null, and
                // clearing an already empty number neither stores nor raises anything.
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }

                if (!DocNumberCollection.GetNumber(10020).Equals(value))
                {
                    DocNumberCollection.SetNumber(10020, value);
                    OnPropertyChanged("ReceivedNumber");
                }
            }
        }

        /// <summary>
        /// Same pattern as ReceivedNumber for number type 10060: null becomes empty, and only a
        /// different value is stored and raised.
        /// </summary>
        public string VariableSymbol
        {
            get { return DocNumberCollection.GetNumber(10060); }
            set
            {//Doc number is default string.empty
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }

                if (!DocNumberCollection.GetNumber(10060).Equals(value))
                {
                    DocNumberCollection.SetNumber(10060, value);
                    OnPropertyChanged("VariableSymbol");
                }
            }
        }

        /// <summary>
        /// Same pattern for number type 10080. Whether it is editable is decided by
        /// IsIBODCardIDEnabled, which depends only on the owner company.
        /// </summary>
        public override string IBODCardID
        {
            get { return DocNumberCollection.GetNumber(10080); }
            set
            {//Doc number is default string.empty
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }

                if (!DocNumberCollection.GetNumber(10080).Equals(value))
                {
                    DocNumberCollection.SetNumber(10080, value);
                    OnPropertyChanged("IBODCardID");
                }
            }
        }


        /// <summary>
        /// Same pattern for number type 10100. PickUpPINText formats the value for display.
        /// </summary>
        public string PickUpPIN
        {
            get { return DocNumberCollection.GetNumber(10100); }
            set
            {//Doc number is default string.empty
                if (string.IsNullOrEmpty(value))
                {
                    value = string.Empty;
                }

                if (!DocNumberCollection.GetNumber(10100).Equals(value))
                {
                    DocNumberCollection.SetNumber(10100, value);
                    OnPropertyChanged("PickUpPIN");
                }
            }
        }

        /// <summary>
        /// Returns empty when no PIN is stored; otherwise it wraps the PIN for printing. Example:
        /// PIN 4821 gives "! PIN: 4821!".
        /// </summary>
        public string PickUpPINText
        {
            get
            {
                string pin = PickUpPIN;

                if (pin == string.Empty)
                {
                    return string.Empty;
                }

                return string.Format("! PIN: {0}!", pin);
            }
        }

        /// <summary>
        /// Sets the document date in DocDateCollection and raises DocDate. A Customer that is
        /// already cached keeps the date it was loaded with, because LoadCustomer is not called
        /// again here.
        /// </summary>
        internal void SetDocDate(DateTime docDate)
        {
            DocDateCollection.DOCDate = docDate;
            OnPropertyChanged("DocDate");
        }
        #endregion

        #region BO
        /// <summary>
        /// Unit-price checks run only when there are rows and the row collection is editable.
        /// ResolveFlowsReadOnly locks the rows while the customer is missing or invalid, and that
        /// also turns this check off.
        /// </summary>
        public override bool CanFlowBizPriceUnitCheck()
        {
            return !FlowCollection.IsReadOnly && FlowCollection.Count > 0;
        }

        /// <summary>
        /// For type 10036 the advance-cancel and advance-block totals come from this object's own
        /// fields rather than the base computation. CreateAdvancePaymentCancelData sets those
        /// fields to zero on create. The four properties below follow the same switch.
        /// </summary>
        public override decimal FlowForAdvanceCancelPriceTotalInclVAT
        {
            get
            {
                if (IDDocType == 10036)
                {
                    return ReadProperty(FlowForAdvanceCancelPriceTotalInclVATProperty);
                }

                return base.FlowForAdvanceCancelPriceTotalInclVAT;
            }
        }

        public override decimal FlowForAdvanceCancelPriceTotalExclVAT
        {
            get
            {
                if (IDDocType == 10036)
                {
                    return ReadProperty(FlowForAdvanceCancelPriceTotalExclVATProperty);
                }

                return base.FlowForAdvanceCancelPriceTotalExclVAT;
            }
        }

        public override decimal FlowForAdvanceCancelPriceTotal
        {
            get
            {
                if (IDDocType == 10036)
                {
                    return ReadProperty(FlowForAdvanceCancelPriceTotalProperty);
                }

                return base.FlowForAdvanceCancelPriceTotal;
            }
        }

        /// <summary>
        /// Block total including VAT for 10036, read from its own field. ResolveDocBizCondReadOnly,
        /// ResolveDocDateReadOnly and the cancel checks read this value through the override.
        /// </summary>
        public override decimal FlowForAdvanceBlockPriceTotalInclVAT
        {
            get
            {
                if (IDDocType == 10036)
                {
                    return ReadProperty(FlowForAdvanceBlockPriceTotalInclVATProperty);
                }

                return base.FlowForAdvanceBlockPriceTotalInclVAT;
            }
        }

        public override decimal FlowForAdvanceBlockPriceTotalExclVAT
        {
            get
            {
                if (IDDocType == 10036)
                {
                    return ReadProperty(FlowForAdvanceBlockPriceTotalExclVATProperty);
                }

                return base.FlowForAdvanceBlockPriceTotalExclVAT;
            }
        }

        /// <summary>
        /// For 10010 the debt total comes from the first FlowForDebt row of
        /// DebtFlowForDebtPaymentCollection, and is 0 when there is none.
        /// </summary>
        public override decimal FlowForDebtPriceTotal
        {
            get
            {
                if (IDDocType == 10010)
                {
                    FlowForDebt flowForDebt = DebtFlowForDebtPaymentCollection.FirstOrDefault(f => f.IDObjectType == (int)FlowObjectType.FlowForDebt) as FlowForDebt;

                    if (flowForDebt == null)
                    {
                        return 0;
                    }

                    // While nothing has been paid, the remaining PriceRest is used; after any
                    // payment, the row's full Price is used. Example: Price 100, PriceRest 60 and
                    // FlowForPaymentPriceTotal 0 give 60; with FlowForPaymentPriceTotal 40 the
                    // result is 100.
                    if (FlowForPaymentPriceTotal == 0)
                    {
                        return flowForDebt.PriceRest;
                    }
                    else
                    {
                        return flowForDebt.Price;
                    }
                }

                return base.FlowForDebtPriceTotal;
            }
        }

        /// <summary>
        /// For 10036 the amount still to pay is debt plus advances plus advance cancels minus
        /// payments. Example: debt 0, advances 500, cancels 0 and payments 300 leave 200.
        /// CanCreateInvoice and CanCreateSimpleInvoice refuse a 10036 document while this is above
        /// zero.
        /// </summary>
        public override decimal PaymentLeftPriceTotal
        {
            get
            {
                if (IDDocType == 10036)
                {
                    return FlowForDebtPriceTotal + FlowForAdvancePriceTotal + FlowForAdvanceCancelPriceTotal - FlowForPaymentPriceTotal;
                }

                return base.PaymentLeftPriceTotal;
            }
        }

        /// <summary>
        /// Same sum for 10036 without subtracting payments, so PaymentLeftPriceTotal equals this
        /// minus FlowForPaymentPriceTotal for that type.
        /// </summary>
        public override decimal PriceTotalForPayment
        {
            get
            {
                if (IDDocType == 10036)
                {
                    return FlowForDebtPriceTotal + FlowForAdvancePriceTotal + FlowForAdvanceCancelPriceTotal;
                }

                return base.PriceTotalForPayment;
            }
        }

        /// <summary>
        /// For 10010 this returns the ID of the first FlowForDebt row. Other types get
        /// int.MinValue.
        /// </summary>
        public int IDFlowForDebtAffected
        {
            get
            {
                int result = int.MinValue;

                if (IDDocType == 10010)
                {
                    // First throws InvalidOperationException when a 10010 document has no
                    // FlowForDebt row, whereas FlowForDebtPriceTotal returns 0 in that case.
                    result = DebtFlowForDebtPaymentCollection.First(f => f.IDObjectType == (int)FlowObjectType.FlowForDebt).ID;
                }

                return result;
            }
        }

        public override bool DiscountStaffReasonTypeRequired
        {
            get { return true; }
        }

        public override bool ValidatePriceMoneyMax
        {
            get { return true; }
        }

        public override bool ValidateCashPayment
        {
            get { return true; }
        }

        /// <summary>
        /// Only type 10011 requests the fiscal no-loan validation from the base class.
        /// </summary>
        public override bool ValidateFiscalSINoLoan
        {
            get { return IDDocType == 10011; /*SimpleInvoice*/
            }
        }

        /// <summary>
        /// Files attached to the document, created or loaded the first time they are read. A new
        /// document gets an empty collection keyed by IDDoc at once. A saved one starts an async
        /// load when ShouldLoadPropertyAsync allows it, and this getter then returns the current
        /// field value without waiting for that load.
        /// </summary>
        public ObjectFileCollection ObjectFileCollection
        {
            get
            {
                if (!FieldManager.FieldHasValue(ObjectFileCollectionProperty))
                {
                    if (IsNew)
                    {
                        LoadProperty(ObjectFileCollectionProperty, ObjectFileCollection.New(IDDoc));
                    }
                    else if (ShouldLoadPropertyAsync(ObjectFileCollectionProperty))
                    {
                        LoadPropertyAsync(ObjectFileCollectionProperty, () => ObjectFileCollection.GetAsync(IDDoc));
                    }
                }

                return ReadProperty(ObjectFileCollectionProperty);
            }
        }

        /// <summary>
        /// True once the file field holds a value. Update and LogObject use this to skip file
        /// handling when the files were never touched, so reading it never starts a load.
        /// </summary>
        public bool HasObjectFileCollection
        {
            get { return FieldManager.FieldHasValue(ObjectFileCollectionProperty); }
        }

        /// <summary>
        /// Awaitable form of the getter: it returns the existing collection, or creates or fetches
        /// one, stores it with LoadProperty and raises the change itself so bindings see the new
        /// value.
        /// </summary>
        public async Task<ObjectFileCollection> EnsureObjectFileCollectionLoaded()
        {
            if (FieldManager.FieldHasValue(ObjectFileCollectionProperty))
            {
                return ObjectFileCollection;
            }

            // Same choice as in the getter: a new document gets an empty collection, a saved one
            // awaits the fetch by IDDoc.
            ObjectFileCollection collection = IsNew ? ObjectFileCollection.New(IDDoc) : await ObjectFileCollection.GetAsync(IDDoc);
            LoadProperty(ObjectFileCollectionProperty, collection);
            OnPropertyChanged(ObjectFileCollectionProperty);

            return collection;
        }

        /// <summary>
        /// Goes through SetProperty so the field becomes dirty. Update writes it with pOrderOut_U
        /// only when the field has a value, is dirty and is not decimal.MinValue.
        /// </summary>
        public decimal PreliminaryRepairPrice
        {
            get { return ReadProperty(PreliminaryRepairPriceProperty); }
            set { SetProperty(PreliminaryRepairPriceProperty, value); }
        }

        /// <summary>
        /// Limit filled by LoadInvoiceStornoMinDay during create and fetch. Its metadata turns off
        /// fetch, insert and update, so the value exists only in memory. When it is int.MinValue,
        /// ResolveInvoiceStornoMinDay allows a cancel only when the document date is today.
        /// </summary>
        public int InvoiceStornoMinDay
        {
            get { return ReadProperty(InvoiceStornoMinDayProperty); }
        }

        /// <summary>
        /// Only types 10010 and 10011 look up the owner branch in ContactBranchInfoDialX. When the
        /// branch exists and allows the limit, its VATDateChangeMinDay becomes the limit. A missing
        /// branch entry, a disallowing branch or any other type leaves the property as it was.
        /// </summary>
        private void LoadInvoiceStornoMinDay()
        {
            switch (IDDocType)
            {
                case 10010: //Invoice
                case 10011: //SimpleInvoice
                {
                    // Predpisane sa vezme z pobocky constraint max storno time - InvoiceStornoMinDay
                    ContactBranchInfoEntry branch = ToolSupport.GetDial("ContactBranchInfoDialX").GetEntry("ID", IDOwnerBranch) as
                        ContactBranchInfoEntry;

                    // The stored value comes from the branch's VATDateChangeMinDay field, gated by
                    // its InvoiceStornoMinDayAllow flag.
                    if (branch != null && branch.InvoiceStornoMinDayAllow)
                    {
                        LoadProperty(InvoiceStornoMinDayProperty, branch.VATDateChangeMinDay);
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Decides whether the document date is still recent enough for a cancel. With a limit it
        /// delegates to ValidateVATDate, passing the document date and the limit. CanCancelDoc and
        /// CanCancelDocInTask call this for 10010 and 10011.
        /// </summary>
        public bool ResolveInvoiceStornoMinDay()
        {
            if (InvoiceStornoMinDay != int.MinValue)
            {
                return ValidateVATDate(DocDate.Date,
                    InvoiceStornoMinDay);
            }

            // Without a limit, a cancel is allowed only on the day of the document, with today
            // taken from DateTimeSupport.CESTToday.
            return DocDate.Date == DateTimeSupport.CESTToday;
        }

        /// <summary>
        /// A document counts as cancelled when IDState is -2. The change is raised under the
        /// IDState property name because the value lives there.
        /// </summary>
        public bool Storno
        {
            get { return ReadProperty(IDStateProperty) == -2; }
            internal set
            {
                // Only true has an effect; assigning false leaves IDState unchanged, so this
                // setter cannot undo a cancel.
                if (value)
                {
                    LoadProperty(IDStateProperty, -2);

                    OnPropertyChanged(IDStateProperty.Name);
                }
            }
        }

        /// <summary>
        /// Splits a price into advance rows following the given list. Each entry becomes one
        /// FlowForAdvance at the country's base VAT rate, capped by what is still left of the
        /// total, and the loop stops as soon as nothing is left. It returns the sum of the created
        /// prices. An empty list adds nothing and returns 0.
        /// </summary>
        public decimal SuggestFlowForAdvance(decimal[] advanceInclVATList,
            decimal priceTotalInclVATExplicit = decimal.MinValue)
        {
            decimal result = 0;

            // Builds the TaxDialX code "BASECZ" or "BASESK" from IDCountry 53 or 185. Any other
            // country throws NotImplementedException before any row is added. First then throws if
            // the dial has no entry with that code.
            string vatBaseCode = "BASE";
            switch (IDCountry)
            {
                case 53: //cz
                    vatBaseCode += "CZ";
                    break;
                case 185: //sk
                    vatBaseCode += "SK";
                    break;
                default:
                    throw new NotImplementedException();
            }

            TaxDialEntry taxDialEntryVATBase = ((TaxDial)GetContainerDial("TaxDialX")).First(t => t.Code.Equals(vatBaseCode));

            // decimal.MinValue means no explicit total was passed, so the document's own
            // PriceTotalInclVAT is split.
            decimal priceTotalInclVAT = priceTotalInclVATExplicit == decimal.MinValue ? PriceTotalInclVAT : priceTotalInclVATExplicit;

            // Each new advance row gets a fresh row number from GetNewRowNumber and is added to
            // FlowForDebtPaymentCollection before its price is assigned.
            for (int i = 0; i < advanceInclVATList.Count(); i++)
            {
                decimal advanceInclVAT = advanceInclVATList[i];

                FlowForAdvance advance = FlowForAdvance.New(
                    IDDoc,
                    GetNewRowNumber(),
                    taxDialEntryVATBase.ID,
                    taxDialEntryVATBase.ValidRate,
                    0,
                    int.MinValue);

                FlowForDebtPaymentCollection.AddNew(advance);

                // Caps each advance at what is left. Example: total 1000 with the list 300, 500,
                // 400 gives 300, then 500, then 200; 1000 is returned and a fourth entry is never
                // reached. With a total of 0, one row priced 0 is still added before the loop
                // stops.
                advance.Price = priceTotalInclVAT > advanceInclVAT ? advanceInclVAT : priceTotalInclVAT;
                result += advance.Price;
                priceTotalInclVAT -= advance.Price;

                if (priceTotalInclVAT <= 0)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds advance rows per VAT rate from the rows that count in the document price. The
        /// optional cap advanceTotalInclVAT is used up group by group, smallest group first;
        /// decimal.MinValue means no cap. A cap of 0 removes every group, so nothing is added and 0
        /// is returned.
        /// </summary>
        public decimal SuggestFlowForAdvance(decimal advanceTotalInclVAT = decimal.MinValue)
        {
            decimal result = 0;

            // Groups rows by IDTaxVAT and sums PriceTotalInclVAT per group. TaxVATRate takes the
            // smallest rate in a group. Ascending order makes a cap consume the smallest groups
            // first.
            var group = FlowCollection.Where(f => f.IsIncludedInDocPrice)
                .GroupBy(f => f.IDTaxVAT)
                .Select(g => new
                {
                    g.Key,
                    TaxVATRate = g.Min(f => f.TaxVATRate),
                    PriceTotalInclVAT = g.Sum(f => f.PriceTotalInclVAT)
                }).OrderBy(p => p.PriceTotalInclVAT).ToList();

            // Copied into a mutable list of (IDTaxVAT, rate, amount) so the capping loop can
            // replace and remove entries.
            List<Tuple<int, decimal, decimal>> advanceList = group.Select(v => new Tuple<int, decimal, decimal>(v.Key, v.TaxVATRate, v.PriceTotalInclVAT)).ToList();

            // Cap example with groups 100, 200 and 300 and a cap of 250. The first group stays 100
            // and leaves 150. The second is trimmed to 150 and leaves 0. The third is removed, and
            // the i-- keeps the index on the next entry after RemoveAt.
            if (advanceTotalInclVAT != decimal.MinValue)
            {
                for (int i = 0; i < advanceList.Count; i++)
                {
                    if (advanceTotalInclVAT == 0)
                    {
                        advanceList.RemoveAt(i);
                        i--;
                    }
                    else if (advanceTotalInclVAT >= advanceList[i].Item3)
                    {
                        advanceTotalInclVAT -= advanceList[i].Item3;
                    }
                    else
                    {
                        var v1 = advanceList[i];
                        advanceList[i] = new Tuple<int, decimal, decimal>(v1.Item1, v1.Item2, advanceTotalInclVAT);
                        advanceTotalInclVAT = 0;
                    }
                }
            }

            // Total of the capped groups, used below as the weight base when sharing out the
            // rounded total.
            decimal priceTotalSum = advanceList.Sum(v => v.Item3);

            // The document's cash rounding is what the parts share.
            decimal priceTotal = PriceTotalRoundInclVAT;
            // Running sum of the shares given to all groups except the last.
            decimal priceSum = 0;
            decimal priceUnit = new decimal(0.01);
            foreach (var advanceInfo in advanceList)
            {
                decimal part = 0;

                // Ak je posledny, tak dojde k zaokruhleniu poslednej zalohy na danu mincu - priceUnit.
                if (advanceList.Last().Equals(advanceInfo))
                {
                    // The last group takes what is left of priceTotal after the other shares, so
                    // the shares add up to priceTotal however the rounding fell.
                    part = priceTotal - priceSum;
                }
                // Dalsie loop nesmie sposobit zmenu celkovej ceny dokumentu
                else
                {
                    if (advanceInfo.Item3 != 1)
                    {
                        // Share proportional to the group's part of priceTotalSum, rounded to a
                        // unit of 0.01 by PriceRoundDial.Round. Example: a group of 100 out of 400
                        // against 399.99 gives 99.9975 before rounding.
                        part = PriceRoundDial.Round(((advanceInfo.Item3/priceTotalSum)*priceTotal), priceUnit);
                        priceSum += part;
                    }
                }

                decimal priceOfAdvance = advanceInfo.Item3 + part;

                // A flow is created only for a positive amount, so a group that ends up at zero or
                // below adds nothing.
                if (priceOfAdvance > 0)
                {
                    var idTaxVAT = advanceInfo.Item1;
                    // The rate comes from FlowVATRateList for the group's tax id rather than from
                    // the grouped TaxVATRate. First throws if the list lacks that id.
                    var taxVATRate = FlowVATRateList.First(f => f.Item1 == idTaxVAT).Item2;

                    FlowForAdvance advance = FlowForAdvance.New(IDDoc, GetNewRowNumber(), idTaxVAT, taxVATRate, 0, int.MinValue);
                    FlowForDebtPaymentCollection.AddNew(advance);

                    advance.Price = priceOfAdvance;
                    result += advance.Price;
                }
            }

            return result;
        }

        /// <summary>
        /// Cancelling an advance order needs CanCancelDoc to pass and no payment to be recorded
        /// yet.
        /// </summary>
        public bool CanAdvanceCancelOrder()
        {
            return CanCancelDoc() && FlowForPaymentPriceTotal == 0;
        }
        #endregion

        #region Flow
        /// <summary>
        /// Voucher codes are offered only on editable documents of types 10010 and 10011.
        /// </summary>
        public bool CanVoucherCardCode()
        {
            if ((IDDocType == 10010 || IDDocType == 10011) && !IsReadOnly)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For 10010 and 10011 a row qualifies when its IDItemArticleKind is 10. A null row or any
        /// other type returns false. Unlike CanVoucherCardCode, this does not look at IsReadOnly.
        /// </summary>
        public bool CanVoucherCardCodeDetail(OrderOutFlow flow)
        {
            if (flow != null)
            {
                if (IDDocType == 10010 || IDDocType == 10011)
                {
                    return flow.IDItemArticleKind == 10;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the row's unit price, then its voucher code; flow must not be null. The document
        /// raises IsDirty, IsValid and IsSavable because the change happened on a child row and
        /// bindings on the save state would otherwise not refresh.
        /// </summary>
        public void SetVoucherCardCode(OrderOutFlow flow, string code, decimal priceUnitInclVAT)
        {
            flow.PriceUnitInclVAT = priceUnitInclVAT;
            flow.VoucherCardCode = code;

            OnPropertyChanged("IsDirty");
            OnPropertyChanged("IsValid");
            OnPropertyChanged("IsSavable");
        }

        /// <summary>
        /// Empty virtual hook that subclasses may override to react to rows added to the
        /// collection.
        /// </summary>
        public virtual void OnFlowAdded(OrderOutFlowCollection collection)
        {
        }
        #endregion

        #region DocBizCond
        /// <summary>
        /// Built from the customer the first time it is read. Once the field has a value, later
        /// reads return the cached object without reloading.
        /// </summary>
        public override DocBizCondCustomerStats DocBizCond
        {
            get
            {
                if (!FieldManager.FieldHasValue(DocBizCondProperty))
                {
                    LoadDocBizCond();
                }
                return ReadProperty(DocBizCondProperty);
            }
        }

        /// <summary>
        /// Builds the business conditions (currency, payment and pay type, ordering type, stats)
        /// from the customer. Reading Customer here may itself run LoadCustomer. With no customer
        /// row or contact, the field is set to null.
        /// </summary>
        protected void LoadDocBizCond()
        {
            if (Customer != null && Customer.IDContact != int.MinValue)
            {
                DocBizCondCustomerStats docBizCond = null;
                // A real customer, or any saved document even with the anonymous partner, loads
                // conditions by contact and owner company. Only a new anonymous document builds
                // them from the PartnerAnonymousX entry's currency, payment, delivery, credit, pay
                // type and country.
                if (Customer.IDContact != CoreModule.PartnerIDAnonymous || !IsNew)
                {
                    docBizCond = DocBizCondCustomerStats.Get(
                        IDDoc,
                        Customer.IDContact,
                        IDOwnerCompany,
                        int.MinValue);
                }
                else
                {
                    var partnerAnonymous = (PartnerAnonymousEntry)GetContainerDial("PartnerAnonymousX").GetEntry("ID", CoreModule.PartnerIDAnonymous);
                    docBizCond = DocBizCondCustomerStats.Get(
                        IDDoc,
                        partnerAnonymous.IDCurrency,
                        partnerAnonymous.IDPaymentType,
                        partnerAnonymous.OneTimeDelivery,
                        partnerAnonymous.Credit,
                        partnerAnonymous.IDPayType,
                        partnerAnonymous.IDCountryOwner);
                }

                // New documents of types 10011 and 10047 are forced to payment type 1 and pay type
                // 2, which the inline notes call cash. ResolveDocBizCondReadOnly later locks the
                // payment type for exactly these types.
                if (IsNew)
                {
                    if (IDDocType == 10011 || IDDocType == 10047) //SimpleInvoice || Commission
                    {
                        docBizCond.SetIDPaymentType(1); //Hotovost
                        docBizCond.IDPayType = 2; //Cash
                    }
                }

                // A new document without an ordering type gets 4 as its default; saved documents
                // keep what was loaded.
                if (IsNew && docBizCond.IDOrderingType == int.MinValue)
                {
                    docBizCond.IDOrderingType = 4;
                }

                // The conditions are stored before the reset calls. This lets those calls and
                // FillStats read them through DocBizCond, and it keeps the DocBizCond getter from
                // calling LoadDocBizCond again.
                LoadProperty(DocBizCondProperty, docBizCond);

                // Tax business type and tax currency rate are reset from the new conditions before
                // the stats are filled and the read-only state is resolved.
                ResetIDTaxBizType();
                ResetIDCurrencyRateTax();
                DocBizCond.FillStats();

                ResolveDocBizCondReadOnly();

                // Only new documents recompute the pay date from the payment type; a fetched
                // document keeps its stored pay date.
                if (IsNew)
                {
                    OnIDPaymentTypeChanged();
                }
            }
            else
            {
                LoadProperty(DocBizCondProperty, (DocBizCondCustomerStats)null);
            }
        }

        /// <summary>
        /// Async twin of LoadDocBizCond with the same rules and the same order of steps. Any change
        /// to one of the two must be made in the other as well.
        /// </summary>
        protected async System.Threading.Tasks.Task LoadDocBizCondAsync()
        {
            if (Customer != null && Customer.IDContact != int.MinValue)
            {
                DocBizCondCustomerStats docBizCond = null;
                if (Customer.IDContact != CoreModule.PartnerIDAnonymous || !IsNew)
                {
                    docBizCond = await DocBizCondCustomerStats.GetAsync(
                        IDDoc,
                        Customer.IDContact,
                        IDOwnerCompany,
                        int.MinValue);
                }
                else
                {
                    var partnerAnonymous = (PartnerAnonymousEntry)(await ToolSupport.GetDialAsync("PartnerAnonymousX")).GetEntry("ID", CoreModule.PartnerIDAnonymous);
                    // In the async version the anonymous-partner branch still calls the
                    // synchronous Get, while the dial lookup before it is awaited.
                    docBizCond = DocBizCondCustomerStats.Get(
                        IDDoc,
                        partnerAnonymous.IDCurrency,
                        partnerAnonymous.IDPaymentType,
                        partnerAnonymous.OneTimeDelivery,
                        partnerAnonymous.Credit,
                        partnerAnonymous.IDPayType,
                        partnerAnonymous.IDCountryOwner);
                }

                if (IsNew)
                {
                    if (IDDocType == 10011 || IDDocType == 10047) //SimpleInvoice || Commission
                    {
                        docBizCond.SetIDPaymentType(1); //Hotovost
                        docBizCond.IDPayType = 2; //Cash
                    }
                }

                if (IsNew && docBizCond.IDOrderingType == int.MinValue)
                {
                    docBizCond.IDOrderingType = 4;
                }

                LoadProperty(DocBizCondProperty, docBizCond);

                await ResetIDTaxBizTypeAsync();
                await ResetIDCurrencyRateTaxAsync();
                await DocBizCond.FillStatsAsync();

                ResolveDocBizCondReadOnly();

                if (IsNew)
                {
                    OnIDPaymentTypeChanged();
                }
            }
            else
            {
                LoadProperty(DocBizCondProperty, (DocBizCondCustomerStats)null);
            }
        }
        #endregion

        #region DocContactRole
        /// <summary>
        /// First customer-role row or null. Every read searches the collection again, so callers
        /// that use it several times, as LoadCustomer does, repeat the search.
        /// </summary>
        public DocContactRole DocContactRoleCustomer
        {
            get
            {
                return
                    DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Customer);
            }
        }

        /// <summary>
        /// First role row of type 3050, used as the seller. It is null when base.Create or the
        /// fetch produced no such row, and the seller checks then do nothing.
        /// </summary>
        public DocContactRole DocContactRoleUserSeller
        {
            get
            {
                return
                    DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == 3050);
            }
        }
        #endregion DocContactRole

        #region Customer
        /// <summary>
        /// Customer contact info, loaded by LoadCustomer on first read and cached. Later changes to
        /// the customer role row are not seen until the field is loaded again.
        /// </summary>
        public ContactInfo Customer
        {
            get
            {
                if (!FieldManager.FieldHasValue(CustomerProperty))
                {
                    LoadCustomer();
                }

                return ReadProperty(CustomerProperty);
            }
        }

        /// <summary>
        /// Works out the contact kind from a type code and loads the matching info. With no
        /// customer row or an unset contact, the field is set to null, which IsCustomerSet and
        /// ResolveFlowsReadOnly treat as no customer.
        /// </summary>
        protected void LoadCustomer()
        {
            if (DocContactRoleCustomer != null && DocContactRoleCustomer.IDContact != int.MinValue)
            {
                PartnerAnonymousEntry partnerAnonymous = null;
                string contactTypeCode = string.Empty;

                // For a real contact, the type code comes from ObjectContactTypeX when the role
                // row carries IDContactObjectType; otherwise ContactTypeCommand looks it up by
                // contact id.
                if (DocContactRoleCustomer.IDContact != CoreModule.PartnerIDAnonymous)
                {
                    if (DocContactRoleCustomer.IDContactObjectType != int.MinValue)
                    {
                        contactTypeCode = GetContainerDial("ObjectContactTypeX").GetEntry("ID", DocContactRoleCustomer.IDContactObjectType).Code;
                    }
                    else
                    {
                        contactTypeCode = ContactTypeCommand.Execute(DocContactRoleCustomer.IDContact);
                    }
                }
                else
                {
                    // The anonymous partner's type code and, later, its name and country come from
                    // its PartnerAnonymousX entry.
                    partnerAnonymous = (PartnerAnonymousEntry)GetContainerDial("PartnerAnonymousX").GetEntry("ID", CoreModule.PartnerIDAnonymous);
                    contactTypeCode = partnerAnonymous.ContactTypeCode;
                }

                DateTime date;
                // COMPANY and SUBCOMPANY load company info, PERSON loads person info, and any
                // other code throws NotImplementedException. A new type code therefore needs a
                // case here and in LoadCustomerAsync.
                switch (contactTypeCode)
                {
                    case "COMPANY":
                    case "SUBCOMPANY":
                        // The VAT date is used first and the document date is the fallback, so
                        // company data is read as of the VAT date whenever one is set.
                        date = DocDateCollection.VATDate != DateTime.MinValue ? DocDateCollection.VATDate : DocDateCollection.DOCDate;
                        LoadProperty(CustomerProperty, ContactCompanyInfo.Get(DocContactRoleCustomer.IDContact, date));
                        break;

                    case "PERSON":
                        // partnerAnonymous is assigned only in the anonymous branch above, which
                        // is the only case that reads it here. The anonymous person is built from
                        // its name and country rather than fetched.
                        ContactInfo person = DocContactRoleCustomer.IDContact == CoreModule.PartnerIDAnonymous
                            ? ContactInfo.Get(CoreModule.PartnerIDAnonymous, partnerAnonymous.Name, partnerAnonymous.IDCountry)
                            : ContactInfo.Get(DocContactRoleCustomer.IDContact);
                        LoadProperty(CustomerProperty, person);
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                LoadProperty(CustomerProperty, (ContactInfo)null);
            }
        }

        /// <summary>
        /// Async twin of LoadCustomer with the same rules. Changes to the type-code handling or the
        /// date choice must be mirrored in both methods.
        /// </summary>
        protected async System.Threading.Tasks.Task LoadCustomerAsync()
        {
            if (DocContactRoleCustomer != null && DocContactRoleCustomer.IDContact != int.MinValue)
            {
                PartnerAnonymousEntry partnerAnonymous = null;
                string contactTypeCode = string.Empty;

                if (DocContactRoleCustomer.IDContact != CoreModule.PartnerIDAnonymous)
                {
                    if (DocContactRoleCustomer.IDContactObjectType != int.MinValue)
                    {
                        contactTypeCode = (await ToolSupport.GetDialAsync("ObjectContactTypeX")).GetEntry("ID", DocContactRoleCustomer.IDContactObjectType).Code;
                    }
                    else
                    {
                        contactTypeCode = await ContactTypeCommand.ExecuteAsync(DocContactRoleCustomer.IDContact);
                    }
                }
                else
                {
                    IDial partnerAnonymousDial = await ToolSupport.GetDialAsync("PartnerAnonymousX");
                    partnerAnonymous = (PartnerAnonymousEntry)partnerAnonymousDial.GetEntry("ID", CoreModule.PartnerIDAnonymous);
                    contactTypeCode = partnerAnonymous.ContactTypeCode;
                }

                DateTime date;
                switch (contactTypeCode)
                {
                    case "COMPANY":
                    case "SUBCOMPANY":
                        // Reads VATDATE and DOCDATE through GetDateAsync instead of the
                        // synchronous VATDate and DOCDate properties, then applies the same
                        // VAT-first fallback.
                        DateTime vatDate = await DocDateCollection.GetDateAsync("VATDATE");
                        DateTime docDate = await DocDateCollection.GetDateAsync("DOCDATE");
                        date = vatDate != DateTime.MinValue ? vatDate : docDate;
                        LoadProperty(CustomerProperty, await ContactCompanyInfo.GetAsync(DocContactRoleCustomer.IDContact, date));
                        break;

                    case "PERSON":
                        // The anonymous person is built synchronously from the loaded entry; only
                        // real contacts are fetched asynchronously.
                        ContactInfo person = DocContactRoleCustomer.IDContact == CoreModule.PartnerIDAnonymous
                            ? ContactInfo.Get(CoreModule.PartnerIDAnonymous, partnerAnonymous.Name, partnerAnonymous.IDCountry)
                            : await ContactInfo.GetAsync(DocContactRoleCustomer.IDContact);
                        LoadProperty(CustomerProperty, person);
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                LoadProperty(CustomerProperty, (ContactInfo)null);
            }
        }

        /// <summary>
        /// True when a customer role row exists and holds a contact. It reads the role rows
        /// directly, so checking it never runs LoadCustomer.
        /// </summary>
        private bool IsCustomerSet
        {
            get
            {
                var contactRoleCustomer = DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Customer);

                return contactRoleCustomer != null && contactRoleCustomer.IDContact != int.MinValue;
            }
        }
        #endregion

        /// <summary>
        /// Display name of the pay type from PayTypeX.
        /// </summary>
        public string PayTypeName
        {
            get
            {
                // Uses pay type 0 when DocBizCond has not been loaded yet or has no pay type.
                // Because FieldHasValue is tested first, reading this never runs LoadDocBizCond.
                int idPayType = this.FieldManager.FieldHasValue(DocBizCondProperty) && (DocBizCond.IDPayType != int.MinValue) ? DocBizCond.IDPayType : 0;

                return (this.GetContainerDial("PayTypeX").GetEntry("ID", idPayType)).DisplayText;
            }
        }

        #region UserSeller
        /// <summary>
        /// Seller contact info, cached but checked on every read against the seller role row. With
        /// no seller row, the last cached value is returned as it is.
        /// </summary>
        public ContactInfo UserSellerInfo
        {
            get
            {
                if (DocContactRoleUserSeller != null)
                {
                    // Reloads when nothing is cached or the cached contact is no longer the one on
                    // the seller row, so a changed seller is picked up on the next read.
                    if (!FieldManager.FieldHasValue(UserSellerInfoProperty) || ReadProperty(UserSellerInfoProperty).IDContact != DocContactRoleUserSeller.IDContact)
                    {
                        if (DocContactRoleUserSeller.IDContact != int.MinValue)
                        {
                            // VATDate priorita, DocDate ako fallback
                            DateTime date = DocDateCollection.VATDate != DateTime.MinValue ? DocDateCollection.VATDate : DocDateCollection.DOCDate;
                            LoadProperty(UserSellerInfoProperty, ContactInfo.Get(DocContactRoleUserSeller.IDContact, date));
                        }
                        else
                        {
                            // An unset seller contact falls back to CreateUserInfo from the base
                            // class.
                            LoadProperty(UserSellerInfoProperty, CreateUserInfo);
                        }
                    }
                }

                return ReadProperty(UserSellerInfoProperty);
            }
        }
        #endregion

        #region DataIntoXml
        /// <summary>
        /// Off by default. A subclass that keeps extra data in the XML text row switches it on, and
        /// LoadDataIntoXml then builds and stores the XML.
        /// </summary>
        protected virtual bool ShouldLoadDataIntoXml()
        {
            return false;
        }

        /// <summary>
        /// Serialises subclass data under an OrderOut root element into the DocText row of type
        /// 10030. Update calls it only for documents that are not closed. With no 10030 row, the
        /// XML is built and then discarded.
        /// </summary>
        protected virtual void LoadDataIntoXml()
        {
            if (this.ShouldLoadDataIntoXml())
            {
                XmlDocument xmlData = new XmlDocument();
                XmlElement root = xmlData.CreateElement("OrderOut");
                xmlData.AppendChild(root);

                LoadDataIntoXml(xmlData, root);

                DocText docText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10030);

                if (docText != null)
                {
                    // The text row may be read-only. Its SuppressReadOnly flag is lifted only for
                    // the write and restored in finally, so the previous value comes back even if
                    // the Text setter throws.
                    bool origSuppressReadOnly = docText.SuppressReadOnly;
                    try
                    {
                        docText.SuppressReadOnly = true;

                        // An empty root (no attributes and no children) stores an empty text
                        // instead of a bare root element.
                        docText.Text = root.HasAttributes || root.HasChildNodes ? xmlData.OuterXml : string.Empty;
                    }
                    finally
                    {
                        docText.SuppressReadOnly = origSuppressReadOnly;
                    }
                }
            }
        }

        /// <summary>
        /// Override to add attributes or child elements under root. Leaving root empty makes the
        /// stored text empty.
        /// </summary>
        protected virtual void LoadDataIntoXml(XmlDocument xmlData, XmlElement root)
        {
        }

        /// <summary>
        /// Reverse of LoadDataIntoXml, run near the end of Fetch. It parses the 10030 text and
        /// hands it to the subclass with the document's SuppressReadOnly on, so values can be set
        /// on a read-only document. Nothing happens when the row is missing or its text is empty.
        /// </summary>
        internal virtual void FillDataFromXml()
        {
            DocText docText = DocTextCollection.FirstOrDefault(dt => dt.IDTextType == 10030);

            if (docText != null && !string.IsNullOrEmpty(docText.Text))
            {
                SuppressReadOnly = true;

                XmlDocument xmlData = new XmlDocument();
                // With XmlResolver set to null, external resources named in the stored text are
                // not fetched while parsing.
                xmlData.XmlResolver = null;
                xmlData.LoadXml(docText.Text);

                FillDataFromXml(xmlData);

                SuppressReadOnly = false;
            }
        }

        /// <summary>
        /// Override to read values back from the XML written by LoadDataIntoXml(XmlDocument,
        /// XmlElement).
        /// </summary>
        protected virtual void FillDataFromXml(XmlDocument xmlData)
        {
        }
        #endregion

        #region HasFlowForDebt/Payment
        /// <summary>
        /// True when the type's row in docCommonConfigurationList lists any payment-flow codes.
        /// Types 10012, 10013, 10050 and 10054 and the default row list none.
        /// </summary>
        public override bool HasFlowForDebtPaymentCollection
        {
            get { return FlowForDebtPaymentTypeCodes.Count() > 0; }
        }

        /// <summary>
        /// Item6 of the type's row. The dictionary indexer throws KeyNotFoundException for a
        /// document type not in the table.
        /// </summary>
        public override string[] FlowForDebtPaymentTypeCodes
        {
            get
            {
                return docCommonConfigurationList[IDDocType].Item6;
            }
        }

        /// <summary>
        /// Adding payments to the debt/payment collection is offered only for 10010 and 10036.
        /// </summary>
        public override bool HasPaymentAddFlowForDebtPaymentCollection
        {
            get { return IDDocType == 10010 || IDDocType == 10036; /*Invoice, OrderOutAdvance*/ }
        }

        /// <summary>
        /// A new array is returned on each read; FLOWFORPAYMENT is the only code offered for added
        /// payments.
        /// </summary>
        public override string[] PaymentAddFlowForDebtPaymentTypeCodes
        {
            get { return new string[] {"FLOWFORPAYMENT"}; }
        }

        /// <summary>
        /// Do default nastavuje na this.IDDoc, tj. sam na seba. Override do subclassu.
        /// </summary>
        public override int PaymentAddIDDocPredecessor
        {
            get { return this.IDDoc; }
        }
        #endregion HasFlowForDebt/Payment

        #region DocChangeType
        /// <summary>
        /// ReceivedNumber
        /// </summary>
        public bool IsReceivedNumberEnabled
        {
            get { return ReadProperty(IsReceivedNumberEnabledProperty); }
            // Private setter called from SetDocConfiguration. It stores with LoadProperty and
            // raises the change only when the value differs, so re-applying an unchanged
            // configuration stays silent. The Is* and FlowCalcVAT flags below follow the same
            // pattern.
            private set
            {
                if (!value.Equals(ReadProperty(IsReceivedNumberEnabledProperty)))
                {
                    LoadProperty(IsReceivedNumberEnabledProperty, value);
                    OnPropertyChanged("IsReceivedNumberEnabled");
                }
            }
        }

        /// <summary>
        /// VariableSymbol
        /// </summary>
        public bool IsVariableSymbolEnabled
        {
            get { return ReadProperty(IsVariableSymbolEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsVariableSymbolEnabledProperty)))
                {
                    LoadProperty(IsVariableSymbolEnabledProperty, value);
                    OnPropertyChanged("IsVariableSymbolEnabled");
                }
            }
        }

        /// <summary>
        /// IBODCardID
        /// </summary>
        public override bool IsIBODCardIDEnabled
        {
            // Enabled only for owner company 5484, whatever the document type; not part of the
            // configuration tables.
            get { return IDOwnerCompany == 5484; }
        }

        /// <summary>
        /// VATDate
        /// </summary>
        public bool IsVATDateEnabled
        {
            // Also gates read access to VATDate in CanReadProperty, so a type with this flag off
            // cannot read its VAT date through property checks.
            get { return ReadProperty(IsVATDateEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsVATDateEnabledProperty)))
                {
                    LoadProperty(IsVATDateEnabledProperty, value);
                    OnPropertyChanged("IsVATDateEnabled");
                }
            }
        }

        /// <summary>
        /// ValidityDate
        /// </summary>
        public bool IsValidityDateEnabled
        {
            get { return ReadProperty(IsValidityDateEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsValidityDateEnabledProperty)))
                {
                    LoadProperty(IsValidityDateEnabledProperty, value);
                    OnPropertyChanged("IsValidityDateEnabled");
                }
            }
        }

        /// <summary>
        /// DeliveryDate
        /// </summary>
        public bool IsDeliveryDateEnabled
        {
            get { return ReadProperty(IsDeliveryDateEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsDeliveryDateEnabledProperty)))
                {
                    LoadProperty(IsDeliveryDateEnabledProperty, value);
                    OnPropertyChanged("IsDeliveryDateEnabled");
                }
            }
        }

        /// <summary>
        /// PayDate
        /// </summary>
        public bool IsPayDateEnabled
        {
            get { return ReadProperty(IsPayDateEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsPayDateEnabledProperty)))
                {
                    LoadProperty(IsPayDateEnabledProperty, value);
                    OnPropertyChanged("IsPayDateEnabled");
                }
            }
        }
        #endregion DocDate

        #region DocCommon
        /// <summary>
        /// calc VAT
        /// </summary>
        public bool FlowCalcVAT
        {
            get { return ReadProperty(FlowCalcVATProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(FlowCalcVATProperty)))
                {
                    LoadProperty(FlowCalcVATProperty, value);
                    OnPropertyChanged("FlowCalcVAT");
                }
            }
        }

        /// <summary>
        /// Advance summary
        /// </summary>
        public bool IsAdvanceSummaryEnabled
        {
            // Gates CanCreateAdvance; the table enables it only for 10003 and 10036.
            get { return ReadProperty(IsAdvanceSummaryEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAdvanceSummaryEnabledProperty)))
                {
                    LoadProperty(IsAdvanceSummaryEnabledProperty, value);
                    OnPropertyChanged("IsAdvanceSummaryEnabled");
                }
            }
        }

        /// <summary>
        /// Advance block summary
        /// </summary>
        public bool IsAdvanceBlockSummaryEnabled
        {
            get { return ReadProperty(IsAdvanceBlockSummaryEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAdvanceBlockSummaryEnabledProperty)))
                {
                    LoadProperty(IsAdvanceBlockSummaryEnabledProperty, value);
                    OnPropertyChanged("IsAdvanceBlockSummaryEnabled");
                }
            }
        }

        /// <summary>
        /// Advance apply summary
        /// </summary>
        public bool IsAdvanceApplySummaryEnabled
        {
            // Gates CanApplyAdvance and CanCancelAdvanceApply; the table enables it only for 10010
            // and 10011.
            get { return ReadProperty(IsAdvanceApplySummaryEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAdvanceApplySummaryEnabledProperty)))
                {
                    LoadProperty(IsAdvanceApplySummaryEnabledProperty, value);
                    OnPropertyChanged("IsAdvanceApplySummaryEnabled");
                }
            }
        }

        // Aktivne pre assortment a sale revision
        /// <summary>
        /// Closing request in Assortment and Sellng revision
        /// </summary>
        public bool IsAssortmentOrSaleEnabled
        {
            get { return ReadProperty(IsAssortmentOrSaleEnabledProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAssortmentOrSaleEnabledProperty)))
                {
                    LoadProperty(IsAssortmentOrSaleEnabledProperty, value);
                    OnPropertyChanged("IsAssortmentOrSaleEnabled");
                }
            }
        }

        #endregion DocCommon

        #region DocAmount
        /// <summary>
        /// RestStore
        /// </summary>
        public override bool IsAmountRestStoreEnabled
        {
            get
            {
                return ReadProperty(IsAmountRestStoreEnabledProperty);
            }
            // The protected setter lets subclasses as well as SetDocConfiguration change this
            // base-class override, with the same change-only notification.
            protected set
            {
                if (!value.Equals(ReadProperty(IsAmountRestStoreEnabledProperty)))
                {
                    LoadProperty(IsAmountRestStoreEnabledProperty, value);
                    OnPropertyChanged("IsAmountRestStoreEnabled");
                }
            }
        }

        /// <summary>
        /// Block
        /// </summary>
        public bool IsAmountBlockVisible
        {
            // Item2 of the amount table, forced on for 10012 with 10010200 or 10010250 and forced
            // off for 10036 with 10010250.
            get { return ReadProperty(IsAmountBlockVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAmountBlockVisibleProperty)))
                {
                    LoadProperty(IsAmountBlockVisibleProperty, value);
                    OnPropertyChanged("IsAmountBlockVisible");
                }
            }
        }

        /// <summary>
        /// Backorder
        /// </summary>
        public bool IsAmountBackorderVisible
        {
            get { return ReadProperty(IsAmountBackorderVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAmountBackorderVisibleProperty)))
                {
                    LoadProperty(IsAmountBackorderVisibleProperty, value);
                    OnPropertyChanged("IsAmountBackorderVisible");
                }
            }
        }

        /// <summary>
        /// Out
        /// </summary>
        public bool IsAmountOutVisible
        {
            get { return ReadProperty(IsAmountOutVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAmountOutVisibleProperty)))
                {
                    LoadProperty(IsAmountOutVisibleProperty, value);
                    OnPropertyChanged("IsAmountOutVisible");
                }
            }
        }

        /// <summary>
        /// Missing
        /// </summary>
        public bool IsAmountMissingVisible
        {
            get { return ReadProperty(IsAmountMissingVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAmountMissingVisibleProperty)))
                {
                    LoadProperty(IsAmountMissingVisibleProperty, value);
                    OnPropertyChanged("IsAmountMissingVisible");
                }
            }
        }

        /// <summary>
        /// Shift
        /// </summary>
        public bool IsAmountShiftVisible
        {
            get { return ReadProperty(IsAmountShiftVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAmountShiftVisibleProperty)))
                {
                    LoadProperty(IsAmountShiftVisibleProperty, value);
                    OnPropertyChanged("IsAmountShiftVisible");
                }
            }
        }
        #endregion DocAmount

        #region DocChangeType
        /// <summary>
        /// DispOut
        /// </summary>
        public bool IsCreateDispOutVisible
        {
            // Not taken from a table: SetDocConfiguration sets it only for type 10003. It gates
            // CanCreateDispOut and CanCreateDispOutInternal.
            get { return ReadProperty(IsCreateDispOutVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCreateDispOutVisibleProperty)))
                {
                    LoadProperty(IsCreateDispOutVisibleProperty, value);
                    OnPropertyChanged("IsCreateDispOutVisible");
                }
            }
        }

        /// <summary>
        /// Invoice
        /// </summary>
        public bool IsCreateInvoiceVisible
        {
            get { return ReadProperty(IsCreateInvoiceVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCreateInvoiceVisibleProperty)))
                {
                    LoadProperty(IsCreateInvoiceVisibleProperty, value);
                    OnPropertyChanged("IsCreateInvoiceVisible");
                }
            }
        }

        /// <summary>
        /// SimpleInvoice
        /// </summary>
        public bool IsCreateSimpleInvoiceVisible
        {
            get { return ReadProperty(IsCreateSimpleInvoiceVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCreateSimpleInvoiceVisibleProperty)))
                {
                    LoadProperty(IsCreateSimpleInvoiceVisibleProperty, value);
                    OnPropertyChanged("IsCreateSimpleInvoiceVisible");
                }
            }
        }

        /// <summary>
        /// OrderOut
        /// </summary>
        public bool IsCreateOrderOutVisible
        {
            get { return ReadProperty(IsCreateOrderOutVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCreateOrderOutVisibleProperty)))
                {
                    LoadProperty(IsCreateOrderOutVisibleProperty, value);
                    OnPropertyChanged("IsCreateOrderOutVisible");
                }
            }
        }

        /// <summary>
        /// Offer
        /// </summary>
        public bool IsCreateOfferVisible
        {
            get { return ReadProperty(IsCreateOfferVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCreateOfferVisibleProperty)))
                {
                    LoadProperty(IsCreateOfferVisibleProperty, value);
                    OnPropertyChanged("IsCreateOfferVisible");
                }
            }
        }

        /// <summary>
        /// CreatePayment
        /// </summary>
        public bool IsCreatePaymentVisible
        {
            get { return ReadProperty(IsCreatePaymentVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCreatePaymentVisibleProperty)))
                {
                    LoadProperty(IsCreatePaymentVisibleProperty, value);
                    OnPropertyChanged("IsCreatePaymentVisible");
                }
            }
        }

        /// <summary>
        /// CancelDoc
        /// </summary>
        public bool IsCancelDocVisible
        {
            get { return ReadProperty(IsCancelDocVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCancelDocVisibleProperty)))
                {
                    LoadProperty(IsCancelDocVisibleProperty, value);
                    OnPropertyChanged("IsCancelDocVisible");
                }
            }
        }

        /// <summary>
        /// CreateCreditNote
        /// </summary>
        public bool IsCreateCreditNoteVisible
        {
            get { return ReadProperty(IsCreateCreditNoteVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsCreateCreditNoteVisibleProperty)))
                {
                    LoadProperty(IsCreateCreditNoteVisibleProperty, value);
                    OnPropertyChanged("IsCreateCreditNoteVisible");
                }
            }
        }

        /// <summary>
        /// AdvanceCancelOrder
        /// </summary>
        public bool IsAdvanceCancelOrderVisible
        {
            get { return ReadProperty(IsAdvanceCancelOrderVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsAdvanceCancelOrderVisibleProperty)))
                {
                    LoadProperty(IsAdvanceCancelOrderVisibleProperty, value);
                    OnPropertyChanged("IsAdvanceCancelOrderVisible");
                }
            }
        }

        /// <summary>
        /// UserSeller
        /// </summary>
        public bool IsUserSellerVisible
        {
            // Set for 10010 and 10011 only. While false, UserSellerItemsSource returns an empty
            // dictionary.
            get { return ReadProperty(IsUserSellerVisibleProperty); }
            private set
            {
                if (!value.Equals(ReadProperty(IsUserSellerVisibleProperty)))
                {
                    LoadProperty(IsUserSellerVisibleProperty, value);
                    OnPropertyChanged("IsUserSellerVisible");
                }
            }
        }

        /// <summary>
        /// Builds id-to-name choices for the seller box, with a new dictionary on every read.
        /// </summary>
        public Dictionary<int, string> UserSellerItemsSource
        {
            get
            {
                Dictionary<int, string> result = new Dictionary<int, string>();

                if (!IsUserSellerVisible)
                {
                    return result;
                }

                // A read-only document lists every user from the full dial so a saved seller can
                // always be shown.
                bool readOnly = IsReadOnly;

                if (!IsReadOnly)
                {
                    if (DocContactRoleUserSeller != null && DocContactRoleUserSeller.IDContact != int.MinValue)
                    {
                        // On an editable document the active list is used, unless the current
                        // seller is missing from it; then the full list is used so the current
                        // value still has an entry.
                        readOnly = GetContainerDial("ContactUserActiveDialX").GetEntry("ID", DocContactRoleUserSeller.IDContact) == null;
                    }
                }

                foreach (IDialEntry entry in GetContainerDial(readOnly ? "ContactUserFullDialX" : "ContactUserActiveDialX"))
                {
                    // Dictionary.Add throws ArgumentException on a repeated ID, so the dial's
                    // entry IDs must be unique.
                    result.Add(entry.ID, entry.DisplayText);
                }

                return result;
            }
        }
        #endregion DocChangeType

        /// <summary>
        /// Copies the rows of the four configuration tables for IDDocType into the flag properties
        /// and layers the attribute exceptions on top. Every lookup uses the dictionary indexer, so
        /// a type missing from any table throws KeyNotFoundException; the int.MinValue row serves a
        /// document whose type is still unset. Create, Fetch and the IDAttribute setter call this
        /// method.
        /// </summary>
        private void SetDocConfiguration()
        {
            // DocDate
            var docDateConfiguration = docDateConfigurationList[IDDocType];
            // Date and number fields: VAT, validity, delivery and pay date, received number and
            // variable symbol, in table order.
            IsVATDateEnabled = docDateConfiguration.Item1;
            IsValidityDateEnabled = docDateConfiguration.Item2;
            IsDeliveryDateEnabled = docDateConfiguration.Item3;
            IsPayDateEnabled = docDateConfiguration.Item4;
            IsReceivedNumberEnabled = docDateConfiguration.Item5;
            IsVariableSymbolEnabled = docDateConfiguration.Item6;

            // DocCommon
            var docCommonConfiguration = docCommonConfigurationList[IDDocType];
            // Common flags from Item1 to Item4 and Item7. Item5 and Item6 are read directly by
            // CloseProcedureName and FlowForDebtPaymentTypeCodes.
            FlowCalcVAT = docCommonConfiguration.Item1;
            IsAdvanceSummaryEnabled = docCommonConfiguration.Item2;
            IsAdvanceBlockSummaryEnabled = docCommonConfiguration.Item3;
            IsAdvanceApplySummaryEnabled = docCommonConfiguration.Item4;
            IsAssortmentOrSaleEnabled = docCommonConfiguration.Item7;

            // DocAmount
            var docAmountConfiguration = docAmountConfigurationList[IDDocType];
            // The four amount columns are forced on for 10012 with 10010200 or 10010250, and
            // forced off for 10036 with 10010250. Example: 10036 with 10010250 gives false ||
            // (false && true) = false even though the table row holds true; any other attribute
            // keeps the table value.
            IsAmountRestStoreEnabled =
                (IDDocType == 10012 /* OrderIn */&& (IDAttribute == 10010200 || IDAttribute == 10010250)) ||
                ((IDDocType != 10036 || IDAttribute != 10010250) /* OrderOutAdvance condition */ && docAmountConfiguration.Item1);
            IsAmountBlockVisible =
                (IDDocType == 10012 /* OrderIn */&& (IDAttribute == 10010200 || IDAttribute == 10010250)) ||
                ((IDDocType != 10036 || IDAttribute != 10010250) /* OrderOutAdvance condition */ && docAmountConfiguration.Item2);
            IsAmountBackorderVisible =
                (IDDocType == 10012 /* OrderIn */&& (IDAttribute == 10010200 || IDAttribute == 10010250)) ||
                ((IDDocType != 10036 || IDAttribute != 10010250) /* OrderOutAdvance condition */ && docAmountConfiguration.Item3);
            IsAmountOutVisible =
                (IDDocType == 10012 /* OrderIn */&& (IDAttribute == 10010200 || IDAttribute == 10010250)) ||
                ((IDDocType != 10036 || IDAttribute != 10010250) /* OrderOutAdvance condition */ && docAmountConfiguration.Item4);
            // Missing and shift columns take the table value with no attribute override.
            IsAmountMissingVisible = docAmountConfiguration.Item5;
            IsAmountShiftVisible = docAmountConfiguration.Item6;

            // DocChangeType
            var docChangeTypeConfiguration = docChangeTypeConfigurationList[IDDocType];
            // Payment, offer and order creation use the table values unchanged.
            IsCreatePaymentVisible = docChangeTypeConfiguration.Item1;
            IsCreateOfferVisible = docChangeTypeConfiguration.Item2;
            IsCreateOrderOutVisible = docChangeTypeConfiguration.Item3;
            // Dispatch creation is shown only for type 10003, independent of the change-type
            // table.
            IsCreateDispOutVisible = IDDocType == 10003; /*DispOut*/
            // Both invoice actions are hidden for 10036 with attribute 10010250 even when the
            // table allows them.
            IsCreateSimpleInvoiceVisible = (IDDocType != 10036 || IDAttribute != 10010250) /* OrderOutAdvance condition */ && docChangeTypeConfiguration.Item4;
            IsCreateInvoiceVisible = (IDDocType != 10036 || IDAttribute != 10010250) /* OrderOutAdvance condition */ && docChangeTypeConfiguration.Item5;
            IsCancelDocVisible = docChangeTypeConfiguration.Item6;
            IsCreateCreditNoteVisible = docChangeTypeConfiguration.Item7;
            // AdvanceCancelOrder appears in exactly the case where the invoice actions above are
            // forced off.
            IsAdvanceCancelOrderVisible = IDDocType == 10036 && IDAttribute == 10010250; /* OrderOutAdvance */
            // Only 10010 and 10011 show the seller box; this also decides whether
            // UserSellerItemsSource returns anything.
            IsUserSellerVisible = IDDocType == 10010 || IDDocType == 10011; /*Invoice,SimpleInvoice*/
        }

        /// <summary>
        /// Per-type flags for the date and number fields, shared by all instances. A type not
        /// listed here makes SetDocConfiguration throw.
        /// </summary>
        private static Dictionary<int, Tuple<bool, bool, bool, bool, bool, bool>> docDateConfigurationList = new Dictionary<int, Tuple<bool, bool, bool, bool, bool, bool>>()
        {
            //   Item1 IsVATDateEnabled
            //   Item2 IsValidityDateEnabled
            //   Item3 IsDeliveryDateEnabled
            //   Item4 IsPayDateEnabled
            //   Item5 IsReceivedNumberEnabled
            //   Item6 IsVariableSymbolEnabled

            {int.MinValue, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, false, false, false, false)}, // default
            {10003, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, true, false, true, false)}, // DispOut
            {10010, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, false, true, true, true)}, // Invoice
            {10011, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, false, false, true, false)}, // SimpleInvoice
            {10012, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, false, false, true, false)}, // OrderIn
            {10013, new Tuple<bool, bool, bool, bool, bool, bool>(false, true, false, false, false, false)}, // OrderOut
            {10036, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, true, true, true, false)}, // OrderOutAdvance
            {10047, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, true, false, true, false)}, // OrderOutCommission
            {10050, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, true, false, true, false)}, // Warehouse // DispOutInternal
            {10054, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, true, false, true, false)} // StorecheckDamage
        };

        /// <summary>
        /// Besides flags, this table holds the closing stored-procedure name (Item5) and the
        /// payment-flow codes (Item6). A new document type needs a row here, or
        /// SetDocConfiguration, CloseProcedureName and FlowForDebtPaymentTypeCodes throw for it.
        /// </summary>
        private static Dictionary<int, Tuple<bool, bool, bool, bool, string, string[], bool>> docCommonConfigurationList =
            new Dictionary<int, Tuple<bool, bool, bool, bool, string, string[], bool>>()
        {
            //   Item1 FlowCalcVAT
            //   Item2 IsAdvanceSummaryEnabled
            //   Item3 IsAdvanceBlockSummaryEnabled
            //   Item4 IsAdvanceApplySummaryEnabled
            //   Item5 CloseProcedureName
            //   Item6 FlowForDebtPaymentTypeCodes
            //   Item7 IsAssortmentOrSaleEnabled

            {int.MinValue, new Tuple<bool, bool, bool, bool, string, string[], bool>(false, false, false, false, "pDoc_Close", new string[0], true)}, // default
            {10003, new Tuple<bool, bool, bool, bool, string, string[], bool>(false, true, true, false, "pOrderOut_Close", new string[] {"FLOWFORADVANCE", "FLOWFORADVANCEBLOCK", "FLOWFORPAYMENT"}, true)}, // DispOut
            {10010, new Tuple<bool, bool, bool, bool, string, string[], bool>(true, false, false, true, "pInvoice_Close", new string[] {"FLOWFORDEBT", "FLOWFORADVANCEAPPLY"}, false)}, // Invoice
            {10011, new Tuple<bool, bool, bool, bool, string, string[], bool>(true, false, false, true, "pSimpleInvoice_Close", new string[] {"FLOWFORDEBT", "FLOWFORADVANCEAPPLY", "FLOWFORPAYMENT"}, false)}, // SimpleInvoice
            {10012, new Tuple<bool, bool, bool, bool, string, string[], bool>(false, false, false, false, "pDoc_Close", new string[0], false)}, // OrderIn
            {10013, new Tuple<bool, bool, bool, bool, string, string[], bool>(false, false, false, false, "pDoc_Close", new string[0], true)}, // OrderOut
            {10036, new Tuple<bool, bool, bool, bool, string, string[], bool>(false, true, true, false, "pOrderOutAdvance_Close", new string[] {"FLOWFORADVANCE"}, true)}, // OrderOutAdvance
            {10047, new Tuple<bool, bool, bool, bool, string, string[], bool>(true, false, false, false, "pOrderOutCommission_Close", new string[] {"FLOWFORDEBT", "FLOWFORPAYMENT"}, true)}, // OrderOutCommission
            {10050, new Tuple<bool, bool, bool, bool, string, string[], bool>(false, false, false, false, "pDispOut_Close", new string[0], false)},
            {10054, new Tuple<bool, bool, bool, bool, string, string[], bool>(false, false, false, false, "pDispOut_Internal_Close", new string[0], false)}
        };

        #region BusinessRules

        /// <summary>
        /// Adds two rules after the base rules: the customer check on CustomerProperty and a
        /// warning-severity row check on FlowCollectionProperty. Fetch re-runs the FlowCollection
        /// rule explicitly after loading.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            ValidationRules.AddRule((target, e) => IsCustomerValid(target, e), new RuleArgs(CustomerProperty));

            ValidationRules.AddRule(FlowCollectionEmptyWarning,
                new RuleArgs(FlowCollectionProperty, RuleSeverity.Warning));
        }

        /// <summary>
        /// Rule wrapper: when a type listed in NonAnonymousDocTypes has the anonymous partner as
        /// customer, it fails with the OrderOut_CustomerNotAnonymous message.
        /// </summary>
        private static RuleResult IsCustomerValid(object target, RuleArgs e)
        {
            var bo = target as OrderOut;

            if (!bo.IsCustomerValid())
            {
                return RuleResult.Failure(Resources.OrderOut_CustomerNotAnonymous);
            }

            if (!bo.IsCustomerValidSK())
            {
                return RuleResult.Failure(Resources.SimpleInvoice_CustomerSKNoNumID);
            }

            return true;
        }

        /// <summary>
        /// A missing customer counts as valid here; ResolveFlowsReadOnly locks the rows for that
        /// case separately.
        /// </summary>
        private bool IsCustomerValid()
        {
            if (!IsCustomerSet)
            {
                return true;
            }

            // Only types in NonAnonymousDocTypes reject the anonymous partner. Reading Customer
            // may run LoadCustomer.
            return !NonAnonymousDocTypes.Contains(IDDocType) || (Customer.IDContact != CoreModule.PartnerIDAnonymous);
        }

        private bool IsCustomerValidSK()
        {
            if (!IsCustomerSet)
            {
                return true;
            }

            return true;
        }

        private static RuleResult NoteInternalWarning(object target, RuleArgs e)
        {
            var isValid = true;
            var bo = target as OrderOut;

            if (bo != null)
            {
                if ((bo.IDDocType == 10012 && (bo.IDAttribute == 10010200 || bo.IDAttribute == 10010250))
                    || (bo.IDDocType == 10003 && (bo.IDAttribute == 10010100 || bo.IDAttribute == 10010450)))
                {
                    isValid = string.IsNullOrEmpty(bo.NoteInternal);

                    if (!isValid)
                    {
                        return RuleResult.Failure(Resources.OrderOut_WebBRATEREXReservation_NoteInternal);
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Warns when a 10012 document with attribute 10010200 or 10010250, or a 10003 document
        /// with 10010100 or 10010450, has no rows. Every other combination passes.
        /// </summary>
        private static RuleResult FlowCollectionEmptyWarning(object target, RuleArgs e)
        {
            var isValid = true;
            var bo = target as OrderOut;

            if (bo != null)
            {
                if ((bo.IDDocType == 10012 && (bo.IDAttribute == 10010200 || bo.IDAttribute == 10010250))
                    || (bo.IDDocType == 10003 && (bo.IDAttribute == 10010100 || bo.IDAttribute == 10010450)))
                {
                    // A null collection counts as empty, so the warning is raised rather than an
                    // exception.
                    isValid = bo.FlowCollection != null && bo.FlowCollection.Count > 0;

                    if (!isValid)
                    {
                        return RuleResult.Failure(Resources.OrderOut_WebBRATEREXReservation_FlowCollectionEmpty);
                    }
                }
            }

            return isValid;
        }
        #endregion BusinessRules

        #region Init.data
        /// <summary>
        /// Cache behind NonAnonymousDocTypes. It is NonSerialized, so it is dropped when the object
        /// is serialized and rebuilt on the next read; it is protected, so a subclass may preset
        /// it.
        /// </summary>
        [NonSerialized]
        protected int[] _nonAnonymousDocTypes;
        #endregion Init.data

        #region CriteriaWrap
        /// <summary>
        /// Create criteria that extend the base criteria with optional customer and supplier
        /// contact ids. int.MinValue means no explicit contact, and Create then picks the defaults.
        /// </summary>
        [Serializable]
        protected class Criteria : DocBiz<OrderOutFlowCollection, OrderOutFlow, DocBizCondCustomerStats>.Criteria
        {
            public int IDDocContactSupplier
            {
                get
                {
                    return ReadProperty(IDDocContactSupplierProperty);
                }
                private set
                {
                    LoadProperty(IDDocContactSupplierProperty, value);
                }
            }

            public int IDDocContactCustomer
            {
                get
                {
                    return ReadProperty(IDDocContactCustomerProperty);
                }
                private set
                {
                    LoadProperty(IDDocContactCustomerProperty, value);
                }
            }

            /// <summary>
            /// Registered on the Criteria type. The private setters mean the values can only come
            /// from the constructor.
            /// </summary>
            private static IPropertyInfo<int> IDDocContactCustomerProperty = RegisterProperty<int>(p => ((Criteria)p).IDDocContactCustomer);
            private static IPropertyInfo<int> IDDocContactSupplierProperty = RegisterProperty<int>(p => ((Criteria)p).IDDocContactSupplier);

            /// <summary>
            /// Source document and store are passed to the base as int.MinValue, so documents made
            /// from these criteria start without either.
            /// </summary>
            public Criteria(int idDocType, int idOwnerBranch, int idOwnerCompany, int idTaxBizType, int idVATCalcType
                , int idDocContactCustomer = int.MinValue
                , int idDocContactSupplier = int.MinValue)
                : base(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, idVATCalcType
                , int.MinValue /* idDocSource */
                , int.MinValue /* idStore */)
            {
                this.IDDocContactCustomer = idDocContactCustomer;
                this.IDDocContactSupplier = idDocContactSupplier;
            }

            /// <summary>
            /// Serialization constructor that lets the criteria cross the DataPortal.
            /// </summary>
            protected Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }
        #endregion CriteriaWrap

        #region ForInternalUse
        /// <summary>
        /// Internal entry for library code, creating a document with default customer and supplier
        /// exactly like the public New.
        /// </summary>
        internal static OrderOut NewAsChild(int idDocType, int idOwnerBranch, int idOwnerCompany, int idTaxBizType)
        {
            return New(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType);
        }
        #endregion ForInternalUse

        #region Factory
        /// <summary>
        /// Async create through DataPortal.BeginCreate, using VAT calc type 20 and default
        /// contacts; the result arrives through the callback. The three factories below pass the
        /// same VAT calc type.
        /// </summary>
        public static void New(EventHandler<DataPortalResult<OrderOut>> callback, int idDocType, int idOwnerBranch, int idOwnerCompany, int idTaxBizType)
        {
            DataPortal.BeginCreate<OrderOut>(new Criteria(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, 20, int.MinValue, int.MinValue), callback);
        }

        /// <summary>
        /// Synchronous create with default supplier and customer: the supplier is the user's owner
        /// company, and the customer is anonymous when the type allows it.
        /// </summary>
        public static OrderOut New(int idDocType, int idOwnerBranch, int idOwnerCompany, int idTaxBizType)
        {
            return New(new Criteria(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, 20, int.MinValue, int.MinValue));
        }

        /// <summary>
        /// Synchronous create with explicit contacts; either id may still be int.MinValue to fall
        /// back to the default for that role.
        /// </summary>
        public static OrderOut New(int idDocType, int idOwnerBranch, int idOwnerCompany, int idTaxBizType,
            int idDocContactCustomer, int idDocContactSupplier)
        {
            return New(new Criteria(idDocType, idOwnerBranch, idOwnerCompany, idTaxBizType, 20, idDocContactCustomer,
                idDocContactSupplier));
        }

        /// <summary>
        /// On the client the object is built and Create is run directly; elsewhere
        /// DataPortal.Create runs it.
        /// </summary>
        private static OrderOut New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var rtn = new OrderOut();
                rtn.Create(criteria);
                return rtn;
            }

            return DataPortal.Create<OrderOut>(criteria);
        }

        /// <summary>
        /// Async fetch by document id through DataPortal.BeginFetch; Fetch below loads the base
        /// document and the order fields.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<OrderOut>> callback, int idOrderOut)
        {
            DataPortal.BeginFetch<OrderOut>(new Doc.Doc.FetchCriteria(idOrderOut), callback);
        }

        /// <summary>
        /// Internal fetch for library code; same path as the public Get.
        /// </summary>
        internal static OrderOut GetAsChild(int idOrderOut)
        {
            return Get(new Doc.Doc.FetchCriteria(idOrderOut));
        }

        public static OrderOut Get(int idOrderOut)
        {
            return Get(new Doc.Doc.FetchCriteria(idOrderOut));
        }

        /// <summary>
        /// Same split as New(Criteria): on the client Fetch runs directly on a new instance,
        /// otherwise through DataPortal.Fetch.
        /// </summary>
        private static OrderOut Get(FetchCriteria key)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var rtn = new OrderOut();
                rtn.Fetch(key);
                return rtn;
            }

            return DataPortal.Fetch<OrderOut>(key);
        }

        /// <summary>
        /// Protected so instances come only from the factories or subclasses.
        /// </summary>
        protected OrderOut()
        {
        }

        /// <summary>
        /// Serialization constructor required for the object to be sent through DataPortal.
        /// </summary>
        protected OrderOut(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Empty override: this class sets no document code for any type.
        /// </summary>
        protected override void SetCode(int idDocType)
        {
        }
        #endregion

        #region ChildCollection
        /// <summary>
        /// Starts an empty row collection bound to the document id and store.
        /// </summary>
        protected override void CreateFlowCollection()
        {
            LoadProperty(FlowCollectionProperty, OrderOutFlowCollection.New(IDDoc, IDStore));
        }

        /// <summary>
        /// Rows for the document and its store are loaded, then ResolveDocBizCondReadOnly runs.
        /// That method reads DocBizCond, which may load it at this point.
        /// </summary>
        protected override void FetchFlowCollection()
        {
            LoadProperty(FlowCollectionProperty, OrderOutFlowCollection.Get(IDDoc, IDStore, /*idFlow*/null));
            ResolveDocBizCondReadOnly();
        }
        #endregion

        #region AdvancePayment
        /// <summary>
        /// For 10036 the in-memory cancel and block totals start at zero, so the FlowForAdvance*
        /// overrides return 0 on a new document instead of an unset value.
        /// </summary>
        private void CreateAdvancePaymentCancelData()
        {
            if (IDDocType == 10036)
            {
                LoadProperty(FlowForAdvanceCancelPriceTotalExclVATProperty, decimal.Zero);
                LoadProperty(FlowForAdvanceCancelPriceTotalInclVATProperty, decimal.Zero);
                LoadProperty(FlowForAdvanceCancelPriceTotalProperty, decimal.Zero);

                LoadProperty(FlowForAdvanceBlockPriceTotalExclVATProperty, decimal.Zero);
                LoadProperty(FlowForAdvanceBlockPriceTotalInclVATProperty, decimal.Zero);
            }
        }

        private void FetchAdvancePaymentCancelData()
        {
            if (IDDocType == 10036)
            {
                var prm = new Dictionary<string, object>(1);
                prm.Add("IDDoc", IDDoc);
            }
        }
        #endregion

        #region DataAccess
        /// <summary>
        /// Runs after base.Create has built the role rows and dates. Contacts are set first, then
        /// the flags, the read-only state and the zeroed advance totals; only then are Customer and
        /// DocBizCond loaded, since they read the roles and the dates.
        /// </summary>
        protected override void Create(Doc.Doc.Criteria criteriaBase)
        {
            base.Create(criteriaBase);
            var criteria = (Criteria)criteriaBase;

            // First throws InvalidOperationException if base.Create produced no supplier or no
            // customer role row. Both are listed in GetObligatoryIDDocContactRoleTypeList.
            DocContactRole docContactRoleSupplier = DocContactRoleCollection.First(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Supplier);
            DocContactRole docContactRoleCustomer = DocContactRoleCollection.First(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Customer);

            // Without an explicit supplier, the owning company of the current user's identity
            // becomes the supplier, typed as a company contact.
            if (criteria.IDDocContactSupplier == int.MinValue)
            {
                // Set default supplier
                docContactRoleSupplier.SetContact(ApplicationContext.User.Identity.IDOwner, (int)ObjectTypes.ContactCompany);
            }
            else
            {
                docContactRoleSupplier.IDContact = criteria.IDDocContactSupplier;
            }

            // A new document's seller is the current user, but only when a seller role row exists.
            if (DocContactRoleUserSeller != null)
            {
                DocContactRoleUserSeller.SetContact(ApplicationContext.User.Identity.IDUser, (int)ObjectTypes.ContactUser);
            }

            // Without an explicit customer, types outside NonAnonymousDocTypes get the anonymous
            // partner through PartnerSelector; types inside the list stay without a customer.
            if (criteria.IDDocContactCustomer == int.MinValue)
            {
                if (!NonAnonymousDocTypes.Contains(IDDocType))
                {
                    //Set default anonymous customer
                    PartnerSelector ps = PartnerSelector.Get(3010, PartnerSelector.SelectionMode.Existing, IDCountry);

                    // The contact is taken from the selector only when Search returns null; it
                    // then uses the selector's IDContact and SelectedPartner and the person object
                    // type.
                    if (ps.Search(PartnerSelector.SelectedType.Anonymous) == null)
                    {
                        docContactRoleCustomer.SetContact(ps.IDContact, (int)ObjectTypes.ContactPerson, ps.SelectedPartner);
                    }
                }
            }
            else
            {
                // An explicit customer is stored as a bare contact id, without the object type the
                // default branches pass. LoadCustomer then falls back to ContactTypeCommand when
                // the row's IDContactObjectType is int.MinValue.
                docContactRoleCustomer.IDContact = criteria.IDDocContactCustomer;
            }

            // SetDocConfiguration must come before ResolveFlowsReadOnly and LoadDocBizCond,
            // because those steps read flags and state it sets.
            SetDocConfiguration();
            ResolveFlowsReadOnly();

            ResolveDocContactRoleCustomerReadOnly();
            ResolveDocContactRoleUserSellerReadOnly();

            CreateAdvancePaymentCancelData();

            // Customer is loaded before DocBizCond because LoadDocBizCond reads Customer and
            // copies its payment defaults.
            LoadCustomer();
            LoadDocBizCond();

            // Loaded last, once IDDocType and IDOwnerBranch are set, for the cancel checks of
            // 10010 and 10011.
            LoadInvoiceStornoMinDay(); // Fiscalization
        }

        /// <summary>
        /// base.Fetch loads the common document; pOrderOut_S then fills the order fields for the
        /// same IDDoc. Customer and DocBizCond are not loaded here; their getters load them on
        /// first read.
        /// </summary>
        protected override void Fetch(Doc.Doc.FetchCriteria fetchCriteria)
        {
            base.Fetch(fetchCriteria);
            var prm = new DataMap(1)
            {
                {"IDDoc", fetchCriteria.IDDoc}
            };

            // Properties read from pOrderOut_S: the id, attribute, B2B partner, ticket, task and
            // task state.
            DataMapping[] mappings = DataMapper.GetMappings<PropertyMetadata.Fetch>(IDDocProperty, IDAttributeProperty, IDCustomerB2BPartnerProperty, IDTicketProperty, IDTaskProperty, IDTaskStateProperty);
            base.Fetch("pOrderOut_S", mappings, prm);
            
            // Runs after pOrderOut_S because several flags depend on IDAttribute, which is only
            // known now.
            SetDocConfiguration();
            ResolveDocContactRoleCustomerReadOnly();
            ResolveDocContactRoleUserSellerReadOnly();

            FetchAdvancePaymentCancelData();
            ResolveFlowsReadOnly();

            // Rules are re-checked by name after all fields are in place, so their results reflect
            // the loaded data.
            ValidationRules.CheckRules("NoteInternal");
            ValidationRules.CheckRules(FlowCollectionProperty);

            ValidateVATNumCheck(false);
            // Subclass XML data is restored after the configuration and rules, with
            // SuppressReadOnly on while it is written.
            FillDataFromXml();

            LoadInvoiceStornoMinDay();

            // MarkOld comes after every step that writes into the object during the fetch.
            MarkOld();
        }

        /// <summary>
        /// Saves the document and its order-specific extras; a clean object is skipped entirely.
        /// </summary>
        protected internal override void Update()
        {
            if (!this.IsDirty)
            {
                return;
            }

            // Only an open document refreshes its XML text row before saving, so the text is
            // written together with the document.
            if (!IsClosed)
            {
                LoadDataIntoXml();
            }

            // IsSelfDirty is captured before base.Update, so the decision about pOrderOut_I uses
            // the state from before saving.
            bool updateIDUser = IsSelfDirty;

            base.Update();

            if (updateIDUser)
            {
                // pOrderOut_I runs only when there is an attribute or a B2B partner id to store.
                // Each optional parameter is added only when set, and IDUserCreate is passed as
                // the user.
                if (IDAttribute != int.MinValue || !string.IsNullOrEmpty(IDCustomerB2BPartner))
                {
                    IPersister persister = ServiceProvider.GetService<IPersister>();

                    DataMap prmOrderOut = new DataMap(4);
                    prmOrderOut.Add("IDDoc", IDDoc);
                    prmOrderOut.Add("IDUser", IDUserCreate);

                    if (IDAttribute != int.MinValue)
                    {
                        prmOrderOut.Add("IDAttribute", IDAttribute);
                    }

                    if (!string.IsNullOrEmpty(IDCustomerB2BPartner))
                    {
                        prmOrderOut.Add("IDCustomerB2BPartner", IDCustomerB2BPartner);
                    }

                    // Runs after base.Update, so IDDoc already holds the document's saved id.
                    persister.Execute("pOrderOut_I", prmOrderOut, -1, true);
                }
            }

            // Files are saved only if the collection was ever created or loaded. IDObject is set
            // to IDDoc first so the files point at the saved document id.
            if (FieldManager.FieldHasValue(ObjectFileCollectionProperty))
            {
                ObjectFileCollection.IDObject = IDDoc;
                ObjectFileCollection.Update();
            }

            // Repair price is written with pOrderOut_U and IDUserModify, only when it was changed
            // and holds a real value.
            if (FieldManager.FieldHasValue(PreliminaryRepairPriceProperty) && FieldManager.IsFieldDirty(PreliminaryRepairPriceProperty) && PreliminaryRepairPrice != decimal.MinValue)
            {
                IPersister persister = ServiceProvider.GetService<IPersister>();

                DataMap prmOrderOut = new DataMap(3);
                prmOrderOut.Add("IDDoc", IDDoc);
                prmOrderOut.Add("IDUser", IDUserModify);
                prmOrderOut.Add("PreliminaryRepairPrice", PreliminaryRepairPrice);

                persister.Execute("pOrderOut_U", prmOrderOut, -1, true);
            }

            MarkOld();
        }

        /// <summary>
        /// Before deleting, a 10012 document with attribute 10010200 (marked webshop reservation)
        /// and a set cancel reason writes that reason, with the note when present, through
        /// pDocCancel_IU. Other deletions record no reason here.
        /// </summary>
        protected internal override void DeleteSelf()
        {
            if (IDDocType == 10012 // OrderIn
                && IDAttribute == 10010200 // webshop rezervacia
                && IDDocCancelReasonType != int.MinValue)
            {
                IPersister persister = ServiceProvider.GetService<IPersister>();
                DataMap prmDocCancel = new DataMap(3);
                prmDocCancel.Add("IDDoc", IDDoc);
                prmDocCancel.Add("IDDocCancelReasonType", IDDocCancelReasonType);

                if (!string.IsNullOrEmpty(DocCancelReasonNote))
                {
                    prmDocCancel.Add("Note", DocCancelReasonNote);
                }

                persister.Execute("pDocCancel_IU", prmDocCancel, -1, true);
            }

            base.DeleteSelf();
        }
        #endregion
        #region Closing
        /// <summary>
        /// Name of the stored procedure that closes this type, from Item5 of the common table; for
        /// example 10036 closes with pOrderOutAdvance_Close. An unlisted type throws
        /// KeyNotFoundException.
        /// </summary>
        protected override string CloseProcedureName
        {
            get
            {
                return docCommonConfigurationList[IDDocType].Item5;
            }
        }

        /// <summary>
        /// While true, IsClosable ignores the linked-task check. It is set only around
        /// CanCloseDocInTask and CloseDocInTask and is not serialized.
        /// </summary>
        [NonSerialized]
        private bool _suppressCanClose;

        /// <summary>
        /// Checked by CanOrderLocationDispout; while true, that check returns false.
        /// </summary>
        [NonSerialized]
        private bool _orderLocationDispoutInProgress;

        /// <summary>
        /// Lets task workflows ask about closing while the document is still tied to an unfinished
        /// task, by suppressing that single check in IsClosable.
        /// </summary>
        public bool CanCloseDocInTask()
        {
            _suppressCanClose = true;
            bool result = base.CanClose();
            _suppressCanClose = false;
            return result;
        }

        /// <summary>
        /// The suppression stays on across the await, so IsClosable sees it for the whole close.
        /// </summary>
        public async System.Threading.Tasks.Task CloseDocInTask()
        {
            _suppressCanClose = true;
            await Close();
            _suppressCanClose = false;
        }

        /// <summary>
        /// For 10010 and 10011 with a web customer and no B2B task yet, the close adds
        /// ExportDoc=true, creating the parameter map when none was passed.
        /// </summary>
        protected override async System.Threading.Tasks.Task CloseCore(ParameterMap additionalParameters = null)
        {
            if (IDB2BTask == int.MinValue && (IDDocType == 10010 || IDDocType == 10011) && IsCustomerWeb)//Invoice
            {
                if (additionalParameters == null)
                {
                    additionalParameters = new ParameterMap();
                }

                additionalParameters.Add("ExportDoc", true);

                await base.CloseCore(additionalParameters);

                // Setting IDB2BTask to -1 after closing makes the int.MinValue test fail next
                // time, so a later close does not request the export again.
                LoadProperty(IDB2BTaskProperty, -1);
            }
            else
            {
                await base.CloseCore(additionalParameters);
            }
        }

        /// <summary>
        /// Decides whether Close is allowed.
        /// </summary>
        public override bool IsClosable
        {
            get
            {
                // A document tied to a task not in state 3 cannot be closed unless a *InTask call
                // set the suppression flag.
                if (!_suppressCanClose && IDTask != int.MinValue && IDTaskState != 3)
                {
                    return false;
                }

                // 10010 needs a valid state-0 document with rows and no missing amount. 10036
                // needs a valid state-0 document with rows and at least one debt/payment flow.
                if (IDDocType == 10010 /* Invoice */)
                {
                    return this.IsValid && ReadProperty(IDStateProperty) == 0 && FlowCollection.Count > 0 && HasNoMissingAmount;
                }
                else if (IDDocType == 10036 /* OrderOutAdvance */)
                {
                    return this.IsValid && ReadProperty(IDStateProperty) == 0 && FlowCollection.Count > 0 && DebtFlowForDebtPaymentCollection.Count > 0;
                }

                // Other types use the base rule plus the missing-amount check, which only 10010,
                // 10011, 10050 and 10054 enforce.
                return base.IsClosable && HasNoMissingAmount;
            }
        }

        protected override bool SaveFlowCollectionSeparately
        {
            get { return false; }
        }

        /// <summary>
        /// Offered only for a closed 10003 document whose store has locations, while no such
        /// request is running, and when there is no task or the task is not in state 0.
        /// </summary>
        public bool CanOrderLocationDispout()
        {
            if (!_orderLocationDispoutInProgress && IsClosed && IDDocType == 10003 && IDStoreHasLocation)
            {
                if (IDTask == int.MinValue || IDTaskState != 0)
                {
                    // Every row of item type 2001 must be fully blocked. Example: a row with
                    // Amount 5 and AmountBlock 3 refuses the request.
                    return FlowCollection.FirstOrDefault(p => p.ItemIDObjectType == 2001 && p.AmountBlock != p.Amount) == null;
                }
            }

            return false;
        }
        #endregion

        #region DocBizCondState
        /// <summary>
        /// Applies order rules after the base rules. The checks run in order and the first two
        /// return early, so a 10011 document with the anonymous partner is handled by the first
        /// branch only. DocBizCond must be non-null for the branches that touch it.
        /// </summary>
        public override void ResolveDocBizCondReadOnly()
        {
            base.ResolveDocBizCondReadOnly();

            // Types 10011 and 10047 lock both payment type and ordering type, matching the cash
            // defaults LoadDocBizCond forces on new documents.
            if (IDDocType == 10011 /* SimpleInvoice */ || IDDocType == 10047 /* Commission */)
            {
                DocBizCond.IDPaymentTypeIsReadOnly = true;
                DocBizCond.IDOrderingTypeIsReadOnly = true;
                return;
            }

            // An anonymous customer's payment type stays fixed.
            if (IDCustomer == CoreModule.PartnerIDAnonymous)
            {
                DocBizCond.IDPaymentTypeIsReadOnly = true;
                return;
            }

            // A DispOut with its debt payments loaded and no advance blocked may change its payment type.
            if (IDDocType == 10003 /* DispOut */)
            {
                if (FieldManager.FieldHasValue(FlowForDebtPaymentCollectionProperty) && FlowForAdvanceBlockPriceTotalInclVAT == 0)
                {
                    DocBizCond.IDPaymentTypeIsReadOnly = false;
                }
            }
}

        /// <summary>
        /// For 10010 and 10036 the pay date becomes today plus the payment days, taken from
        /// DateTimeSupport.CESTNow and cut to the date.
        /// </summary>
        public override void OnIDPaymentTypeChanged()
        {
            base.OnIDPaymentTypeChanged();

            if (IDDocType == 10010 /* Invoice */ || IDDocType == 10036 /* OrderOutAdvance */)
            {
                // Payment type 0 counts as zero days. Example: PaymentDays 14 set on the 3rd gives
                // the 17th; with payment type 0 the pay date is today.
                int paymentDays = DocBizCond.IDPaymentType == 0 ? 0 : DocBizCond.PaymentDays;
                DateTime payDate = DateTimeSupport.CESTNow.AddDays(paymentDays).Date;

                if (!PayDateInternal.Equals(payDate))
                {
                    // Written through PayDateInternal, so the PayDateChanged service hook is not
                    // called. It throws InvalidOperationException when the document has no 10030
                    // row.
                    PayDateInternal = payDate;
                }
            }
        }
        #endregion

        #region ReadOnly
        /// <summary>
        /// Rows are editable only on an editable document whose customer is set and passes
        /// IsCustomerValid. Rows therefore cannot be entered before a customer is chosen, and types
        /// in NonAnonymousDocTypes with the anonymous partner get locked rows. Nothing happens
        /// while the rows are not loaded.
        /// </summary>
        public virtual void ResolveFlowsReadOnly()
        {
            if (FieldManager.FieldHasValue(FlowCollectionProperty))
            {
                FlowCollection.IsReadOnly = IsReadOnly || !IsCustomerSet || !IsCustomerValid() || !IsCustomerValidSK();
            }
        }

        /// <summary>
        /// Skipped when the date collection field does not exist.
        /// </summary>
        protected override void ResolveDocDateReadOnly()
        {
            if (FieldManager.FieldExists(DocDateCollectionProperty))
            {
                // A DispOut with its debt payments loaded and no advance blocked keeps its dates editable.
                if (IDDocType == 10003 /* DispOut */)
                {
                    if (FieldManager.FieldHasValue(FlowForDebtPaymentCollectionProperty) && FlowForAdvanceBlockPriceTotalInclVAT == 0)
                    {
                        DocDateCollection.IsReadOnly = false;
                        return;
                    }
                }

                // All other cases, including 10003 without loaded payment flows or with a blocked
                // advance, use the base rule.
                base.ResolveDocDateReadOnly();
            }
        }

        protected virtual void ResolveDiscounts()
        {
        }


        /// <summary>
        /// After a customer change on an open document, copies the new customer's default payment
        /// type and pay type into the loaded conditions, unless the payment type is locked. It
        /// reads the cached Customer, so the customer must have been reloaded for the new contact
        /// before this runs.
        /// </summary>
        protected async System.Threading.Tasks.Task ResolveChangedCustomerBizCondAsync()
        {
            if (!IsClosed && FieldManager.FieldHasValue(DocBizCondProperty) && !DocBizCond.IDPaymentTypeIsReadOnly)
            {
                if (DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Customer)?.IDContact != int.MinValue)
                {
                    // int.MinValue is passed as the document id; only the returned IDPaymentType
                    // and IDPayType are copied, everything else stays.
                    DocBizCondCustomerStats result = await DocBizCondCustomerStats.GetAsync(int.MinValue, Customer.IDContact, IDOwnerCompany, int.MinValue);
                    DocBizCond.IDPaymentType = result.IDPaymentType;
                    DocBizCond.IDPayType = result.IDPayType;
                }
            }
        }

        /// <summary>
        /// Every type except 10047 lifts the read-only guard on the customer role row, so the
        /// customer can still be changed. It never restores the guard, and it requires the customer
        /// role row to exist. AfterClose re-applies it.
        /// </summary>
        private void ResolveDocContactRoleCustomerReadOnly()
        {
            if (IDDocType != 10047 /* Commission */)
            {
                DocContactRoleCustomer.SuppressReadOnly = true;
            }
        }

        /// <summary>
        /// The seller may be changed only on a 10010 or 10011 document created today by CESTToday,
        /// and only if the user may execute ChangeUserSellerAfterClose; in every other case the
        /// guard stays on. Fetch and AfterClose re-run this, so the permission is re-evaluated on
        /// each load.
        /// </summary>
        private void ResolveDocContactRoleUserSellerReadOnly()
        {
            //Check if document is an invoice created on the current day.
            bool suppressReadOnlyUserSeller = (new int[] { 10010, 10011 }.Contains(this.IDDocType) && CreateTime.Date.Equals(DateTimeSupport.CESTToday)) ? this.CanExecuteMethod("ChangeUserSellerAfterClose") : false;

            if (DocContactRoleUserSeller != null)
            {
                DocContactRoleUserSeller.SuppressReadOnly = suppressReadOnlyUserSeller;
            }
        }

        /// <summary>
        /// Closing changes read-only state, so both role guards are re-applied after the base close
        /// handling.
        /// </summary>
        protected override void AfterClose()
        {
            base.AfterClose();

            ResolveDocContactRoleCustomerReadOnly();
            ResolveDocContactRoleUserSellerReadOnly();
        }
        #endregion

        #region VATNumCheck
        public override bool CanValidateVATReverseCharge
        {
            get { return true; }
        }

        public override bool CanValidateVATNumCheck
        {
            get { return true; }
        }

        /// <summary>
        /// For 10036 the VAT-number check measures the advance total rather than the base sum.
        /// </summary>
        protected override decimal GetVATNumCheckInclVATSum()
        {
            if (IDDocType == 10036)
            {
                return FlowForAdvancePriceTotal;
            }

            return base.GetVATNumCheckInclVATSum();
        }

        /// <summary>
        /// Country 185 with type 10011 uses DocPrice.VATNumCheckInclVATLimitSKSI; all other cases
        /// use the base limit.
        /// </summary>
        protected override decimal GetVATNumCheckInclVATLimit(int idCountry)
        {
            if (idCountry == 185 && IDDocType == 10011)
            {
                return DocPrice.VATNumCheckInclVATLimitSKSI;
            }

            return base.GetVATNumCheckInclVATLimit(idCountry);
        }

        /// <summary>
        /// Fills the VAT-check inputs from the customer. A company supplies country, NumID, NumTax,
        /// IsVATNumValid and NumVATSK. A person supplies only the country. With no customer, the
        /// ref values stay as passed. Reading Customer may run LoadCustomer.
        /// </summary>
        protected override void GetCustomerData(ref int idCountry, ref string numID, ref string numTax,
                ref bool isCustomerVATNumValid, ref string numVAT)
        {
            var company = Customer as ContactCompanyInfo;

            if (company != null)
            {
                idCountry = company.IDCountry;
                numID = company.NumID;
                numTax = company.NumTax;
                isCustomerVATNumValid = company.IsVATNumValid;
                numVAT = company.NumVATSK;
            }
            else
            {
                var person = Customer;

                if (person != null)
                {
                    idCountry = person.IDCountry;
                }
            }
        }

        #endregion VATNumCheck

        /// <summary>
        /// True when any row has a non-zero Amount but a PriceTotalInclVAT of exactly 0.
        /// </summary>
        public virtual bool HasZeroPriceFlows()
        {
            return FlowCollection.Where(f => f.PriceTotalInclVAT.Equals(0) && f.Amount != 0).Any();
        }

        /// <summary>
        /// An open document reports true when a row that can open the location browser still has no
        /// IDFlowStore. A null idFlowList means every row is considered; otherwise only rows whose
        /// ID is listed.
        /// </summary>
        public override bool HasOpenFlowStoreLocationBrowserBefore(int[] idFlowList)
        {
            if (IsClosed)
            {
                return false;
            }

            return FlowCollection.Where(p => (idFlowList == null || (idFlowList.Contains(p.ID))) && p.CanOpenFlowStoreLocationBrowser)
                                 .Any(p => p.IDFlowStore == int.MinValue);
        }

        public override OpenFlowStoreLocationBrowserBeforeState OpenFlowStoreLocationBrowserBefore(int[] idFlowList, bool generateLocation = true)
        {
            //Default nothing to do.
            return OpenFlowStoreLocationBrowserBeforeState.Continue;
        }

        #region OnlineContactContact
        /// <summary>
        /// After base logging, when logging is on and the file collection is loaded and among the
        /// logged children, writes one DOC.FILE value for this document.
        /// </summary>
        public override void LogObject(LogObjectData data)
        {
            base.LogObject(data);

            if (this.LogType != LogType.None &&
                FieldManager.FieldHasValue(ObjectFileCollectionProperty) &&
                data.ChildObjects.Contains(ObjectFileCollection))
            {
                Dial objectFileTypeDial = (Dial)ToolSupport.GetDial("ObjectFileTypeX");
                // One line per file: type name, name, file name and description joined by
                // semicolons. Line breaks in the description become spaces so each file stays on
                // one line. Example: type Photo, name Front, file front.jpg, description
                // "left\nside" gives "Photo;Front;front.jpg;left side". An unknown type gives an
                // empty first field.
                var objectFileCollection = String.Join(Environment.NewLine, ObjectFileCollection.Select(i => String.Join(";", String.Format("{0}", objectFileTypeDial.GetEntry("ID", i.IDObjectFileType)?.Name ?? string.Empty)
                                                                                                                              , String.Format("{0}", i.Name)
                                                                                                                              , String.Format("{0}", i.ObjectFileName)
                                                                                                                              , String.Format("{0}", i.ObjectFileDescription?.Replace(Environment.NewLine, " ")?.Replace("\r", " ")?.Replace("\n", " ")))));
                ObjectPropertyValueQueue docFileOrderCollectionPropertyValueQueue =
                    data.ValueQueue.FirstOrDefault(i => i.IDObject == this.IDDoc && i.ObjectPropertyCode == "DOC.FILE");

                // An existing DOC.FILE entry for this document is overwritten rather than
                // duplicated, so repeated logging keeps a single value.
                if (docFileOrderCollectionPropertyValueQueue == null)
                {
                    docFileOrderCollectionPropertyValueQueue = data.ValueQueue.AddNew(this.IDDoc, "DOC.FILE", objectFileCollection, false);
                }
                else
                {
                    docFileOrderCollectionPropertyValueQueue.Value = objectFileCollection;
                }
            }
        }
        #endregion OnlineContactContact

        #region Discount
        public bool CanCancelDiscountAdd()
        {
            return IsCurrentOwnerBranch && !IsClosed && !IsDirty && HasDiscountAdd();
        }

        /// <summary>
        /// The task check comes first. The rest needs the current owner branch, an open and clean
        /// document, at least one row and no added discount.
        /// </summary>
        public virtual bool CanApplyDiscountAdd()
        {
            if (IDTask != int.MinValue && IDTaskState != 3)
            {
                return false;
            }

            return IsCurrentOwnerBranch && !IsClosed && !IsDirty && FlowCollection.Count > 0 && !HasDiscountAdd();
        }

        public bool HasDiscountAdd()
        {
            return false;
        }
        #endregion Discount

        #region "IFastSaveForm"
        public void RaiseSaveRequired()
        {
        }
        #endregion

        #region FiscalCheck
        /// <summary>
        /// Only 10003, 10011 and 10047 take the base default; every other type returns false.
        /// </summary>
        public override bool EETCheck
        {
            get
            {
                switch (IDDocType)
                {
                    case 10003:
                    case 10011:
                    case 10047:
                        return EETCheckDefault;
                }

                return false;
            }
        }

        /// <summary>
        /// Same type set as EETCheck, using the base FiscalCheckDefault for 10003, 10011 and 10047
        /// and false otherwise.
        /// </summary>
        public override bool FiscalCheck
        {
            get
            {
                switch (IDDocType)
                {
                    case 10003:
                    case 10011:
                    case 10047:
                        return FiscalCheckDefault;
                }

                return false;
            }
        }

        /// <summary>
        /// For fiscal document type 10, marked non-fiscal, a small body is built here; every other
        /// type goes to the base. Example: DocNumber ABC-1 gives a header of
        /// &lt;Header&gt;&lt;Copies&gt;1&lt;/Copies&gt;&lt;DocumentBarcode&gt;ABC-1&lt;/DocumentBarcode&gt;&lt;/Header&gt;.
        /// </summary>
        public override string FiscalDocumentBodyGet(int idFiscalDocumentType, string printTemplateCode)
        {
            if (idFiscalDocumentType == 10) // non-fiscal
            {
                StringBuilder result = new StringBuilder();

                result.Append("<Header>");

                result.Append("<Copies>1</Copies><DocumentBarcode>");
                result.Append(this.DocNumber);
                result.Append("</DocumentBarcode></Header>");

                result.Append("<![CDATA[");

                result.Append("]]>");

                return result.ToString();
            }

            return base.FiscalDocumentBodyGet(idFiscalDocumentType, printTemplateCode);
        }
        #endregion FiscalCheck

        /// <summary>
        /// Customer and Supplier are the obligatory roles. Create later looks both up with First,
        /// which throws if either is missing.
        /// </summary>
        protected override int[] GetObligatoryIDDocContactRoleTypeList()
        {
            return new int[]
            {
                IDDocContactRoleType.Customer,
                IDDocContactRoleType.Supplier
            };
        }

        /// <summary>
        /// Date rows a new document starts with. There is no 10040 row, so ValidityDate's setter
        /// throws on a new document unless that row is added some other way.
        /// </summary>
        protected override DocDateConfiguration[] GetDocDateConfigurationList()
        {
            // Today is read once, so every row uses the same day even across midnight. VAT and
            // document dates pass today for both date arguments with the flag true; pay date 10030
            // and delivery 10050 pass today and DateTime.MaxValue with the flag false.
            var dt = DateTimeSupport.CESTToday;
            return new DocDateConfiguration[]
            {
                DocDateConfiguration.Get(DateType.VAT, dt, true, dt),
                DocDateConfiguration.Get(DateType.Document, dt, true, dt),
                DocDateConfiguration.Get(10030 /*PayDate*/, dt, false, DateTime.MaxValue),
                DocDateConfiguration.Get(10050 /*Delivery*/, dt, false, DateTime.MaxValue)
            };
        }

        #region TrackStatePropeties
        /// <summary>
        /// Registered for the display name and property metadata only. Fetch, insert and update are
        /// off because the value lives in DocDateCollection; DeliveryDate and PayDate below follow
        /// the same rule.
        /// </summary>
        private static IPropertyInfo<DateTime> ValidityDateProperty = RegisterProperty<DateTime>(p => ((OrderOut)p).ValidityDate
            , Resources.OrderOut_ValidityDate
            , new IPropertyMetadata[]
                {
                    new PropertyMetadata.Fetch(false),
                    new PropertyMetadata.Insert(false),
                    new PropertyMetadata.Update(false)
                });
        private static IPropertyInfo<DateTime> DeliveryDateProperty = RegisterProperty<DateTime>(p => ((OrderOut)p).DeliveryDate
            , Resources.OrderOut_DeliveryDate
            , new IPropertyMetadata[]
                {
                    new PropertyMetadata.Fetch(false),
                    new PropertyMetadata.Insert(false),
                    new PropertyMetadata.Update(false)
                });
        private static IPropertyInfo<DateTime> PayDateProperty = RegisterProperty<DateTime>(p => ((OrderOut)p).PayDate
            , Resources.OrderOut_PayDate
            , new IPropertyMetadata[]
                {
                    new PropertyMetadata.Fetch(false),
                    new PropertyMetadata.Insert(false),
                    new PropertyMetadata.Update(false)
                });

        /// <summary>
        /// Fetch stays on, so pOrderOut_S fills it through the mappings in Fetch. Insert and update
        /// are off because Update writes it through pOrderOut_I.
        /// </summary>
        private static IPropertyInfo<int> IDAttributeProperty = RegisterProperty<int>(p => ((OrderOut)p).IDAttribute
            , new IPropertyMetadata[]
                    {
                        new PropertyMetadata.Insert(false),
                        new PropertyMetadata.Update(false)
                    }
            );
        /// <summary>
        /// Ticket, task and task state likewise come from pOrderOut_S and are never written by the
        /// generic insert or update.
        /// </summary>
        private static IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => ((OrderOut)p).IDTicket
            , new IPropertyMetadata[]
                    {
                        new PropertyMetadata.Insert(false),
                        new PropertyMetadata.Update(false)
                    }
            );
        private static IPropertyInfo<int> IDTaskProperty = RegisterProperty<int>(p => ((OrderOut)p).IDTask
            , new IPropertyMetadata[]
                    {
                        new PropertyMetadata.Insert(false),
                        new PropertyMetadata.Update(false)
                    }
            );
        private static IPropertyInfo<int> IDTaskStateProperty = RegisterProperty<int>(p => ((OrderOut)p).IDTaskState
            , new IPropertyMetadata[]
                    {
                        new PropertyMetadata.Insert(false),
                        new PropertyMetadata.Update(false)
                    }
            );

        /// <summary>
        /// Cache fields for Customer and UserSellerInfo, filled by their load logic rather than by
        /// persistence.
        /// </summary>
        private static IPropertyInfo<ContactInfo> CustomerProperty = RegisterProperty<ContactInfo>(p => ((OrderOut)p).Customer); // COMPUTED
        private static IPropertyInfo<ContactInfo> UserSellerInfoProperty = RegisterProperty<ContactInfo>(p => ((OrderOut)p).UserSellerInfo); // COMPUTED

        /// <summary>
        /// Saved by Update and reported by LogObject, not by the generic persistence.
        /// </summary>
        private static IPropertyInfo<ObjectFileCollection> ObjectFileCollectionProperty = RegisterProperty<ObjectFileCollection>(p => ((OrderOut)p).ObjectFileCollection);

        private static IPropertyInfo<decimal> PreliminaryRepairPriceProperty = RegisterProperty<decimal>(p => ((OrderOut)p).PreliminaryRepairPrice);

        /// <summary>
        /// Fetch, insert, update and status tracking are all switched off; the value comes only
        /// from LoadInvoiceStornoMinDay.
        /// </summary>
        private static IPropertyInfo<int> InvoiceStornoMinDayProperty = RegisterProperty<int>(p => ((OrderOut)p).InvoiceStornoMinDay, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false),
            new PropertyMetadata.TrackStatus(false, false, false)
        });
        #endregion TrackStatePropeties

        #region DocChangeType
        /// <summary>
        /// Every flag property here has fetch, insert and update off. The flags are runtime-only,
        /// and SetDocConfiguration recomputes them on create, fetch and attribute change.
        /// </summary>
        private static IPropertyInfo<bool> IsReceivedNumberEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsReceivedNumberEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsVariableSymbolEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsVariableSymbolEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsVATDateEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsVATDateEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsValidityDateEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsValidityDateEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsDeliveryDateEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsDeliveryDateEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsPayDateEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsPayDateEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        #endregion DocDate

        #region DocCommon
        private static IPropertyInfo<bool> FlowCalcVATProperty = RegisterProperty<bool>(p => ((OrderOut)p).FlowCalcVAT, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAdvanceSummaryEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAdvanceSummaryEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAdvanceBlockSummaryEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAdvanceBlockSummaryEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAdvanceApplySummaryEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAdvanceApplySummaryEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAssortmentOrSaleEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAssortmentOrSaleEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        #endregion DocCommon

        #region DocAmount
        private static IPropertyInfo<bool> IsAmountRestStoreEnabledProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAmountRestStoreEnabled, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAmountBlockVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAmountBlockVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAmountBackorderVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAmountBackorderVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAmountOutVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAmountOutVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAmountMissingVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAmountMissingVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAmountShiftVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAmountShiftVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });
        #endregion DocAmount

        #region DocChangeType
        private static IPropertyInfo<bool> IsCreatePaymentVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCreatePaymentVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsCreateOfferVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCreateOfferVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsCreateOrderOutVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCreateOrderOutVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsCreateSimpleInvoiceVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCreateSimpleInvoiceVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsCreateDispOutVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCreateDispOutVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsCreateInvoiceVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCreateInvoiceVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsCancelDocVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCancelDocVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsCreateCreditNoteVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsCreateCreditNoteVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsAdvanceCancelOrderVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsAdvanceCancelOrderVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        private static IPropertyInfo<bool> IsUserSellerVisibleProperty = RegisterProperty<bool>(p => ((OrderOut)p).IsUserSellerVisible, new IPropertyMetadata[]
        {
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        });

        /// <summary>
        /// Item1 to Item4 can be overridden by the attribute rules in SetDocConfiguration; Item5
        /// and Item6 are used as they stand.
        /// </summary>
        private static Dictionary<int, Tuple<bool, bool, bool, bool, bool, bool>> docAmountConfigurationList = new Dictionary<int, Tuple<bool, bool, bool, bool, bool, bool>>()
        {
            //   Item1 IsAmountRestStoreEnabled
            //   Item2 IsAmountBlockVisible
            //   Item3 IsAmountBackorderVisible
            //   Item4 IsAmountOutVisible
            //   Item5 IsAmountMissingVisible
            //   Item6 IsAmountShiftVisible

            {int.MinValue, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, false, false, false, false)}, // default
            {10003, new Tuple<bool, bool, bool, bool, bool, bool>(true, true, true, true, false, false)}, // DispOut
            {10010, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, false, true, true, true)}, // Invoice
            {10011, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, false, true, true, true)}, // SimpleInvoice
            {10012, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, false, false, false, false)}, // OrderIn
            {10013, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, false, false, false, false)}, // OrderOut
            {10036, new Tuple<bool, bool, bool, bool, bool, bool>(true, true, true, true, false, false)}, // OrderOutAdvance
            {10047, new Tuple<bool, bool, bool, bool, bool, bool>(false, false, false, false, false, false)}, // OrderOutCommission
            {10050, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, false, true, true, true)}, // Warehouse // DispOutInternal
            {10054, new Tuple<bool, bool, bool, bool, bool, bool>(true, false, false, true, true, true)} // StorecheckDamage
        };

        /// <summary>
        /// Item4 and Item5 are also switched off for 10036 with attribute 10010250.
        /// IsCreateDispOutVisible, IsAdvanceCancelOrderVisible and IsUserSellerVisible are computed
        /// in SetDocConfiguration and are not in this table.
        /// </summary>
        private static Dictionary<int, Tuple<bool, bool, bool, bool, bool, bool, bool>> docChangeTypeConfigurationList = new Dictionary<int, Tuple<bool, bool, bool, bool, bool, bool, bool>>()
        {
            //   Item1 IsCreatePaymentVisible
            //   Item2 IsCreateOfferVisible
            //   Item3 IsCreateOrderOutVisible
            //   Item4 IsCreateSimpleInvoiceVisible
            //   Item5 IsCreateInvoiceVisible
            //   Item6 IsCancelDocVisible
            //   Item7 IsCreateCreditNoteVisible

            {int.MinValue, new Tuple<bool, bool, bool, bool, bool, bool, bool>(false, false, false, false, false, false, false)}, // default
            {10003, new Tuple<bool, bool, bool, bool, bool, bool, bool>(true, false, false, true, true, true, false)}, // DispOut
            {10010, new Tuple<bool, bool, bool, bool, bool, bool, bool>(true, false, false, true, false, true, true)}, // Invoice
            {10011, new Tuple<bool, bool, bool, bool, bool, bool, bool>(true, false, false, false, true, true, true)}, // SimpleInvoice
            {10012, new Tuple<bool, bool, bool, bool, bool, bool, bool>(false, true, true, true, true, true, false)}, // OrderIn
            {10013, new Tuple<bool, bool, bool, bool, bool, bool, bool>(false, false, true, true, true, true, false)}, // OrderOut
            {10036, new Tuple<bool, bool, bool, bool, bool, bool, bool>(true, false, false, true, true, true, false)}, // OrderOutAdvance
            {10047, new Tuple<bool, bool, bool, bool, bool, bool, bool>(true, false, false, false, false, true, false)}, // OrderOutCommission
            {10050, new Tuple<bool, bool, bool, bool, bool, bool, bool>(false, false, false, true, true, true, false)}, // Warehouse // DispOutInternal
            {10054, new Tuple<bool, bool, bool, bool, bool, bool, bool>(false, false, false, false, false, false, false)} // StorecheckDamage
        };
        #endregion DocChangeType

        /// <summary>
        /// Only 10010, 10011, 10050 and 10054 require that no row has a non-zero AmountMissing;
        /// every other type passes. IsClosable and CanCreatePayment read this.
        /// </summary>
        private bool HasNoMissingAmount
        {
            get
            {
                if (IDDocType == 10010 /* Invoice */|| IDDocType == 10011 /* SimpleInvoice */|| IDDocType == 10050 /* DispOut */|| IDDocType == 10054 /* DispOutInternal */)
                {
                    return FlowCollection.FirstOrDefault(p => p.AmountMissing != 0) == null;
                }

                return true;
            }
        }

        /// <summary>
        /// HeaderText is derived from FlowsCount and PriceTotalInclVAT, so a change to either also
        /// raises HeaderText. The nested call for HeaderText matches neither name and stops there.
        /// </summary>
        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "FlowsCount" || propertyName == "PriceTotalInclVAT")
            {
                OnPropertyChanged("HeaderText");
            }
        }

        /// <summary>
        /// Reacts to a pay-type change inside the loaded business conditions.
        /// </summary>
        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            base.OnChildChanged(e);

            if (e.ChildObject is DocBizCond && FieldManager.FieldHasValue(DocBizCondProperty)) //To prevent multiple OnIDPaymentChanged
            {
                if (e.PropertyChangedArgs != null && e.PropertyChangedArgs.PropertyName == "IDPayType")
                {
                    // Only an editable document with a positive internal total is recalculated.
                    if (!IsReadOnly && PriceTotalInclVATInternal > 0)
                    {
                        // The internal total is zeroed before BizDocReCalc runs, so the
                        // recalculation starts from 0; suppressUpdateDebt: false lets it update
                        // the debt as well.
                        PriceTotalInclVATInternal = 0;

                        ServiceProvider.GetService<IDocBizService>().BizDocReCalc(this, suppressUpdateDebt: false);
                    }
                }
            }
        }

        /// <summary>
        /// VATDate is readable only when the type's configuration enables it; all other properties
        /// follow the base rule.
        /// </summary>
        public override bool CanReadProperty(string propertyName)
        {
            if (propertyName == VATDateProperty.Name)
            {
                return IsVATDateEnabled;
            }

            return base.CanReadProperty(propertyName);
        }

        /// <summary>
        /// Only IDCustomerB2BPartner is given special treatment here.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "DiscountPriceTotalInclVATSTAFF":
                case "DiscountPriceTotalSTAFFRate":
                case "DiscountPriceTotalSTAFFIDDiscountReasonType":
                case "DiscountPriceTotalSTAFFNote":
                    return base.CanWriteProperty(propertyName);
                // Writable in every state, bypassing the base check, for example on a closed
                // document. All other names, including the staff-discount names listed, go to the
                // base.
                case "IDCustomerB2BPartner":
                    return true;
                default:
                    return base.CanWriteProperty(propertyName);
            }
        }

        /// <summary>
        /// Errors for the three date properties come from DocDateCollection, where those values and
        /// their rules live.
        /// </summary>
        protected override IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == "ValidityDate" || propertyName == "DeliveryDate" || propertyName == "PayDate")
            {
                return DocDateCollection.GetErrors(propertyName);
            }

            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// Decides whether a payment can be created.
        /// </summary>
        public bool CanCreatePayment()
        {
            // A closed document that already has a FlowForPayment always passes.
            if (IsClosed && (FlowForPayment != null))
            {
                return true;
            }

            // Otherwise it needs the current owner branch, payment-flow codes for its type, a
            // document that is neither deleted nor dirty, and at least one FlowForDebt row.
            if (IsCurrentOwnerBranch && HasFlowForDebtPaymentCollection && !IsDocDeleted && !IsDirty)
            {
                if (FlowForDebtPaymentCollection.Any(f => f is FlowForDebt))
                {
                    // 10010 and 10036 pay only after closing and while something is left to pay.
                    // Other types pay only before closing and with no missing amounts.
                    if (IDDocType == 10010 /* Invoice */ || IDDocType == 10036 /* OrderOutAdvance */)
                    {
                        return IsClosed && PaymentLeftPriceTotal > decimal.Zero;
                    }
                    else
                    {
                        return !IsClosed && HasNoMissingAmount;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// forceIsDirty lets a caller proceed with unsaved changes; otherwise the document must be
        /// saved and must have rows on the current branch.
        /// </summary>
        public bool CanCreateBasket(bool forceIsDirty = false)
        {
            if (!IsCurrentOwnerBranch)
            {
                return false;
            }
            
            if (FlowCollection.Count == 0)
            {
                return false;
            }

            if (IsDirty && !forceIsDirty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs the current owner branch, the offer flag from the table and rows.
        /// </summary>
        public bool CanCreateOffer(bool forceIsDirty = false)
        {
            if (!IsCurrentOwnerBranch)
            {
                return false;
            }

            if (!IsCreateOfferVisible)
            {
                return false;
            }

            if (FlowCollection.Count == 0)
            {
                return false;
            }

            // Except for 10012, the source must be closed. It must also be saved unless forced and
            // have no unfinished task.
            if (!IsClosed && IDDocType != 10012 /*OrderIn*/)
            {
                return false;
            }

            if (IsDirty && !forceIsDirty)
            {
                return false;
            }

            if (IDTask != int.MinValue && IDTaskState != 3)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Task variant: it needs no rows but does need an editable, valid document, and it has no
        /// forceIsDirty override.
        /// </summary>
        public bool CanCreateOrderOutInTask()
        {
            if (!IsCurrentOwnerBranch)
            {
                return false;
            }

            if (!IsCreateOrderOutVisible)
            {
                return false;
            }

            if (!IsClosed && IDDocType != 10012 /*OrderIn*/)
            {
                return false;
            }

            if (IsDirty)
            {
                return false;
            }

            if (IsReadOnly)
            {
                return false;
            }

            if (!IsValid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs the current owner branch, the order flag from the table and rows; except for
        /// 10012, the source must be closed and saved unless forced.
        /// </summary>
        public bool CanCreateOrderOut(bool forceIsDirty = false)
        {
            if (!IsCurrentOwnerBranch)
            {
                return false;
            }

            if (!IsCreateOrderOutVisible)
            {
                return false;
            }

            if (FlowCollection.Count == 0)
            {
                return false;
            }

            if (!IsClosed && IDDocType != 10012 /*OrderIn*/)
            {
                return false;
            }
            
            if (IsDirty && !forceIsDirty)
            {
                return false;
            }

            // Even though an open 10012 document passes the closed check, one with attribute
            // 10010200 or 10010250 never gives rise to another order here.
            if (IDDocType == 10012 /*OrderIn*/)
            {
                if (IDAttribute == 10010200 || IDAttribute == 10010250) //webshop rezervacia || OrderIn - VIN
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Only 10003 with the CreateOrderIn permission qualifies, and only when some non-gift row
        /// has a positive backorder amount.
        /// </summary>
        public bool CanCreateOrderIn()
        {
            if (IDDocType == 10003 /* OrderOut */ && CanExecuteMethod("CreateOrderIn"))
            {
                return FlowCollection.Any(f => f.AmountBackorder > decimal.Zero && !f.IsGiftItem);
            }

            return false;
        }


        /// <summary>
        /// Task variant of CanCancelDoc. suppressCurrentBranch lifts the branch check for 10003 and
        /// 10036, and a document belonging to idTask may be cancelled even while that task is in
        /// state 0. Unlike CanCancelDoc, type 10050 is not handled and returns false.
        /// </summary>
        public bool CanCancelDocInTask(int idTask, bool suppressCurrentBranch = false)
        {
            switch (IDDocType)
            {
                case 10003: //OutDirty
                case 10036:  //OrderOutAdvance
                    /* Check user can cancel */
                    if (CanExecuteMethod("CancelDoc"))
                    {
                        // && binds tighter than ||, so this reads: branch check suppressed, or
                        // current branch, or (attribute set and a blocked advance above zero).
                        if (suppressCurrentBranch /* WEB - all Branches */|| IsCurrentOwnerBranch ||
                            IDAttribute != int.MinValue && FlowForAdvanceBlockPriceTotalInclVAT > 0)
                        {
                            if (IsClosed)
                            {
                                // Closed documents pass when they have no task, belong to the
                                // given task, or their task is not in state 0.
                                return IDTask == int.MinValue || IDTask == idTask || IDTaskState != 0;
                            }
                        }
                    }
                    break;
                case 10010: //Invoice
                case 10011: //SimpleInvoice
                    if (CanExecuteMethod("CancelDoc"))
                    {
                        if (IsCurrentOwnerBranch)
                        {
                            if (IsClosed)
                            {
                                return ResolveInvoiceStornoMinDay() && FlowForAdvanceApplyPriceTotal == 0;// nemozne stornovat faktúru, ktorá apyovala zálohovú faktúru
                            }
                        }
                    }
                    break;
                case 10047: //Commission
                    if (CanExecuteMethod("CancelDoc"))
                    {
                        if (IsCurrentOwnerBranch)
                        {
                            if (IsClosed)
                            {
                                return true;
                            }
                        }
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Per-type cancel rules, each requiring the CancelDoc permission and a closed document.
        /// Any type not listed returns false.
        /// </summary>
        public bool CanCancelDoc()
        {
            switch (IDDocType)
            {
                case 10003: //OutDirty
                case 10036:  //OrderOutAdvance
                    /* Check user can cancel */
                    if (CanExecuteMethod("CancelDoc"))
                    {
                        // For 10003 and 10036 another branch may cancel when an attribute is set
                        // and a blocked advance is above zero; && binds tighter than ||.
                        if (IsCurrentOwnerBranch ||
                            IDAttribute != int.MinValue && FlowForAdvanceBlockPriceTotalInclVAT > 0)
                        {
                            if (IsClosed)
                            {
                                // A closed document is refused only while it is tied to a task in
                                // state 0.
                                return IDTask == int.MinValue || IDTaskState != 0;
                            }
                        }
                    }
                    break;
                case 10010: //Invoice
                case 10011: //SimpleInvoice
                    if (CanExecuteMethod("CancelDoc"))
                    {
                        if (IsCurrentOwnerBranch)
                        {
                            if (IsClosed)
                            {
                                return ResolveInvoiceStornoMinDay() && FlowForAdvanceApplyPriceTotal == 0;// nemozne stornovat faktúru, ktorá apyovala zálohovú faktúru
                            }
                        }
                    }
                    break;
                case 10047: //Commission
                case 10050:
                    if (CanExecuteMethod("CancelDoc"))
                    {
                        if (IsCurrentOwnerBranch)
                        {
                            if (IsClosed)
                            {
                                return true;
                            }
                        }
                    }
                    break;
            }

            return false;
        }


        /// <summary>
        /// Calls the base check directly, so the linked-task rule in CanDeleteDoc is skipped, but
        /// read-only documents are refused.
        /// </summary>
        public bool CanDeleteDocInTask()
        {
            if (IsReadOnly)
            {
                return false;
            }

            return base.CanDeleteDoc();
        }

        /// <summary>
        /// Set only during DeleteDocInTask so CanDeleteDoc ignores the linked task while DeleteDoc
        /// runs; not serialized.
        /// </summary>
        [NonSerialized]
        private bool _suppressCanDeleteBasket;

        /// <summary>
        /// Deletes while a task workflow still holds the document, by suppressing the task check of
        /// CanDeleteDoc for the duration of the call.
        /// </summary>
        public void DeleteDocInTask()
        {
            _suppressCanDeleteBasket = true;
            this.DeleteDoc();
            _suppressCanDeleteBasket = false;
        }


        /// <summary>
        /// A document whose single broken rule is the VAT reverse-charge info may still be deleted.
        /// </summary>
        public override bool IsDocDeletable
        {
            get
            {
                // Applies only when exactly one rule is broken and that rule belongs to
                // IsVATReverseChargeErrorInfo.
                if (!IsValid && BrokenRulesCollection.Count == 1)
                {
                    if (BrokenRulesCollection.FirstOrDefault(b => b.Property.Equals(IsVATReverseChargeErrorInfoProperty.Name)) != null)
                    {
                        // In that case state 0 allows deletion and any other state refuses it
                        // without consulting the base.
                        return ReadProperty(IDStateProperty) == 0 /*OK*/;

                    }
                }

                return base.IsDocDeletable;
            }
        }

        /// <summary>
        /// A document tied to a task not in state 3 cannot be deleted unless DeleteDocInTask is
        /// running; otherwise the base decides.
        /// </summary>
        public override bool CanDeleteDoc()
        {
            if (!_suppressCanDeleteBasket && IDTask != int.MinValue && IDTaskState != 3)
            {
                return false;
            }

            return base.CanDeleteDoc();
        }


        /// <summary>
        /// Types 10003, 10010, 10011 (the 10010 to 10011 range) and 10036 allow a credit note once
        /// closed, given the CreateCreditNote permission; all other types never do.
        /// </summary>
        public bool CanCreateCreditNote()
        {
            if (IDDocType == 10003 /*OrderOut*/ || (IDDocType >= 10010 && IDDocType <= 10011) /*Invoice & SimpleInvoice*/|| IDDocType == 10036 /*OrderOutAdvance*/)
            {
                /* Check user can create credit note */
                if (CanExecuteMethod("CreateCreditNote"))
                {
                    return IsClosed;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs the current owner branch, the dispatch flag (true only for 10003), rows, a closed
        /// document and no unsaved changes.
        /// </summary>
        public bool CanCreateDispOut()
        {
            if (!IsCurrentOwnerBranch)
            {
                return false;
            }

            if (!IsCreateDispOutVisible)
            {
                return false;
            }

            if (FlowCollection.Count == 0)
            {
                return false;
            }

            if (!IsClosed)
            {
                return false;
            }

            if (IsDirty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same conditions as CanCreateDispOut; both depend on IsCreateDispOutVisible.
        /// </summary>
        public bool CanCreateDispOutInternal()
        {
            if (!IsCurrentOwnerBranch)
            {
                return false;
            }

            if (!IsCreateDispOutVisible)
            {
                return false;
            }

            if (FlowCollection.Count == 0)
            {
                return false;
            }

            if (!IsClosed)
            {
                return false;
            }

            if (IsDirty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the CreateInvoice permission, branch, table flag and rows first; a 10036 document
        /// with anything left to pay is refused.
        /// </summary>
        public bool CanCreateInvoice(bool forceIsDirty = false)
        {
            if (!CanExecuteMethod("CreateInvoice"))
            {
                return false;
            }

            if (!IsCurrentOwnerBranch)
            {
                return false;
            }

            if (!IsCreateInvoiceVisible)
            {
                return false;
            }

            if (FlowCollection.Count == 0)
            {
                return false;
            }

            // An advance order with an amount still to pay cannot be invoiced.
            if (IDDocType == 10036 && PaymentLeftPriceTotal > 0)
            {
                return false;
            }

            // Open documents pass here only for 10012 and 10011.
            if (!IsClosed && IDDocType != 10012 /*OrderIn*/ && IDDocType != 10011 /*SimpleInvoice*/)
            {
                return false;
            }

            if (IsDirty && !forceIsDirty)
            {
                return false;
            }

            if (IDTask != int.MinValue && IDTaskState != 3)
            {
                return false;
            }

            // SimpleInvoice
            if (IDDocType == 10011)
            {
                // A 10011 document must still be open and have no payments, so it can become an
                // invoice only before closing and before any payment.
                if (IsClosed || FlowForPaymentPriceTotal > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of CanCreateInvoice without a permission check; branch, table flag, rows and the
        /// 10036 payment rule come first.
        /// </summary>
        public bool CanCreateSimpleInvoice(bool forceIsDirty = false)
        {
            if (!IsCurrentOwnerBranch)
            {
                return false;
            }

            if (!IsCreateSimpleInvoiceVisible)
            {
                return false;
            }

            if (FlowCollection.Count == 0)
            {
                return false;
            }

            // An advance order with an amount still to pay cannot be invoiced.
            if (IDDocType == 10036 && PaymentLeftPriceTotal > 0)
            {
                return false;
            }

            // Open documents pass here only for 10012 and 10010. A 10010 document must then be
            // open, unpaid and, in country 185, free of applied advances.
            if (!IsClosed && IDDocType != 10012 /*OrderIn*/&& IDDocType != 10010 /*Invoice*/)
            {
                return false;
            }

            if (IsDirty && !forceIsDirty)
            {
                return false;
            }

            if (IDTask != int.MinValue && IDTaskState != 3)
            {
                return false;
            }

            // OrderOut
            if (IDDocType == 10003)
            {
                //Cannot create SimpleInvoice while any advance is still blocked.
                if (IDCountry == 185 && FlowForAdvanceBlockPriceTotal != decimal.Zero)
                {
                    return false;
                }
            }

            // Invoice
            if (IDDocType == 10010)
            {
                if (IsClosed || FlowForPaymentPriceTotal > 0)
                {
                    return false;
                }


                //Cannot create SimpleInvoice while any advance is applied.
                if (IDCountry == 185 && FlowForAdvanceApplyPriceTotal != decimal.Zero)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Needs no unfinished task, the current branch, a type with advance summary enabled (10003
        /// or 10036 in the table) and at least one row.
        /// </summary>
        public bool CanCreateAdvance()
        {
            if (IDTask != int.MinValue && IDTaskState != 3)
            {
                return false;
            }

            return IsCurrentOwnerBranch && IsAdvanceSummaryEnabled && FlowCollection.Count > 0;
        }

        /// <summary>
        /// Only types with advance-apply enabled (10010 or 10011 in the table), on the current
        /// branch, open and with something left to pay.
        /// </summary>
        public bool CanApplyAdvance()
        {
            return IsCurrentOwnerBranch && !IsClosed && IsAdvanceApplySummaryEnabled
                        && PaymentLeftPriceTotal > decimal.Zero;
        }


        /// <summary>
        /// Cancelling applied advances needs a non-zero applied total excluding VAT, of either
        /// sign, on an open document of an advance-apply type.
        /// </summary>
        public bool CanCancelAdvanceApply()
        {
            return IsCurrentOwnerBranch && !IsClosed && IsAdvanceApplySummaryEnabled
                        && Math.Abs(FlowForAdvanceApplyPriceTotalExclVAT) > decimal.Zero;
        }


        public bool CanRefuseVATChange
        {
            get
            {
                return CanExecuteMethod("RefuseVATChange");
            }
        }

        /// <summary>
        /// Types 10003, 10010 and 10011 may import rows while open, on the current branch and with
        /// the ImportFlow permission; every other type never may.
        /// </summary>
        public bool CanImportFlow()
        {
            if (IDDocType == 10003 /* OrderOut */|| (IDDocType >= 10010 && IDDocType <= 10011) /*Invoice & SimpleInvoice*/)
            {
                /* Check user can import flow */
                return CanExecuteMethod("ImportFlow") && IsCurrentOwnerBranch && !IsClosed;
            }

            return false;
        }
    }
}
