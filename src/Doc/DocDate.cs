/*
 * Represents one typed date of a document, keyed by document id and date type. The type's name and
 * icon come from the date-type dial when the item is constructed and are excluded from insert and
 * update. IsObligatory and MaxDate are not fetched; the owner sets them afterwards. Three rules
 * guard Date: it must not fall after MaxDate, it must not be empty when obligatory, and for
 * VAT-related types it must lie within a monthly window. Saving either calls pDocDate_IUD per item
 * or, in the batch methods, leaves the database work to the owner and only resets the item's
 * state.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Runtime.Serialization;
using VECTON.Library.Properties;
using VELVITO.Library.Contact;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Business object for a single document date that supports change logging.
    /// </summary>
    [Serializable]
    public sealed class DocDate : BusinessBase<DocDate>, ILogChange
    {

        #region Property Info Definition
        static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
            // Written through LoadProperty, in contrast with the Date setter, which uses
            // SetProperty.
            internal set { LoadProperty(IDDocProperty, value); }
        }

        static IPropertyInfo<int> IDDateTypeProperty = RegisterProperty<int>(p => p.IDDateType);
        public int IDDateType
        {
            get { return ReadProperty(IDDateTypeProperty); }
        }

        /// <summary>
        /// Display-only values: the metadata excludes them from insert and update, and they are
        /// loaded in the constructor from the date-type dial.
        /// </summary>
        static IPropertyInfo<string> DateTypeNameProperty = RegisterProperty<string>(p => p.DateTypeName, new IPropertyMetadata[] { new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false) });
        public string DateTypeName
        {
            get { return ReadProperty(DateTypeNameProperty); }
        }

        static IPropertyInfo<string> DateTypeIconProperty = RegisterProperty<string>(p => p.DateTypeIcon, new IPropertyMetadata[] { new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false) });
        public string DateTypeIcon
        {
            get { return ReadProperty(DateTypeIconProperty); }
        }

        /// <summary>
        /// Changes to Date are tied to history logging by IDDoc and IDDateType, with the date type
        /// resolved through its dial.
        /// </summary>
        static IPropertyInfo<DateTime> DateProperty = RegisterProperty<DateTime>(p => p.Date, new IPropertyMetadata[] { new AvalancheX.Business.ObjectLogging.LogHistory("DOCDATE", IDDocProperty, (IDDateTypeProperty, "DocDateTypeX")) });
        public DateTime Date
        {
            get { return ReadProperty(DateProperty); }
            set { SetProperty(DateProperty, value); }
        }

        /// <summary>
        /// Ova informacija se povlaci kasnije, i neae se ucitati sa ostalim podacima kolekcije koja hoste da je povuce prilikom snimanja
        /// </summary>
        static IPropertyInfo<bool> IsObligatoryProperty = RegisterProperty<bool>(p => p.IsObligatory, new IPropertyMetadata[] { new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false) });
        public bool IsObligatory
        {
            get { return ReadProperty(IsObligatoryProperty); }
            internal set { LoadProperty(IsObligatoryProperty, value); }
        }

        /// <summary>
        /// Ova informacija se povlaci kasnije, i neae se ucitati sa ostalim podacima kolekcije koja hoste da je povuce prilikom snimanja
        /// </summary>
        static IPropertyInfo<DateTime> MaxDateProperty = RegisterProperty<DateTime>(p => p.MaxDate, new IPropertyMetadata[] { new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false) });
        public DateTime MaxDate
        {
            get { return ReadProperty(MaxDateProperty); }
            internal set { LoadProperty(MaxDateProperty, value); }
        }

        #region ILogChange
        public LogType LogType => LogType.BeforeSave | LogType.FullState;
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Stores the value through LoadProperty instead of SetProperty and raises the change
        /// notification itself.
        /// </summary>
        public void SetDate(DateTime value)
        {
            LoadProperty(DateProperty, value);
            OnPropertyChanged(DateProperty.Name);
        }
        #endregion

        #region Validation Rules
        
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(ValidateMaxDate, new RuleArgs(DateProperty));
            ValidationRules.AddRule(ValidateDateIsNotEmptyWhenObligatory, new RuleArgs(DateProperty));
            ValidationRules.AddRule(ValidateVATDate, new RuleArgs(DateProperty));
        }

        private static RuleResult ValidateDateIsNotEmptyWhenObligatory(object target, RuleArgs e)
        {
            Boolean result = true;
            DocDate item = target as DocDate;
            // DateTime.MinValue means "no date", so the rule fails only for an obligatory item
            // without a date.
            result = !(item.IsObligatory && item.Date == DateTime.MinValue);
            if (!result)
                return RuleResult.Failure(Resources.DocDate_ObligatoryErrorText);
            return result;
        }

        private static RuleResult ValidateMaxDate(object target, RuleArgs e)
        {
            Boolean result = true;
            DocDate item = target as DocDate;
            // The time part of Date is dropped first: 14:30 on the day equal to MaxDate still
            // passes, and any later day fails.
            result = item.Date.Date <= item.MaxDate;
            if (!result)
                return RuleResult.Failure(string.Format(Resources.DocDate_MaxDateErrorText, item.MaxDate));
            return result;
        }

        /// <summary>
        /// NonSerialized, so the flag does not survive serialization and returns to false.
        /// </summary>
        [NonSerialized]
        bool _suppressVATDateValidation = false;

        internal bool SuppressVATDateValidation { get => _suppressVATDateValidation; set => _suppressVATDateValidation = value; }

        private static RuleResult ValidateVATDate(object target, RuleArgs e)
        {
            Boolean result = true;
            DocDate item = target as DocDate;
            // The window check applies only when not suppressed, only to the VAT and
            // tax-correction date types, and only when a date is set. Empty dates are left to the
            // obligatory rule.
            if (!item.SuppressVATDateValidation)
            {
                if (item.IDDateType == (int)DocDateTypeXKeyEnum.DATE_OF_VAT || item.IDDateType == (int)DocDateTypeXKeyEnum.DATE_FOR_CORRECTION_OF_TAX)
                {
                    if (item.Date != DateTime.MinValue)
                    {
                        result = ValidateVATDate(item.Date, item.VATDateChangeMinDay);
                    }
                }
            }
            // The failure message includes the day threshold that was actually applied.
            if (!result)
                return RuleResult.Failure(string.Format(Resources.DocDate_VATDateErrorText, item.VATDateChangeMinDay));
            return result;
        }

        /// <summary>
        /// Takes the owning DocDateCollection's value when that value is set; otherwise, and when
        /// there is no such parent, it falls back to 10.
        /// </summary>
        private int VATDateChangeMinDay
        {
            get 
            {
                if (Parent is DocDateCollection parent)
                {
                    if (parent.VATDateChangeMinDay == int.MinValue)
                        return DocDate.VAT_DATE_CHANGE_MIN_DAY;
                    return parent.VATDateChangeMinDay;
                }
                return DocDate.VAT_DATE_CHANGE_MIN_DAY;
            }
        }

        public const int VAT_DATE_CHANGE_MIN_DAY = 10;

        /// <summary>
        /// Vraca VATDateChangeMinDay za odredjeni branch. Poziva se bez potrebe za otvaranjem menadzera domene, radi samo nad dialog kolekcijom
        /// </summary>
        internal static int GetVATDateChangeMinDay(int idBranch)
        {
            // Reads the branch's entry from its dial. A missing entry or an unset value gives the
            // default of 10.
            ContactBranchInfoEntry entry = ToolSupport.GetDial("ContactBranchInfoDialX").GetEntry("ID", idBranch) as ContactBranchInfoEntry;
            if (entry == null)
                return DocDate.VAT_DATE_CHANGE_MIN_DAY;
            if (entry.VATDateChangeMinDay == int.MinValue)
                return DocDate.VAT_DATE_CHANGE_MIN_DAY;
            return entry.VATDateChangeMinDay;
        }
        

        /// <summary>
        /// Computes the earliest allowed date: the first day of the current month, or of the
        /// previous month when today's day is at or below the threshold.
        /// </summary>
        internal static bool ValidateVATDate(DateTime date, int vatDateChangeMinDay)
        {
            DateTime controlMonth = DateTimeSupport.CESTToday;
            // Example with threshold 10: on the 7th, 7 ≤ 10, so the window starts on the 1st of
            // the previous month; on the 15th it starts on the 1st of the current month. An unset
            // threshold is replaced by 10.
            if (controlMonth.Day <= (vatDateChangeMinDay != int.MinValue ? vatDateChangeMinDay : VAT_DATE_CHANGE_MIN_DAY))
                controlMonth = controlMonth.AddMonths(-1);
            // Subtracting (Day − 1) days moves the date back to the first of its month, for
            // example the 23rd minus 22 days gives the 1st.
            controlMonth = controlMonth.AddDays(-1 * (controlMonth.Day - 1));
            return date >= controlMonth;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds an item from a fetched data row; Fetch marks it old because it already exists in
        /// storage.
        /// </summary>
        internal static DocDate Get(DataMap map)
        {
            return new DocDate(map);
        }

        internal static DocDate Get(int idDoc, int idDateType, DateTime date, Boolean isObligatory, DateTime maxDate)
        {
            return new DocDate(idDoc, idDateType, date, isObligatory, maxDate);
        }
        #endregion

        #region Constructors/State Serialization

        private DocDate(DataMap map) { Fetch(map); }

        private DocDate() { /* require use of factory methods */ }

        private DocDate(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Name and icon are copied from the date type's entry in the DocDateTypeX dial.
        /// </summary>
        private DocDate(int idDoc, int idDateType, DateTime date, Boolean isObligatory, DateTime maxDate)
           : this()
        {
            LoadProperty(IDDocProperty, idDoc);
            LoadProperty(IDDateTypeProperty, idDateType);
            DialEntry entry = ToolSupport.GetDial("DocDateTypeX").GetEntry("ID", idDateType) as DialEntry;
            LoadProperty(DateTypeNameProperty, entry.Name);
            LoadProperty(DateTypeIconProperty, entry.Icon);
            LoadProperty(DateProperty, date);
            LoadProperty(IsObligatoryProperty, isObligatory);
            LoadProperty(MaxDateProperty, maxDate);
            // An item created without a date is marked old, so only items created with a date stay
            // new.
            if (date == DateTime.MinValue)
                MarkOld();
        }
        #endregion

        #region Data Access

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Clean items are skipped. The stored procedure runs only when this object's own fields
        /// changed, and the item is marked old in every case that gets past the first check.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
                return;
            if (IsSelfDirty)
                base.Update("pDocDate_IUD");
            MarkOld();
        }

        /// <summary>
        /// The owner has already written the data, so only the state is reset here.
        /// </summary>
        internal void UpdateBatch()
        {
            MarkOld();
        }

        internal void DeleteSelf()
        {
            // Clean or never-saved items need no deletion call.
            if (!IsDirty || IsNew)
                return;
            IPersister persister = ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap(2)
            {
                { "IDDoc" , IDDoc },
                { "IDDateType", IDDateType }
            };
            // The same procedure used by Update is called with only the two key values.
            persister.Execute("pDocDate_IUD", map, -1, true);
            // Marked new again, so a later save would treat the item as an insert.
            MarkNew();
        }

        /// <summary>
        /// Batch counterpart of DeleteSelf: the deletion was done elsewhere, so only the state
        /// changes.
        /// </summary>
        internal void DeleteSelfBatch()
        {
            MarkNew();
        }
        #endregion

    }
}
