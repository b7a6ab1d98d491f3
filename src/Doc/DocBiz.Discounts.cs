/*
 * Exposes four document-level discounts (STAFF, ADDCOSTS, PARTNER, PAYMENT) as bindable
 * properties. Each reads and writes one entry in DocPriceCollection, found by a fixed string key,
 * which holds a rate, an incl-VAT amount, an excl-VAT amount and a note. Getters fall back to 0 or
 * string.Empty while no entry exists. Internal setters update an existing entry only when the
 * value differs, create a missing entry lazily, and raise OnPropertyChanged for every property
 * name whose shown value may depend on the change. Several public wrappers first call
 * CanWriteProperty, capture the old value, delegate to the Internal setter and then, if the value
 * changed, ask the IDocBizService from ServiceProvider to react. Setting an Internal property
 * directly changes the stored figure and notifies bindings without any service call.
 */
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Services;
using System.Linq.Expressions;

namespace VELVITO.Library.Doc
{
    public abstract partial class DocBiz<T, C, B> : DocEdit, IDocBiz
        where T : FlowItemCollection<T, C>
        where C : FlowItem<C>
        where B : DocBizCond
    {
        #region IDocPrices

        #region STAFF
        /// <summary>
        /// Reads and writes the DiscountRate of the DiscountPriceTotalSTAFF entry directly; unlike
        /// the incl/excl-VAT wrappers below, nothing here calls CanWriteProperty or IDocBizService.
        /// </summary>
        public decimal DiscountPriceTotalSTAFFRateInternal {
            get {

                // Default when no STAFF entry exists, so a document without a staff discount reads
                // as a rate of 0.
                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate;
                }

                return val;
            }
            // The setter has two paths: an existing entry is updated in place, and a missing entry
            // is created only for a rate that is neither 0 nor decimal.MinValue.
            set {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF")
                        )
                {
                    // This equality guard keeps repeated assignments of the same rate from raising
                    // any change notifications.
                    if (this.DocPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate = value;

                        // The rate, both VAT amounts, the note, the reason type and the SUM totals
                        // are all notified, because bound views may show figures derived from this
                        // entry; the strings must match the names bindings listen to, or those
                        // views will not refresh.
                        OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalExclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");

                    }
                }
                else
                {
                    // Both 0 and decimal.MinValue count as no discount here: setting 0 on a
                    // document without the entry leaves the collection untouched, and the getter
                    // keeps returning 0. Setting 0 while the entry exists takes the branch above
                    // instead, which stores 0 and keeps the entry.
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // Creates the entry with 0 and decimal.MinValue in the argument positions
                        // that the VAT setters below fill with their value, then stores the rate
                        // in a second step; for example, value 5 yields a new entry whose
                        // DiscountRate reads back as 5.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalSTAFF", 0, decimal.MinValue);
                        // Looks the entry up by key again rather than using AddNew's return value,
                        // so the new entry must be findable by that key at once.
                        this.DocPriceCollection["DiscountPriceTotalSTAFF"].DiscountRate = value;

                        OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalExclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        /// <summary>
        /// Public incl-VAT STAFF discount amount; the getter is a plain pass-through to the
        /// Internal property.
        /// </summary>
        public decimal DiscountPriceTotalInclVATSTAFF
        {
            get { return this.DiscountPriceTotalInclVATSTAFFInternal; }
            set
            {
                // Write access is checked before the stored value is read or changed.
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name, true);
                // The old value is captured before assignment, so the test below compares the
                // previous stored figure with the requested one.
                var oldValue = this.DiscountPriceTotalInclVATSTAFFInternal;

                this.DiscountPriceTotalInclVATSTAFFInternal = value;

                // The service runs only after the entry has been updated, so it sees the new
                // amount. Assigning the same value, or 0 while no entry exists, skips it.
                // decimal.MinValue with no entry differs from the 0 the getter returns, so the
                // service is still called even though nothing was stored.
                if (oldValue != value)
                {
                    // The service is resolved from ServiceProvider on each change and receives the
                    // whole document.
                    ServiceProvider.GetService<IDocBizService>().DiscountSTAFFChanged(this);
                }
            }
        }
        /// <summary>
        /// Holds the STAFF discount amount including VAT; being public, it can also be set without
        /// the wrapper's access check and service call.
        /// </summary>
        public decimal DiscountPriceTotalInclVATSTAFFInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalSTAFF"].ValueInclVAT;
                }

                return val;
            }
            // Same two-path pattern as the rate setter, applied to ValueInclVAT.
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalSTAFF"].ValueInclVAT != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalSTAFF"].ValueInclVAT = value;

                        // The rate, note, reason type and SUM totals are notified along with the
                        // amount, since views derived from the same entry may change when the
                        // amount does.
                        OnPropertyChanged("DiscountPriceTotalInclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
                else
                {
                    // As with the rate, 0 and decimal.MinValue create no entry when none exists.
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // A new entry gets the value as AddNew's second argument and
                        // decimal.MinValue as the third; for example, 50 here calls AddNew with
                        // the STAFF key, 50 and decimal.MinValue. The excl-VAT setter uses the
                        // mirrored order.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalSTAFF", value, decimal.MinValue);

                        OnPropertyChanged("DiscountPriceTotalInclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        /// <summary>
        /// Excl-VAT counterpart of DiscountPriceTotalInclVATSTAFF; it reports changes to the same
        /// DiscountSTAFFChanged service method.
        /// </summary>
        public decimal DiscountPriceTotalExclVATSTAFF
        {
            get { return this.DiscountPriceTotalExclVATSTAFFInternal; }
            set
            {
                var oldValue = this.DiscountPriceTotalExclVATSTAFFInternal;

                this.DiscountPriceTotalExclVATSTAFFInternal = value;

                // Same change test as the incl-VAT wrapper: with old 0 and new 20, the service is
                // called once, after the entry holds 20.
                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().DiscountSTAFFChanged(this);
                }
            }
        }

        /// <summary>
        /// Holds the STAFF discount amount excluding VAT, read from ValueExclVAT of the same entry
        /// as the incl-VAT amount and the rate.
        /// </summary>
        public decimal DiscountPriceTotalExclVATSTAFFInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalSTAFF"].ValueExclVAT;
                }

                return val;
            }
            // Mirrors the incl-VAT setter but writes ValueExclVAT and raises the excl-VAT name
            // instead of the incl-VAT one.
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalSTAFF"].ValueExclVAT != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalSTAFF"].ValueExclVAT = value;

                        OnPropertyChanged("DiscountPriceTotalExclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
                else
                {
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // Mirrored AddNew order: the value goes to the third argument and
                        // decimal.MinValue to the second.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalSTAFF", decimal.MinValue, value);

                        OnPropertyChanged("DiscountPriceTotalExclVATSTAFF");
                        OnPropertyChanged("DiscountPriceTotalSTAFFRate");
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        /// <summary>
        /// Public STAFF discount note: it checks write access and then stores through the Internal
        /// setter; no service call follows a note change.
        /// </summary>
        public string DiscountPriceTotalSTAFFNote
        {
            get { return this.DiscountPriceTotalSTAFFNoteInternal; }
            set
            {
                CanWriteProperty(DiscountPriceTotalSTAFFNoteProperty.Name, true);

                this.DiscountPriceTotalSTAFFNoteInternal = value;
            }
        }
        /// <summary>
        /// Holds the free-text note of the STAFF discount entry.
        /// </summary>
        public string DiscountPriceTotalSTAFFNoteInternal
        {
            get
            {

                // An empty string is returned only when no STAFF entry exists; with an entry, the
                // getter returns whatever DiscountNote holds.
                string val = string.Empty;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalSTAFF"].DiscountNote;
                }

                return val;
            }
            // Unlike the numeric setters, this one has no 0 or decimal.MinValue filter, so any
            // note value can create the entry.
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalSTAFF")
                        )
                {
                    // Only a different note is written and notified; the same text again raises
                    // nothing.
                    if (this.DocPriceCollection["DiscountPriceTotalSTAFF"].DiscountNote != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalSTAFF"].DiscountNote = value;

                        // Only the note and reason type are notified, because a note change leaves
                        // the amounts and rate untouched.
                        OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                        OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                    }
                }
                else
                {
                    // A missing entry is created even for an empty note: AddNew gets
                    // decimal.MinValue for both amounts, and the entry it returns receives the
                    // note directly.
                    this.DocPriceCollection.AddNew("DiscountPriceTotalSTAFF", decimal.MinValue, decimal.MinValue).DiscountNote = value;

                    OnPropertyChanged("DiscountPriceTotalSTAFFNote");
                    OnPropertyChanged("DiscountPriceTotalSTAFFIDDiscountReasonType");
                }
            }
        }
        #endregion

        #region ADD COSTS
        /// <summary>
        /// Public ADDCOSTS rate; unlike STAFF, rate changes here go to the rate-specific
        /// DiscountPriceTotalADDCOSTSRateChanged service method.
        /// </summary>
        public decimal DiscountPriceTotalADDCOSTSRate
        {
            get
            {
                return this.DiscountPriceTotalADDCOSTSRateInternal;
            }
            set
            {
                // Access is checked under the name of DiscountPriceTotalInclVATSTAFFProperty, as
                // in the other wrappers of the ADDCOSTS, PARTNER and PAYMENT regions, so the write
                // rule for that property governs these setters too.
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name, true);
                var oldValue = this.DiscountPriceTotalADDCOSTSRateInternal;

                this.DiscountPriceTotalADDCOSTSRateInternal = value;

                // The service is skipped when the rate is unchanged; for example, setting 3 twice
                // calls it only once.
                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().DiscountPriceTotalADDCOSTSRateChanged(this);
                }
            }

        }
        /// <summary>
        /// Holds the DiscountRate of the DiscountPriceTotalADDCOSTS entry, or 0 when that entry
        /// does not exist.
        /// </summary>
        public decimal DiscountPriceTotalADDCOSTSRateInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].DiscountRate;
                }

                return val;
            }
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS")
                        )
                {
                    // Writes and notifies only when the rate actually differs from the stored one.
                    if (this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].DiscountRate != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].DiscountRate = value;

                        // ADDCOSTS notifications cover only its own rate, amounts and note,
                        // without the SUM names that the STAFF, PARTNER and PAYMENT setters raise.
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalExclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");

                    }
                }
                else
                {
                    // Rates of 0 or decimal.MinValue never create the ADDCOSTS entry; for example,
                    // 0 on a document without it changes nothing.
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // Created with 0 and decimal.MinValue as amounts, then the rate is set by
                        // looking the entry up again by key.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalADDCOSTS", 0, decimal.MinValue);
                        this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].DiscountRate = value;

                        OnPropertyChanged("DiscountPriceTotalADDCOSTSRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalExclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");
                    }
                }
            }
        }

        /// <summary>
        /// Public incl-VAT ADDCOSTS amount; both VAT wrappers report to DiscountADDCOSTSChanged,
        /// while the rate reports to its own method.
        /// </summary>
        public decimal DiscountPriceTotalInclVATADDCOSTS
        {
            get { return this.DiscountPriceTotalInclVATADDCOSTSInternal; }
            set
            {
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name, true);
                var oldValue = this.DiscountPriceTotalInclVATADDCOSTSInternal;

                this.DiscountPriceTotalInclVATADDCOSTSInternal = value;

                if (oldValue != value)
                {
                    // Runs only after the Internal setter has stored the new amount, so the
                    // service reads the updated entry.
                    ServiceProvider.GetService<IDocBizService>().DiscountADDCOSTSChanged(this);
                }
            }
        }
        /// <summary>
        /// Holds ValueInclVAT of the ADDCOSTS entry, 0 when absent.
        /// </summary>
        public decimal DiscountPriceTotalInclVATADDCOSTSInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].ValueInclVAT;
                }

                return val;
            }
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].ValueInclVAT != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].ValueInclVAT = value;

                        // The rate and note are notified with the amount, since they come from the
                        // same entry.
                        OnPropertyChanged("DiscountPriceTotalInclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSRate");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");
                    }
                }
                else
                {
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // New entry: the amount in the second argument and decimal.MinValue in the
                        // third, matching the STAFF incl-VAT setter.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalADDCOSTS", value, decimal.MinValue);

                        OnPropertyChanged("DiscountPriceTotalInclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSRate");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");
                    }
                }
            }
        }

        /// <summary>
        /// Excl-VAT ADDCOSTS amount; its changes go to the same DiscountADDCOSTSChanged method as
        /// the incl-VAT amount.
        /// </summary>
        public decimal DiscountPriceTotalExclVATADDCOSTS
        {
            get { return this.DiscountPriceTotalExclVATADDCOSTSInternal; }
            set
            {
                var oldValue = this.DiscountPriceTotalExclVATADDCOSTSInternal;

                this.DiscountPriceTotalExclVATADDCOSTSInternal = value;

                if (oldValue != value)
                {
                    // Reached only when the stored excl-VAT amount actually changed, measured
                    // against the value read before assignment.
                    ServiceProvider.GetService<IDocBizService>().DiscountADDCOSTSChanged(this);
                }
            }
        }
        /// <summary>
        /// Holds ValueExclVAT of the ADDCOSTS entry, 0 when absent.
        /// </summary>
        public decimal DiscountPriceTotalExclVATADDCOSTSInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].ValueExclVAT;
                }

                return val;
            }
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].ValueExclVAT != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].ValueExclVAT = value;

                        OnPropertyChanged("DiscountPriceTotalExclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSRate");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");
                    }
                }
                else
                {
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // Mirrored order again: decimal.MinValue second, the value third.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalADDCOSTS", decimal.MinValue, value);

                        OnPropertyChanged("DiscountPriceTotalExclVATADDCOSTS");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSRate");
                        OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the STAFF note, this note has no Internal counterpart: its getter and setter work
        /// on the collection themselves, and the setter checks write access before writing.
        /// </summary>
        public string DiscountPriceTotalADDCOSTSNote
        {
            get
            {

                // An empty string is returned only while no ADDCOSTS entry exists.
                string val = string.Empty;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].DiscountNote;
                }

                return val;
            }
            set
            {
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name, true);

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalADDCOSTS")
                        )
                {
                    // A repeated note raises no notification.
                    if (this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].DiscountNote != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalADDCOSTS"].DiscountNote = value;

                        OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");
                    }
                }
                else
                {
                    // Any note, including an empty one, creates the entry with decimal.MinValue
                    // for both amounts and stores the note on the entry AddNew returns.
                    this.DocPriceCollection.AddNew("DiscountPriceTotalADDCOSTS", decimal.MinValue, decimal.MinValue).DiscountNote = value;

                    OnPropertyChanged("DiscountPriceTotalADDCOSTSNote");
                }
            }
        }

        #endregion

        #region PARTNER
        /// <summary>
        /// Public PARTNER rate; a changed rate is reported to DiscountPriceTotalPARTNERRateChanged
        /// after it has been stored.
        /// </summary>
        public decimal DiscountPriceTotalPARTNERRate
        {
            get
            {
                return this.DiscountPriceTotalPARTNERRateInternal;
            }
            set
            {
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name, true);
                var oldValue = this.DiscountPriceTotalPARTNERRateInternal;

                this.DiscountPriceTotalPARTNERRateInternal = value;

                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().DiscountPriceTotalPARTNERRateChanged(this);
                }
            }

        }
        /// <summary>
        /// Holds the DiscountRate of the DiscountPriceTotalPARTNER entry, 0 when absent.
        /// </summary>
        public decimal DiscountPriceTotalPARTNERRateInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalPARTNER"].DiscountRate;
                }

                return val;
            }
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalPARTNER"].DiscountRate != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalPARTNER"].DiscountRate = value;

                        // PARTNER raises the SUM names like STAFF but no note names, as this
                        // region has no note property.
                        OnPropertyChanged("DiscountPriceTotalPARTNERRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalExclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");

                    }
                }
                else
                {
                    // A rate of 0 or decimal.MinValue creates no entry when the PARTNER entry is
                    // missing.
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // Created with 0 and decimal.MinValue as amounts before the rate is set by
                        // a second lookup by key.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalPARTNER", 0, decimal.MinValue);
                        this.DocPriceCollection["DiscountPriceTotalPARTNER"].DiscountRate = value;

                        OnPropertyChanged("DiscountPriceTotalPARTNERRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalExclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        /// <summary>
        /// Public incl-VAT PARTNER amount: it checks write access and stores the value, but no
        /// service method follows, even when the amount changes.
        /// </summary>
        public decimal DiscountPriceTotalInclVATPARTNER
        {
            get { return this.DiscountPriceTotalInclVATPARTNERInternal; }
            set
            {
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name, true);

                this.DiscountPriceTotalInclVATPARTNERInternal = value;
            }
        }
        /// <summary>
        /// Holds ValueInclVAT of the PARTNER entry, 0 when absent.
        /// </summary>
        public decimal DiscountPriceTotalInclVATPARTNERInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalPARTNER"].ValueInclVAT;
                }

                return val;
            }
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalPARTNER"].ValueInclVAT != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalPARTNER"].ValueInclVAT = value;

                        // The rate and SUM totals are notified with the amount because they are
                        // read from, or may depend on, the same entry.
                        OnPropertyChanged("DiscountPriceTotalInclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalPARTNERRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
                else
                {
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // New entry: the amount second and decimal.MinValue third.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalPARTNER", value, decimal.MinValue);

                        OnPropertyChanged("DiscountPriceTotalInclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalPARTNERRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        /// <summary>
        /// Excl-VAT PARTNER amount; the setter passes the value straight to the Internal setter,
        /// which raises all the notifications.
        /// </summary>
        public decimal DiscountPriceTotalExclVATPARTNER
        {
            get { return this.DiscountPriceTotalExclVATPARTNERInternal; }
            set
            {

                this.DiscountPriceTotalExclVATPARTNERInternal = value;

            }
        }
        /// <summary>
        /// Holds ValueExclVAT of the PARTNER entry, 0 when absent.
        /// </summary>
        public decimal DiscountPriceTotalExclVATPARTNERInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalPARTNER"].ValueExclVAT;
                }

                return val;
            }
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPARTNER")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalPARTNER"].ValueExclVAT != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalPARTNER"].ValueExclVAT = value;

                        OnPropertyChanged("DiscountPriceTotalExclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalPARTNERRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
                else
                {
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // Mirrored AddNew order: decimal.MinValue second, the value third.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalPARTNER", decimal.MinValue, value);

                        OnPropertyChanged("DiscountPriceTotalExclVATPARTNER");
                        OnPropertyChanged("DiscountPriceTotalPARTNERRate");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }
        #endregion



        #region PAYMENT
        /// <summary>
        /// The PAYMENT region has only the rate pair; changes go to
        /// DiscountPriceTotalPAYMENTRateChanged once the new rate is stored.
        /// </summary>
        public decimal DiscountPriceTotalPAYMENTRate
        {
            get
            {
                return this.DiscountPriceTotalPAYMENTRateInternal;
            }
            set
            {
                CanWriteProperty(DiscountPriceTotalInclVATSTAFFProperty.Name, true);
                var oldValue = this.DiscountPriceTotalPAYMENTRateInternal;

                this.DiscountPriceTotalPAYMENTRateInternal = value;

                // Equal old and new rates skip the service; so does 0 while no PAYMENT entry
                // exists, because the getter already returns 0.
                if (oldValue != value)
                {
                    ServiceProvider.GetService<IDocBizService>().DiscountPriceTotalPAYMENTRateChanged(this);
                }
            }

        }

        /// <summary>
        /// Holds the DiscountRate of the DiscountPriceTotalPAYMENT entry, 0 when absent.
        /// </summary>
        public decimal DiscountPriceTotalPAYMENTRateInternal
        {
            get
            {

                decimal val = 0;

                if (this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT"))
                {
                    val = this.DocPriceCollection["DiscountPriceTotalPAYMENT"].DiscountRate;
                }

                return val;
            }
            set
            {

                if (
                        this.DocPriceCollection.DocPriceExists("DiscountPriceTotalPAYMENT")
                        )
                {
                    if (this.DocPriceCollection["DiscountPriceTotalPAYMENT"].DiscountRate != value)
                    {
                        this.DocPriceCollection["DiscountPriceTotalPAYMENT"].DiscountRate = value;

                        // The incl-VAT and excl-VAT PAYMENT names are raised even though this
                        // region defines no such properties, together with the SUM totals.
                        OnPropertyChanged("DiscountPriceTotalPAYMENTRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalExclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");


                    }
                }
                else
                {
                    if (
                        value != decimal.MinValue && value != 0
                        )
                    {
                        // Created with 0 and decimal.MinValue as amounts; the rate is then written
                        // through a second lookup by key, as in the other rate setters.
                        this.DocPriceCollection.AddNew("DiscountPriceTotalPAYMENT", 0, decimal.MinValue);
                        this.DocPriceCollection["DiscountPriceTotalPAYMENT"].DiscountRate = value;

                        OnPropertyChanged("DiscountPriceTotalPAYMENTRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalExclVATPAYMENT");
                        OnPropertyChanged("DiscountPriceTotalSUMRate");
                        OnPropertyChanged("DiscountPriceTotalInclVATSUM");
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
