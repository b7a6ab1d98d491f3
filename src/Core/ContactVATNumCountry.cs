/*
 * Holds one contact's VAT number for one country, together with its verification state, as an item
 * of ContactVATNumCountryCollection. An item is built by New with defaults and no contact yet, by
 * Get with a contact and country through a stored procedure, or by Get(DataMap) when the
 * collection reads its rows. Mode is never persisted. It is None after Create or a DataMap fetch,
 * and FillForVerify later switches it to VIES or User using data from a ContactCompany. Mode
 * decides which rules bite: in VIES mode Result is required and editing VATNum clears it. Update
 * writes through "pContactVATNumCountry_IU" and reloads the validity dates the procedure hands
 * back.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;

using VECTON.Library.Common;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// ContactVATNumCountry (editable child object).<br/>
	/// </summary>
	/// <remarks>
	/// This class is an item of <see cref="ContactVATNumCountryCollection"/> collection.
	/// </remarks>
	[Serializable]
	[RunLocal(DataPortalOperation.Create)]
	public sealed class ContactVATNumCountry : BusinessBase<ContactVATNumCountry>
	{
        /// <summary>
        /// Selects how the item is being verified; ResultRequired, the VATNum setter, FillForVerify
        /// and CanVATNumVerifyVIES each branch on it.
        /// </summary>
        public enum VerifyMode
        {
            None = 0,
            VIES = 1,
            User = 2
        }

        #region Business Properties

        /// <summary>
        /// Maintains metadata about <see cref="IDContact"/> property.
        /// </summary>
        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        /// <summary>
        /// Gets the IDContact.
        /// </summary>
        /// <value>The IDContact.</value>
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
            // The setter is internal; in the code shown, the collection assigns it from its
            // IDContact setter and from AddNew.
            internal set { SetProperty(IDContactProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="IDCountry"/> property.
        /// </summary>
        private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
        /// <summary>
        /// Gets or sets the IDCountry.
        /// </summary>
        /// <value>The IDCountry.</value>
        public int IDCountry
        {
            get { return ReadProperty(IDCountryProperty); }
            // Unlike the other setters this uses LoadProperty, and it only acts on a real change;
            // for an item that is not IsNew it also raises SaveToHistory, while a new item changes
            // country without that flag.
            internal set
            {
                if (ReadProperty(IDCountryProperty) != value)
                {
                    LoadProperty(IDCountryProperty, value);
                    if (!IsNew)
                        SaveToHistory = true;
                }
            }
        }

        public string CountryCode
        {
            get
            {
                // Looks up the entry with this IDCountry in the "CountryX" dial container and
                // returns its Code; GetXml writes this value as the CountryCode attribute.
                return GetContainerDial("CountryX").GetEntry("ID", IDCountry).Code;
            }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ValidTill"/> property.
        /// </summary>
        private static IPropertyInfo<DateTime> ValidTillProperty = RegisterProperty<DateTime>(p => p.ValidTill, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Gets the Valid Till.
        /// </summary>
        /// <value>The Valid Till.</value>
        public DateTime ValidTill
        {
            // Read-only, with Insert(false) and Update(false) metadata; LoadDefault sets it, and
            // Update passes it explicitly in a DataMap and reloads it afterwards.
            get { return ReadProperty(ValidTillProperty); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ValidFrom"/> property.
        /// </summary>
        private static IPropertyInfo<DateTime> ValidFromProperty = RegisterProperty<DateTime>(p => p.ValidFrom, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Gets the Valid From.
        /// </summary>
        /// <value>The Valid From.</value>
        public DateTime ValidFrom
        {
            // Same handling as ValidTill: read-only, set by LoadDefault, and round-tripped through
            // the DataMap in Update.
            get { return ReadProperty(ValidFromProperty); }
        }

		/// <summary>
		/// Maintains metadata about <see cref="VATNum"/> property.
		/// </summary>
		private static IPropertyInfo<string> VATNumProperty = RegisterProperty<string>(p => p.VATNum, VECTON.Library.Properties.Resources.ContactCompany_NumVATSK);
        /// <summary>
        /// Gets or sets the VAT Num.
        /// </summary>
        /// <value>The VAT Num.</value>
        public string VATNum
		{
			get { return ReadProperty(VATNumProperty); }
			set
            {
                // Skipping an unchanged value avoids clearing Result when the same number is
                // assigned again.
                if (VATNum != value)
                {
                    SetProperty(VATNumProperty, value);
                    // In VIES mode a new number invalidates the previous check, so Result is
                    // emptied and ResultRequired fails until a fresh result is stored; for
                    // example, editing the number after a successful check leaves the item invalid
                    // until the check is redone.
                    if (Mode == VerifyMode.VIES)
                        Result = string.Empty;
                }
            }
        }

		/// <summary>
		/// Maintains metadata about <see cref="VATNumVerified"/> property.
		/// </summary>
		private static IPropertyInfo<string> VATNumVerifiedProperty = RegisterProperty<string>(p => p.VATNumVerified, VECTON.Library.Properties.Resources.ContactCompany_NumVATSK);
        /// <summary>
        /// Gets or sets the VAT Num Verified.
        /// </summary>
        /// <value>The VAT Num Verified.</value>
        public string VATNumVerified
		{
			get { return ReadProperty(VATNumVerifiedProperty); }
			// Holds the number that was accepted as verified; GetXml writes it as VATNumReg, not
			// VATNum.
			set { SetProperty(VATNumVerifiedProperty, value); }
        }

		/// <summary>
		/// Maintains metadata about <see cref="IsVerified"/> property.
		/// </summary>
		private static IPropertyInfo<bool> IsVerifiedProperty = RegisterProperty<bool>(p => p.IsVerified, VECTON.Library.Properties.Resources.ContactVATNumCountry_IsVerified);
        /// <summary>
        /// Gets or sets the Is Verified.
        /// </summary>
        /// <value>The Is Verified.</value>
        public bool IsVerified
        {
            get { return ReadProperty(IsVerifiedProperty); }
            // A dependent of Note in AddBusinessRules, so toggling it re-runs NoteRequired.
            set { SetProperty(IsVerifiedProperty, value); }
        }

        public string IsVerifiedIconID
        {
            get
            {
                // Chooses between two fixed icon ids by IsVerified alone.
                return IsVerified ? "ID:5121" : "ID:5120";
            }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Result"/> property.
        /// </summary>
        private static IPropertyInfo<string> ResultProperty = RegisterProperty<string>(p => p.Result);
        /// <summary>
        /// Gets or sets the Result.
        /// </summary>
        /// <value>The Result.</value>
        public string Result
        {
            get { return ReadProperty(ResultProperty); }
            set
            {
                SetProperty(ResultProperty, value);
                // ResultDescr is derived from Result and has no backing property, so its change
                // notification must be raised by hand here.
                OnPropertyChanged(nameof(ResultDescr));
            }
        }

        public string ResultDescr
        {
            get
            {
                // Maps exactly three result codes to resource messages; any other value, including
                // null or empty, yields an empty string.
                switch (Result)
                {
                    case "NE":
                        return VECTON.Library.Properties.Resources.ContactVATNumCountry_Result_OK;
                    case "NENALEZEN":
                        return VECTON.Library.Properties.Resources.ContactVATNumCountry_Result_NotFound;
                    case "ANO":
                        return VECTON.Library.Properties.Resources.ContactVATNumCountry_Result_Unreliable;
                    default:
                        return string.Empty; 
                }
            }
        }

        /// <summary>
        /// Maintains metadata about <see cref="LastCheckTime"/> property.
        /// </summary>
        private static IPropertyInfo<DateTime> LastCheckTimeProperty = RegisterProperty<DateTime>(p => p.LastCheckTime);
        /// <summary>
        /// Gets or sets the Last Check Time.
        /// </summary>
        /// <value>The Last Check Time.</value>
        public DateTime LastCheckTime
        {
            get { return ReadProperty(LastCheckTimeProperty); }
            set { SetProperty(LastCheckTimeProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="IDState"/> property.
        /// </summary>
        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Gets or sets the IDState.
        /// </summary>
        /// <value>The IDState.</value>
        public int IDState
        {
            get { return ReadProperty(IDStateProperty); }
            set { SetProperty(IDStateProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="IDUser"/> property.
        /// </summary>
        private static IPropertyInfo<int> IDUserProperty = RegisterProperty<int>(p => p.IDUser);
        /// <summary>
        /// Gets or sets the User.
        /// </summary>
        /// <value>The User.</value>
        public int IDUser
        {
            get { return ReadProperty(IDUserProperty); }
            set
            {
                // NoteRequired only applies once this differs from int.MinValue; FillForVerify
                // fills it with the current user in User mode.
                SetProperty(IDUserProperty, value);
            }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Note"/> property.
        /// </summary>
        private static IPropertyInfo<string> NoteProperty = RegisterProperty<string>(p => p.Note, VECTON.Library.Properties.Resources.ContactVATNumCountry_Note);
        /// <summary>
        /// Gets or sets the Note.
        /// </summary>
        /// <value>The Note.</value>
        public string Note
        {
            get { return ReadProperty(NoteProperty); }
            set { SetProperty(NoteProperty, value); }
        }
        public void LoadNote(string note)
        {
            // Assigns Note through LoadProperty instead of the Note setter's SetProperty.
            LoadProperty(NoteProperty, note);
        }

        /// <summary>
        /// Maintains metadata about <see cref="IsUnreliable"/> property.
        /// </summary>
        private static IPropertyInfo<bool> IsUnreliableProperty = RegisterProperty<bool>(p => p.IsUnreliable, VECTON.Library.Properties.Resources.ContactVATNumCountry_IsUnreliable);
        /// <summary>
        /// Gets or sets the Is Unreliable.
        /// </summary>
        /// <value>The Is Unreliable.</value>
        public bool IsUnreliable
        {
            get { return ReadProperty(IsUnreliableProperty); }
            set { SetProperty(IsUnreliableProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="SaveToHistory"/> property.
        /// </summary>
        private static IPropertyInfo<bool> SaveToHistoryProperty = RegisterProperty<bool>(p => p.SaveToHistory);
        /// <summary>
        /// Gets or sets the Save To History.
        /// </summary>
        /// <value>The Save To History.</value>
        public bool SaveToHistory
        {
            get { return ReadProperty(SaveToHistoryProperty); }
            set { SetProperty(SaveToHistoryProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Mode"/> property.
        /// </summary>
        private static IPropertyInfo<VerifyMode> ModeProperty = RegisterProperty<VerifyMode>(p => p.Mode, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Gets the Mode.
        /// </summary>
        /// <value>The Mode.</value>
        public VerifyMode Mode
        {
            // No setter exists. Only FillForVerify, LoadDefault and Fetch(DataMap) load it, and
            // its metadata turns off fetch, insert and update.
            get { return ReadProperty(ModeProperty); }
        }

        public bool VIESMode
        {
            get
            {
                return Mode == VerifyMode.VIES;
            }
        }

        public bool UserMode
        {
            get
            {
                return Mode == VerifyMode.User;
            }
        }

        #endregion

        #region Common

        /// <summary>
        /// Takes over another item's number and, only when that number is non-empty, its
        /// verification data. With an empty number it clears the two flags but leaves Result, Note
        /// and the other fields as they were. VATNum is assigned first, so the Result that its
        /// setter may clear in VIES mode is overwritten afterwards by the copied one.
        /// </summary>
        public void CopyUserVerify(ContactVATNumCountry from)
        {
            this.VATNum = from.VATNum;
            if (!string.IsNullOrEmpty(this.VATNum))
            {
                this.IsVerified = from.IsVerified;
                if (this.IsVerified)
                    this.VATNumVerified = this.VATNum;
                this.Result = from.Result;
                this.LastCheckTime = from.LastCheckTime;
                this.IDUser = from.IDUser;
                this.Note = from.Note;
                this.IsUnreliable = from.IsUnreliable;
            }
            else
            {
                this.IsVerified = false;
                this.IsUnreliable = false;
            }
        }

        /// <summary>
        /// Copies every user-editable field unconditionally, but not the ids, the validity dates or
        /// Mode; Result is copied after VATNum for the same reason as in CopyUserVerify.
        /// </summary>
        public void Copy(ContactVATNumCountry from)
        {
            this.VATNum = from.VATNum;
            this.VATNumVerified = from.VATNumVerified;
            this.IsVerified = from.IsVerified;
            this.Result = from.Result;
            this.LastCheckTime = from.LastCheckTime;
            this.IDUser = from.IDUser;
            this.Note = from.Note;
            this.IsUnreliable = from.IsUnreliable;
        }

        /// <summary>
        /// Builds a single Items/Item element whose attribute named by idExternalName is always
        /// "0", followed by VATNumReg, CountryCode and Result.
        /// </summary>
        public string GetXml(string idExternalName)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("Items");
                writer.WriteStartElement("Item");

                writer.WriteAttributeString(idExternalName, "0");
                writer.WriteAttributeString("VATNumReg", this.VATNumVerified);
                writer.WriteAttributeString("CountryCode", this.CountryCode);
                writer.WriteAttributeString("Result", this.Result);

                writer.WriteEndElement();
                writer.WriteEndElement();

                // Closing the writer flushes its buffer into sb, so the string is read only after
                // this call.
                writer.Close();

                return sb.ToString();
            }
        }

        #endregion

        #region Iny 

        /// <summary>
        /// Loads values with LoadProperty, so the VATNum setter's clearing of Result does not run.
        /// The number and flags come from the company's VATNumForVerify and VATNumData, and in User
        /// mode the current user's id and the company note are stamped in as well.
        /// </summary>
        public void FillForVerify(ContactCompany contactCompany, VerifyMode mode)
        {
            LoadProperty(ModeProperty, mode);
            LoadProperty(VATNumProperty, contactCompany.VATNumForVerify);
            LoadProperty(IsVerifiedProperty, contactCompany.VATNumData.IsVerified);
            LoadProperty(IsUnreliableProperty, contactCompany.VATNumData.IsUnreliable);

            if (mode == VerifyMode.User)
            {
                LoadProperty(IDUserProperty, AvalancheX.ApplicationContext.User.Identity.IDUser);
                LoadProperty(NoteProperty, contactCompany.VATNumData.Note);
            }

            // Run last so that NoteRequired and ResultRequired are evaluated against the new mode
            // and values together.
            ValidationRules.CheckRules();
        }

        #endregion

        #region VATNumVerifyVIES

        public void VATNumVerifyVIES()
        {
        }

        public bool CanVATNumVerifyVIES()
        {
            // True only for an editable item with a country, a non-empty number and VIES mode; an
            // item from AddNew still has IDCountry int.MinValue, so it stays false until a country
            // is set.
            return !IsReadOnly && IDCountry != int.MinValue && !string.IsNullOrEmpty(VATNum) && Mode == VerifyMode.VIES;
        }

        #endregion

        #region Validation Rules

        protected override void AddBusinessRules()
        {
            // The two dependencies re-run NoteRequired on Note whenever VATNum or IsVerified
            // change, since the rule reads both.
            ValidationRules.AddRule(NoteRequired, new RuleArgs(NoteProperty));
            ValidationRules.AddDependentProperty(VATNumProperty, NoteProperty);
            ValidationRules.AddDependentProperty(IsVerifiedProperty, NoteProperty);
            ValidationRules.AddRule(ResultRequired, new RuleArgs(ResultProperty));
        }

        private static RuleResult NoteRequired(object target, RuleArgs e)
        {
            var entry = (ContactVATNumCountry)target;
            // Note becomes mandatory only when a user is set, a number exists and it is verified;
            // for example, IDUser 7, VATNum "X", IsVerified true and an empty Note fails, while
            // the same item with IDUser int.MinValue passes.
            if (entry.IDUser != int.MinValue && !string.IsNullOrEmpty(entry.VATNum) && entry.IsVerified)
                return CommonRules.ValueRequired<string>(target, e);

            return true;
        }

        private static RuleResult ResultRequired(object target, RuleArgs e)
        {
            var entry = (ContactVATNumCountry)target;
            // Result is required only in VIES mode; None and User modes always pass.
            if (entry.Mode == VerifyMode.VIES)
                return CommonRules.ValueRequired<string>(target, e);

            return true;
        }

		#endregion

		#region Factory Methods

        /// <summary>
        /// The item starts with no contact, which the collection assigns afterwards.
        /// </summary>
        public static ContactVATNumCountry New(int idCountry)
        {
            return New(new Criteria(idCountry));
        }
        private static ContactVATNumCountry New(Criteria criteria)
        {
            // On the server the item is built and created in place; elsewhere the DataPortal
            // round-trip ends up in DataPortalCreate.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var entry = new ContactVATNumCountry();
                entry.Create(criteria);
                return entry;
            }
            else
            {
                return DataPortal.Create<ContactVATNumCountry>(criteria);
            }
        }

        public static ContactVATNumCountry Get(int idContact, int idCountry)
        {
            return Get(new Criteria(idContact, idCountry));
        }
        private static ContactVATNumCountry Get(Criteria criteria)
        {
            // Same split as New: a direct Fetch on the server, otherwise DataPortal.Fetch, which
            // reaches DataPortalFetch.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var entry = new ContactVATNumCountry();
                entry.Fetch(criteria);
                return entry;
            }
            else
            {
                return DataPortal.Fetch<ContactVATNumCountry>(criteria);
            }
        }

        /// <summary>
        /// Row factory that the collection's Fetch passes to its own data load, one call per row.
        /// </summary>
        internal static ContactVATNumCountry Get(DataMap map)
        {
            return new ContactVATNumCountry(map);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the private constructor, then loads the row and marks the item old.
        /// </summary>
        private ContactVATNumCountry(DataMap map) : this() { Fetch(map); }
        private ContactVATNumCountry() { /* require use of factory methods */ }
        /// <summary>
        /// Deserialization constructor for the base class's serialization support.
        /// </summary>
        private ContactVATNumCountry(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        /// <summary>
        /// Defaults: validity from CESTToday up to Constants.DateTimeMaxValue, both flags false,
        /// LastCheckTime set to CESTNow and Mode None.
        /// </summary>
        private void LoadDefault(int idContact, int idCountry)
        {
            LoadProperty(IDContactProperty, idContact);
            LoadProperty(IDCountryProperty, idCountry);
            LoadProperty(ValidFromProperty, DateTimeSupport.CESTToday);
            LoadProperty(ValidTillProperty, Constants.DateTimeMaxValue);
            LoadProperty(IsVerifiedProperty, false);
            LoadProperty(IsUnreliableProperty, false);
            LoadProperty(LastCheckTimeProperty, DateTimeSupport.CESTNow);
            LoadProperty(ModeProperty, VerifyMode.None);
        }

		private void Create(Criteria criteria)
        {
            // int.MinValue serves as the "no contact" marker; the collection replaces it.
            LoadDefault(int.MinValue, criteria.IDCountry);
        }

        /// <summary>
        /// Carries the ids to the DataPortal; the one-argument constructor sets only IDCountry and
        /// leaves IDContact at its property default.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            public Criteria(int idCountry) : base()
            {
                IDCountry = idCountry;
            }
            public Criteria(int idContact, int idCountry) : this(idCountry)
            {
                IDContact = idContact;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }

            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            public int IDContact
            {
                get { return ReadProperty(IDContactProperty); }
                private set { LoadProperty(IDContactProperty, value); }
            }

            private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
            public int IDCountry
            {
                get { return ReadProperty(IDCountryProperty); }
                private set { LoadProperty(IDCountryProperty, value); }
            }
        }

        internal void Fetch(DataMap map)
        {
            FetchValues(map);
            // Mode is not fetched, so it is reset explicitly; MarkOld then flags the row as an
            // existing record.
            LoadProperty(ModeProperty, VerifyMode.None);
            MarkOld();
        }
        private void Fetch(Criteria criteria)
        {
            // When the procedure returns no row, the item falls back to defaults for the requested
            // ids.
            if (!TryFetch("pContactVATNumCountry_S", criteria))
                LoadDefault(criteria.IDContact, criteria.IDCountry);
            // Runs in both branches, so a defaulted item is also not IsNew, and a later IDCountry
            // change sets SaveToHistory.
            MarkOld();
        }

		internal void Update()
        {
            // Nothing is written for an unchanged item, which lets the collection call Update on
            // every item.
            if (!IsDirty) return;

            if (IsSelfDirty)
            {
                // The validity dates travel in this map because their metadata keeps them out of
                // the automatic insert and update parameters.
                DataMap map = new DataMap(2)
                {
                    { (nameof(ValidFrom), typeof(DateTime)), ValidFrom },
                    { (nameof(ValidTill), typeof(DateTime)), ValidTill }
                };
                Update("pContactVATNumCountry_IU", map, -1, true);
                // The procedure may change the dates, so the stored values are read back from the
                // map into the item.
                LoadProperty(ValidFromProperty, (DateTime)map[nameof(ValidFrom)]);
                LoadProperty(ValidTillProperty, (DateTime)map[nameof(ValidTill)]);
            }

            // Reached even when only child state was dirty, leaving the item marked as existing
            // and clean.
            MarkOld();
        }

        #endregion

        #region DataPortal hooks

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Update runs inside a transaction scope, and Complete is reached only if Update does
            // not throw.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }

        #endregion


    }
}
