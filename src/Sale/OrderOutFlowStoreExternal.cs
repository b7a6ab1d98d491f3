/*
 * Represents one document row that puts a vehicle's tyres or wheels into a store (type 10), onto
 * the vehicle (type 20) or into a discarded state (type 30), and saves it together with a store
 * descriptor that holds the wheel details. Rows with no IDDoc act as descriptor source rows. They
 * are locked for editing and, while IsStoreDescriptorPending is set, can give rise to one derived
 * row through the parent collection's AddNew. Discard, Swap and Restore do one of three things:
 * spawn such a derived row, fold a derived row back into its source by deleting it and flagging
 * the source as pending again, or change the type in place. Saving runs base.Update, then
 * UpdateStore once or twice to obtain the descriptor id, and then UpdateWheel with that id.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport.Client;
using VELVITO.Library.Doc;
using VELVITO.Library.Sale;
using VELVITO.Library.Core;
using VELVITO.Library.Store;

namespace VELVITO.Library.Sale
{
    /// <summary>
    /// Položka pohybu vozidel a pneumatik
    /// </summary>
    [Serializable]
    public sealed class OrderOutFlowStoreExternal : FlowItemRestStore<OrderOutFlowStoreExternal>
    {
        #region Properties

        /// <summary>
        /// Id of the store descriptor this row writes to. It is Int32.MinValue until UpdateStore
        /// reads an id back from the stored procedure, or until LoadProperties copies it from a
        /// store-type source row.
        /// </summary>
        private static IPropertyInfo<Int32> IDStoreDescriptorProperty = RegisterProperty<Int32>(p => p.IDStoreDescriptor);
        /// <summary>
        /// Descriptor
        /// </summary>
        public Int32 IDStoreDescriptor
        {
            get { return ReadProperty(IDStoreDescriptorProperty); }
            // The private setter uses LoadProperty, so the value is written only from inside the
            // class: by LoadProperties and by the id read back in UpdateStore.
            private set { LoadProperty(IDStoreDescriptorProperty, value); }
        }

        /// <summary>
        /// Descriptor of the source row this row was derived from. It is Int32.MinValue when the
        /// row was not created from a source row. HasStoreDescriptorSourceWithStoreType and
        /// TryGetStoreDescriptorSource match it against other rows' IDStoreDescriptor.
        /// </summary>
        private static IPropertyInfo<Int32> IDStoreDescriptorSourceProperty = RegisterProperty<Int32>(p => p.IDStoreDescriptorSource);
        /// <summary>
        /// Descriptor zdroj
        /// </summary>
        public Int32 IDStoreDescriptorSource
        {
            get { return ReadProperty(IDStoreDescriptorSourceProperty); }
            private set { LoadProperty(IDStoreDescriptorSourceProperty, value); }
        }

        /// <summary>
        /// Location of the row in the store. Validation requires it only for store-type rows (10),
        /// and CanWriteProperty makes it editable only for them.
        /// </summary>
        private static IPropertyInfo<Int32> IDContactLocationProperty = RegisterProperty<Int32>(p => p.IDContactLocation, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_IDContactLocation);
        /// <summary>
        /// ID Adresy
        /// </summary>
        public Int32 IDContactLocation
        {
            get { return ReadProperty(IDContactLocationProperty); }
            set { SetProperty(IDContactLocationProperty, value); }
        }

        /// <summary>
        /// Movement type that drives most of the class: 10 is tested by IsStoreExternalType, 20 by
        /// IsVehicleExternalType and 30 by IsDiscardedExternalType.
        /// </summary>
        private static IPropertyInfo<Int32> IDStoreExternalTypeProperty = RegisterProperty<Int32>(p => p.IDStoreExternalType, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_IDStoreExternalType);
        /// <summary>
        /// ID Typu pohybu na skladě
        /// </summary>
        public Int32 IDStoreExternalType
        {
            get { return ReadProperty(IDStoreExternalTypeProperty); }
            // The setter is private, so the type changes only through Discard, Swap and Restore,
            // or through LoadProperty in Create.
            private set { SetProperty(IDStoreExternalTypeProperty, value); }
        }

        /// <summary>
        /// Type the row had before an in-place Discard, kept so that Restore() can switch back to
        /// it. Its metadata excludes it from fetch, insert, update and status tracking, so it lives
        /// only in memory and is Int32.MinValue on loaded rows.
        /// </summary>
        private static IPropertyInfo<Int32> IDStoreExternalTypeOriginalProperty = RegisterProperty<Int32>(p => p.IDStoreExternalTypeOriginal, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        /// <summary>
        /// ID původního typu pohybu na skladě
        /// </summary>
        public Int32 IDStoreExternalTypeOriginal
        {
            get { return ReadProperty(IDStoreExternalTypeOriginalProperty); }
            private set { SetProperty(IDStoreExternalTypeOriginalProperty, value); }
        }

        /// <summary>
        /// The vehicle has no setter. Create loads it from the criteria, and it is a required value
        /// in AddBusinessRules.
        /// </summary>
        private static IPropertyInfo<Int32> IDContactVehicleProperty = RegisterProperty<Int32>(p => p.IDContactVehicle);
        /// <summary>
        /// ID vozidla
        /// </summary>
        public Int32 IDContactVehicle
        {
            get { return ReadProperty(IDContactVehicleProperty); }
        }

        private static IPropertyInfo<Int32> IDSeasonProperty = RegisterProperty<Int32>(p => p.IDSeason, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_IDSeason);
        /// <summary>
        /// ID sezóny
        /// </summary>
        public Int32 IDSeason
        {
            get { return ReadProperty(IDSeasonProperty); }
            set { SetProperty(IDSeasonProperty, value); }
        }

        private static IPropertyInfo<String> PneuBrandModelProperty = RegisterProperty<String>(p => p.PneuBrandModel, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_PneuBrandModel);
        /// <summary>
        /// Značka
        /// </summary>
        public String PneuBrandModel
        {
            get { return ReadProperty(PneuBrandModelProperty); }
            set { SetProperty(PneuBrandModelProperty, value); }
        }

        private static IPropertyInfo<String> PneuDimensionProperty = RegisterProperty<String>(p => p.PneuDimension, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_PneuDimension);
        /// <summary>
        /// Rozměr pneu
        /// </summary>
        public String PneuDimension
        {
            get { return ReadProperty(PneuDimensionProperty); }
            set { SetProperty(PneuDimensionProperty, value); }
        }

        private static IPropertyInfo<String> PneuDescriptionProperty = RegisterProperty<String>(p => p.PneuDescription, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_PneuDescription);
        /// <summary>
        /// Poznámka k pneu
        /// </summary>
        public String PneuDescription
        {
            get { return ReadProperty(PneuDescriptionProperty); }
            set { SetProperty(PneuDescriptionProperty, value); }
        }

        private static IPropertyInfo<String> DOTProperty = RegisterProperty<String>(p => p.DOT, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_DOT);
        /// <summary>
        /// DOT
        /// </summary>
        public String DOT
        {
            get { return ReadProperty(DOTProperty); }
            set { SetProperty(DOTProperty, value); }
        }

        private static IPropertyInfo<Decimal> TreadDepthProperty = RegisterProperty<Decimal>(p => p.TreadDepth, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_TreadDepth);
        /// <summary>
        /// Hloubka dezénu
        /// </summary>
        public Decimal TreadDepth
        {
            get { return ReadProperty(TreadDepthProperty); }
            set { SetProperty(TreadDepthProperty, value); }
        }

        private static IPropertyInfo<String> DiscTypeCodeProperty = RegisterProperty<String>(p => p.DiscTypeCode, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_DiscTypeCode);
        /// <summary>
        /// Disc type code, written to the wheel record by UpdateWheel and limited to 50 characters
        /// by validation.
        /// </summary>
        public String DiscTypeCode
        {
            get { return ReadProperty(DiscTypeCodeProperty); }
            set { SetProperty(DiscTypeCodeProperty, value); }
        }

        private static IPropertyInfo<String> DiscDescriptionProperty = RegisterProperty<String>(p => p.DiscDescription, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_DiscDescription);
        /// <summary>
        /// Poznámka ke kole
        /// </summary>
        public String DiscDescription
        {
            get { return ReadProperty(DiscDescriptionProperty); }
            set { SetProperty(DiscDescriptionProperty, value); }
        }

        private static IPropertyInfo<Boolean> HasWheelCoverProperty = RegisterProperty<Boolean>(p => p.HasWheelCover, BRATEREX.Library.Properties.Resources.OrderOutFlowStoreExternal_HasWheelCover);
        /// <summary>
        /// Zda kolo má poklici
        /// </summary>
        public Boolean HasWheelCover
        {
            get { return ReadProperty(HasWheelCoverProperty); }
            set { SetProperty(HasWheelCoverProperty, value); }
        }

        /// <summary>
        /// On a source row, marks that the row may again spawn a derived row through Discard or
        /// Swap. It is excluded from insert, update and status tracking, so toggling it does not by
        /// itself affect what is saved.
        /// </summary>
        private static IPropertyInfo<Boolean> IsStoreDescriptorPendingProperty = RegisterProperty<Boolean>(p => p.IsStoreDescriptorPending, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        /// <summary>
        /// Je potřeba uložit descriptor?
        /// </summary>
        public Boolean IsStoreDescriptorPending
        {
            get { return ReadProperty(IsStoreDescriptorPendingProperty); }
            private set { SetProperty(IsStoreDescriptorPendingProperty, value); }
        }

        /// <summary>
        /// Has no setter and is excluded from insert and update, so it is a fetch-only value.
        /// </summary>
        private static IPropertyInfo<DateTime> StoreTimeProperty = RegisterProperty<DateTime>(p => p.StoreTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Čas na skladě kdy událost nastala
        /// </summary>
        public DateTime StoreTime
        {
            get { return ReadProperty(StoreTimeProperty); }
        }

        #endregion

        #region AccessProperties

        public override Boolean CalcVAT
        {
            // Rows of this class carry no VAT calculation; this matches the price rules that are
            // switched off below.
            get { return false; }
        }

        public override Boolean HasFlowPriceCollection
        {
            get { return false; }
        }

        public Boolean HasRestoreState
        {
            // True only after an in-place Discard has stored the previous type; loaded rows and
            // rows created as discarded copies of a non-source row can still have Int32.MinValue
            // here.
            get { return IDStoreExternalTypeOriginal != Int32.MinValue; }
        }

        public Boolean IsStoreDescriptorSource
        {
            // hodnota zůstane MinValue. (I u velkoskladu.)
            get { return IDDoc == Int32.MinValue; }
        }

        public OrderOutFlowStoreExternalCollection Parent
        {
            // Returns null when the row is not held by an OrderOutFlowStoreExternalCollection. The
            // lookups below then find nothing because of the null-conditional access.
            get { return base.Parent as OrderOutFlowStoreExternalCollection; }
        }

        private Boolean HasStoreDescriptorSource
        {
            // True for rows created by LoadProperties from a source row.
            get { return IDStoreDescriptorSource != Int32.MinValue; }
        }

        public Boolean IsStoreExternalType
        {
            get { return IDStoreExternalType == 10; }
        }

        public Boolean IsVehicleExternalType
        {
            get { return IDStoreExternalType == 20; }
        }

        public Boolean IsDiscardedExternalType
        {
            get { return IDStoreExternalType == 30; }
        }

        public Boolean IsPneuDimensionEditable
        {
            // The Is...Editable properties all route through the override of CanWriteProperty, so
            // source rows report every one of them as not editable.
            get { return CanWriteProperty(nameof(PneuDimension)); }
        }

        public Boolean IsPneuBrandModelEditable
        {
            get { return CanWriteProperty(nameof(PneuBrandModel)); }
        }

        public Boolean IsIDSeasonEditable
        {
            get { return CanWriteProperty(nameof(IDSeason)); }
        }

        public Boolean IsDiscTypeCodeEditable
        {
            get { return CanWriteProperty(nameof(DiscTypeCode)); }
        }

        public Boolean IsTreadDepthEditable
        {
            get { return CanWriteProperty(nameof(TreadDepth)); }
        }

        public Boolean IsHasWheelCoverEditable
        {
            get { return CanWriteProperty(nameof(HasWheelCover)); }
        }

        public Boolean IsPneuDescriptionEditable
        {
            get { return CanWriteProperty(nameof(PneuDescription)); }
        }

        public Boolean IsDiscDescriptionEditable
        {
            get { return CanWriteProperty(nameof(DiscDescription)); }
        }

        public Boolean IsIDContactLocationEditable
        {
            get { return CanWriteProperty(nameof(IDContactLocation)); }
        }

        /// <summary>
        /// Combines the base permission with the rule that source rows are read-only. Example: on a
        /// source row with base permission, IDSeason gives false, but IsStoreDescriptorPending
        /// gives true.
        /// </summary>
        public override Boolean CanWriteProperty(String propertyName)
        {
            Boolean baseCanWrite =  base.CanWriteProperty(propertyName);

            Boolean canWrite = baseCanWrite && !IsStoreDescriptorSource;

            switch (propertyName)
            {
                case nameof(IDContactLocation):
                    // Location editing also needs the store type, so vehicle and discarded rows
                    // cannot change it even when other fields are writable.
                    return IsStoreExternalType && canWrite; // u odpisaných nemá smysl
                case nameof(IsStoreDescriptorPending):
                    // This case uses only the base permission, so the pending flag can still be
                    // written on source rows, where every other property is locked.
                    return baseCanWrite; // // musí mít povoleno nesetovat vlastnost hned
                default:
                    return canWrite;
            }
        }

        #endregion

        #region Constructors

        /// <summary>Constructor</summary>
        private OrderOutFlowStoreExternal(DataMap map)
        {
            // Used by Get to build a row from an already loaded data map.
            Fetch(map);
        }
        /// <summary>Constructor</summary>
        private OrderOutFlowStoreExternal()
        { /* Require use of factory methods. */ }

        /// <summary>Constructor</summary>
        private OrderOutFlowStoreExternal(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Raises notifications for the values derived from the type and from the original type, so
        /// bound views refresh whenever those change.
        /// </summary>
        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(IDStoreExternalType):
                    // The location is notified as well, because its editability in
                    // CanWriteProperty depends on the type.
                    OnPropertyChanged(nameof(IDContactLocation));
                    OnPropertyChanged(nameof(IsStoreExternalType));
                    OnPropertyChanged(nameof(IsVehicleExternalType));
                    OnPropertyChanged(nameof(IsDiscardedExternalType));
                    break;
                case nameof(IDStoreExternalTypeOriginal):
                    OnPropertyChanged(nameof(HasRestoreState));
                    break;
            }
        }

        /// <summary>
        /// Delete object.
        /// </summary>
        private void DeleteOrderOutFlowStoreExternalCore()
        {
            // Shared by DeleteOrderOutFlowStoreExternal, Discard, Swap and Restore for removing
            // this row.
            DeleteFlow();
        }

        #region SwapContactLocation

        /// <summary>
        /// Transferuje kontaktní lokaci z tohoto typu skladu na prevádějící (pokud tento tomu odpovídá)
        /// </summary>
        /// <returns>id lokace cílového skladu</returns>
        private Int32 GetTransferIDContactLocation()
        {
            // Resolves the location lookup service by a fixed container key and casts it.
            ContactLocationDial contactLocationDial = (ContactLocationDial)GetContainerDial("ContactLocationDialX");

            // Takes the first transfer-usage location of this row's store. When there is none, it
            // throws an exception with the transfer-location-not-found message instead of
            // returning a default, so Update fails for rows that need a transfer.
            return (contactLocationDial.GetLocationsForStore(IDStore, (int)ContactLocationUsageFlag.Transfer, false, null).FirstOrDefault() ?? throw new AvalancheException(BRATEREX.Library.Properties.Resources.StoreInDiffData_TransferLocation_NotFound, ExceptionReportMode.Error)).ID;
        }

        #endregion

        #region StoreDescriptorSource

        /// <summary>
        /// Hledá v kolekci, zda existuje políčko hlavní s daným typem skladu
        /// </summary>
        /// <param name="idStoreExternalType">Skladový typ, který má hlavní descriptor mít</param>
        /// <param name="result">Výsledná položka, pokud byla nalezena, jinak null</param>
        /// <returns>Zda existuje</returns>
        private Boolean HasStoreDescriptorSourceWithStoreType(Int32 idStoreExternalType, out OrderOutFlowStoreExternal result)
        {
            // Returns false when this row has no source descriptor. Otherwise it searches the
            // sibling rows for a source row that owns that descriptor and already has the
            // requested type. Example: a derived vehicle row whose source row has type 10 finds
            // that row when asked for 10.
            return (result = IDStoreDescriptorSource == Int32.MinValue ? null : Parent?.FirstOrDefault(i => i.IDStoreDescriptor == IDStoreDescriptorSource && i.IDStoreExternalType == idStoreExternalType && i.IsStoreDescriptorSource)) != null;
        }

        /// <summary>
        /// Hledá v kolekci, zda existuje políčko hlavní s tímtéž descriptorem
        /// </summary>
        /// <param name="result">Výsledná položka, pokud byla nalezena, jinak null</param>
        /// <returns>Zda existuje</returns>
        private Boolean TryGetStoreDescriptorSource(out OrderOutFlowStoreExternal result)
        {
            // The same lookup as above, but with no type condition; it finds the source row of
            // this derived row whatever its type.
            return (result = IDStoreDescriptorSource == Int32.MinValue ? null : Parent?.FirstOrDefault(i => i.IDStoreDescriptor == IDStoreDescriptorSource && i.IsStoreDescriptorSource)) != null;
        }

        #endregion

        public Boolean IsDiscardingNoteRelevant
        {
            // A note passed to Discard is kept only for saved rows or derived rows. A new row with
            // no source is simply deleted by Discard, so its note would be lost.
            get { return !IsNew || HasStoreDescriptorSource; }
        }

        #region DeleteEntry

        /// <summary>
        /// Lze smazat položku v gridu?
        /// </summary>
        public Boolean CanDeleteOrderOutFlowStoreExternal()
        {
            // Source rows cannot be deleted. Only derived or own rows can be, and this folds them
            // back into their source.
            return !IsReadOnly && !IsStoreDescriptorSource;
        }

        /// <summary>
        /// Delete object. Public API.
        /// </summary>
        public void DeleteOrderOutFlowStoreExternal()
        {
            if (!CanDeleteOrderOutFlowStoreExternal()) { return; }

            // The source row is captured before the delete. Afterwards it is flagged pending, so
            // it can again spawn a derived row through Discard or Swap.
            OrderOutFlowStoreExternal descriptorSource; // vyhledání mateřského políčka jestli existuje

            Boolean hasPendingDescriptorSource = TryGetStoreDescriptorSource(out descriptorSource);

            DeleteOrderOutFlowStoreExternalCore();

            if (hasPendingDescriptorSource)
            {
                descriptorSource.IsStoreDescriptorPending = true;
            }
        }

        #endregion

        #region LogDiscard / UnlogDiscard

        /// <summary>
        /// Lze přepnout typ zařazení
        /// </summary>
        public Boolean CanDiscard()
        {
            // A row already discarded is allowed again only when it is new and has no source, in
            // which case Discard deletes it. A source row is allowed only while it is pending,
            // which stops it from spawning a second derived row.
            return !IsReadOnly && (!IsDiscardedExternalType || IsNew && !HasStoreDescriptorSource) && (!IsStoreDescriptorSource || IsStoreDescriptorPending); // pokud je hlavní, je nutné uložit descriptor
        }

        /// <summary>
        /// Nastaví položku na odpisané pneumatiky. Přepne.
        /// </summary>
        public void Discard(String note)
        {
            if (!CanDiscard()) { return; }

            // A new row with no source has nothing saved and no descriptor link, so discarding it
            // just removes it.
            if (IsNew && !HasStoreDescriptorSource) // se descriptor nepropojuje
            {
                DeleteOrderOutFlowStoreExternalCore();
            }
            else if (IsStoreDescriptorSource) // vyhrazena na budoucno pro zásobu do zásob
            {
                // A source row stays unchanged. A new type-30 row is created from it through the
                // parent collection, and the pending flag is cleared, so CanDiscard and CanSwap
                // refuse this source until that copy is deleted.
                OrderOutFlowStoreExternal discardedCopy = Parent.AddNew(30, this);
                IsStoreDescriptorPending = false;
                // The note goes onto the copy, because the source row is not writable.
                if (!String.IsNullOrEmpty(note)) discardedCopy.PneuDescription = note;
            }
            else
            {
                // The current type is saved before it is overwritten, so it can go into
                // IDStoreExternalTypeOriginal, where Restore() reads it back. Example: a type 20
                // row becomes 30 with original 20.
                Int32 idStoreExternalType = IDStoreExternalType;
                IDStoreExternalType = 30;
                IDStoreExternalTypeOriginal = idStoreExternalType;
                if (!String.IsNullOrEmpty(note)) PneuDescription = note;
            }
        }

        /// <summary>
        /// Asynchronně nastaví položku na odpisané pneumatiky. Přepne.
        /// </summary>
        public async Task DiscardAsync(String note)
        {
            // Asynchronous twin of Discard with the same three branches; only the creation of the
            // discarded copy is awaited.
            if (!CanDiscard()) { return; }

            if (IsNew && !HasStoreDescriptorSource) // se descriptor nepropojuje
            {
                DeleteOrderOutFlowStoreExternalCore();
            }
            else if (IsStoreDescriptorSource) // vyhrazena na budoucno pro zásobu do zásob
            {
                // The copy is created through the collection's asynchronous AddNewAsync, and the
                // pending flag is cleared only after it exists.
                OrderOutFlowStoreExternal discardedCopy = await Parent.AddNewAsync(30, this);
                IsStoreDescriptorPending = false;
                if (!String.IsNullOrEmpty(note)) discardedCopy.PneuDescription = note;
            }
            else
            {
                // Same in-place switch to type 30 as in Discard, remembering the previous type for
                // Restore.
                Int32 idStoreExternalType = IDStoreExternalType;
                IDStoreExternalType = 30;
                IDStoreExternalTypeOriginal = idStoreExternalType;
                if (!String.IsNullOrEmpty(note)) PneuDescription = note;
            }
        }

        #endregion

        #region LogSwap

        /// <summary>
        /// Lze přepnout typ zařazení
        /// </summary>
        public Boolean CanSwap()
        {
            // Only store and vehicle rows can be swapped, because the swap toggles between exactly
            // those two types.
            return !IsReadOnly && (IsStoreExternalType || IsVehicleExternalType) && (!IsStoreDescriptorSource || IsStoreDescriptorPending); // pokud je hlavní, je nutné uložit descriptor
        }


        /// <summary>
        /// Přepne někam pryč
        /// </summary>
        public void Swap()
        {
            if (!CanSwap()) { return; }

            // Toggles 10 to 20 and 20 to 10; CanSwap has already ruled out every other type.
            Int32 idNewStoreExternalType = IDStoreExternalType == 10 ? 20 : 10;

            if (IsStoreDescriptorSource)
            {
                // A source row spawns a derived row of the opposite type and stops being pending,
                // instead of changing itself.
                Parent.AddNew(idNewStoreExternalType, this);
                IsStoreDescriptorPending = false;
            }
            else if (HasStoreDescriptorSourceWithStoreType(idNewStoreExternalType, out OrderOutFlowStoreExternal existingDescriptorSource))
            {
                /* tímhle zmizí descriptor dole a přestaví se na jiný descriptor. Všechny další ještě nejspíš nestačí znovu do kolekce nahodit. Proto končím */
                DeleteOrderOutFlowStoreExternalCore();
                // When the swap would return this derived row to the type its source row already
                // has, the row is deleted instead and the source becomes pending again. This is
                // the same folding back as in DeleteOrderOutFlowStoreExternal.
                existingDescriptorSource.IsStoreDescriptorPending = true;
            }
            else
            {
                // Otherwise the type changes in place. The setter raises the notifications in
                // OnPropertyChanged and, through the dependent-property rules, rechecks location
                // and tread depth.
                IDStoreExternalType = idNewStoreExternalType;

                if (IsStoreExternalType)
                {
                    if (IDContactLocation == Int32.MinValue)
                    {
                        // A row entering the store without a location takes the collection's
                        // default location.
                        IDContactLocation = Parent.GetIDContactLocation();
                    }
                    // IDContactVehicle už vychází s připravenou hodnotou z minula, takže nemusí být resetováno
                    TreadDepth = Decimal.MinValue;
                    // Tread depth and both descriptions are cleared to their empty markers, so
                    // values from the previous placement are not carried into the store.
                    PneuDescription = String.Empty;
                    DiscDescription = String.Empty;
                }
            }
        }
        /// <summary>
        /// Asynchronně přepne někam pryč
        /// </summary>
        public async Task SwapAsync()
        {
            // Asynchronous twin of Swap with the same branches and the same guard.
            if (!CanSwap()) { return; }

            Int32 idNewStoreExternalType = IDStoreExternalType == 10 ? 20 : 10;

            if (IsStoreDescriptorSource)
            {
                // The derived row is created with AddNewAsync and awaited before the source is
                // marked as no longer pending.
                await Parent.AddNewAsync(idNewStoreExternalType, this);
                IsStoreDescriptorPending = false;
            }
            else if (HasStoreDescriptorSourceWithStoreType(idNewStoreExternalType, out OrderOutFlowStoreExternal existingDescriptorSource))
            {
                /* tímhle zmizí descriptor dole a přestaví se na jiný descriptor. Všechny další ještě nejspíš nestačí znovu do kolekce nahodit. Proto končím */
                DeleteOrderOutFlowStoreExternalCore();
                // The same folding back into an existing source row of the target type as in Swap.
                existingDescriptorSource.IsStoreDescriptorPending = true;
            }
            else
            {
                // In-place change, followed by the same location default and clearing of details
                // as in Swap.
                IDStoreExternalType = idNewStoreExternalType;

                if (IsStoreExternalType)
                {
                    if (IDContactLocation == Int32.MinValue)
                    {
                        IDContactLocation = Parent.GetIDContactLocation();
                    }
                    // IDContactVehicle už vychází s připravenou hodnotou z minula, takže nemusí být resetováno
                    TreadDepth = Decimal.MinValue;
                    PneuDescription = String.Empty;
                    DiscDescription = String.Empty;
                }
            }
        }

        #endregion

        #region LogRestore

        /// <summary>
        /// Lze přepnout typ zařazení do toho výchozího při odpisu pneumatik
        /// </summary>
        public Boolean CanRestore()
        {
            // Needs a remembered original type, so it holds only for rows discarded in place, not
            // for loaded discarded rows or discarded copies that lack one.
            return !IsReadOnly && IsDiscardedExternalType && HasRestoreState;
        }

        /// <summary>
        /// Nastaví položku zpět na nevyřízené položky.
        /// </summary>
        public void Restore()
        {
            if (!CanRestore()) { return; }

            // Delegates to Restore(Int32) with the remembered type, which applies its own checks
            // again.
            Restore(IDStoreExternalTypeOriginal);
        }

        /// <summary>
        /// Lze přepnout typ zařazení do zadaného typu
        /// </summary>
        /// <param name="idStoreExternalType">Nový typ zařazení na skladě</param>
        public Boolean CanRestore(Int32 idStoreExternalType)
        {
            // Takes any target type except Int32.MinValue. Unlike the overload without parameters,
            // it does not need a remembered original.
            return !IsReadOnly && IsDiscardedExternalType && idStoreExternalType != Int32.MinValue;
        }

        /// <summary>
        /// Nastaví položku zpět na nevyřízené položky s zadaným typem výstupu.
        /// </summary>
        public void Restore(Int32 idStoreExternalType)
        {
            if (!CanRestore(idStoreExternalType)) { return; }

            // When a source row of the target type exists, restoring means folding back: this row
            // is deleted and that source row is flagged pending.
            if (HasStoreDescriptorSourceWithStoreType(idStoreExternalType, out OrderOutFlowStoreExternal existingDescriptorSource))
            {
                /* tímhle zmizí descriptor dole a přestaví se na jiný descriptor. Všechny další ještě nejspíš nestačí znovu do kolekce nahodit. Proto končím */
                DeleteOrderOutFlowStoreExternalCore();
                existingDescriptorSource.IsStoreDescriptorPending = true;
            }
            else
            {
                // Otherwise only the type changes back. IDStoreExternalTypeOriginal keeps its
                // value, so HasRestoreState stays true.
                IDStoreExternalType = idStoreExternalType;
            }
        }

        #endregion

        #region LoadProperties

        /// <summary>
        /// Inicializace nové položky externího skladu
        /// </summary>
        /// <param name="defaultIDContactLocation">defaultní kontaktní lokace skladu</param>
        internal void LoadProperties(Int32 defaultIDContactLocation)
        {
            // Only store-type rows receive the default location, which matches the validation that
            // requires a location only for them.
            if (IsStoreExternalType)
            {
                IDContactLocation = defaultIDContactLocation;
            }
        }

        /// <summary>
        /// Inicializace kopírované položky externího skladu
        /// </summary>
        /// <param name="source">Zdroj dat</param>
        /// <param name="defaultIDContactLocation">defaultní kontaktní lokace skladu</param>
        internal void LoadProperties(OrderOutFlowStoreExternal source, Int32 defaultIDContactLocation)
        {
            // The type of this row must already be set, for example by Create, because several
            // lines test IsStoreExternalType. The descriptor is shared only when copying from a
            // store-type source row; otherwise it stays Int32.MinValue and UpdateStore obtains a
            // new one.
            IDStoreDescriptor = source.IsStoreDescriptorSource && source.IsStoreExternalType ? source.IDStoreDescriptor : Int32.MinValue;
            // The copy points back to its source only when the source is a source row, which the
            // lookups used by Delete, Swap and Restore rely on.
            IDStoreDescriptorSource = source.IsStoreDescriptorSource ? source.IDStoreDescriptor : Int32.MinValue;
            PneuDimension = source.PneuDimension;
            PneuBrandModel = source.PneuBrandModel;
            IDSeason = source.IDSeason;
            DiscTypeCode = source.DiscTypeCode;
            DOT = source.DOT;
            // A store-type copy of a source row starts with cleared tread depth and descriptions.
            // Every other combination carries over the source's values.
            TreadDepth = source.IsStoreDescriptorSource && IsStoreExternalType ? Decimal.MinValue : source.TreadDepth;
            HasWheelCover = source.HasWheelCover;
            PneuDescription = source.IsStoreDescriptorSource && IsStoreExternalType ? String.Empty : source.PneuDescription;
            DiscDescription = source.IsStoreDescriptorSource && IsStoreExternalType ? String.Empty : source.DiscDescription;
            // Nested choice of location. Example: a source of type 10 with location 7 gives 7, and
            // the same source with no location and default 5 gives 5. A source of another type
            // with location 7 gives 5 when the default is 5, and 7 when the default is
            // Int32.MinValue.
            if (IsStoreExternalType) IDContactLocation = source.IsStoreExternalType ? source.IDContactLocation == Int32.MinValue ? defaultIDContactLocation : source.IDContactLocation : defaultIDContactLocation == Int32.MinValue ? source.IDContactLocation : defaultIDContactLocation;
            // A discarded copy remembers the type to restore: the source's own type when the
            // source is a source row, otherwise the source's remembered original.
            if (IsDiscardedExternalType) IDStoreExternalTypeOriginal = source.IsStoreDescriptorSource ? source.IDStoreExternalType : source.IDStoreExternalTypeOriginal;
        }

        #endregion

        #endregion

        #region Validation Rules

        /// <summary>
        /// Registers field rules. Location and tread depth are checked through custom rules that
        /// apply only to store-type rows.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            ValidationRules.AddRule(IDContactLocationRequired, new RuleArgs(IDContactLocationProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<Int32>, new RuleArgs(IDContactVehicleProperty));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PneuBrandModelProperty, 255));
            // The required check and the length check for the dimension are given priorities 0 and
            // 1, so the required check is ordered first.
            ValidationRules.AddRule(CommonRules.ValueRequired<String>, new RuleArgs(PneuDimensionProperty), 0);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PneuDimensionProperty, 255), 1);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DOTProperty, 50));
            // Tread depth is required for store rows at priority 0 and then checked against a
            // minimum of 0 at priority 1.
            ValidationRules.AddRule(TreadDepthRequired, new RuleArgs(TreadDepthProperty), 0);
            ValidationRules.AddRule(CommonRules.MinValue<Decimal>, new CommonRules.MinValueRuleArgs<Decimal>(TreadDepthProperty, 0), 1);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DiscTypeCodeProperty, 50));

            // A change of type also rechecks location and tread depth, because both rules depend
            // on IsStoreExternalType.
            ValidationRules.AddDependentProperty(IDStoreExternalTypeProperty, IDContactLocationProperty);
            ValidationRules.AddDependentProperty(IDStoreExternalTypeProperty, TreadDepthProperty);
        }

        private static RuleResult IDContactLocationRequired(Object target, RuleArgs e)
        {
            // Rows of other types pass without checking, because their location is neither
            // editable nor needed.
            return ((OrderOutFlowStoreExternal)target).IsStoreExternalType ? CommonRules.ValueRequired<Int32>(target, e) : RuleResult.Success;
        }

        private static RuleResult TreadDepthRequired(Object target, RuleArgs e)
        {
            // Tread depth is required only in the store. Other types succeed through the boolean
            // conversion to RuleResult.
            return ((OrderOutFlowStoreExternal)target).IsStoreExternalType ? CommonRules.ValueRequired<Decimal>(target, e) : (RuleResult)true;
        }


        /// <summary>
        /// These rows carry no price or amount validation; this matches CalcVAT and
        /// HasFlowPriceCollection returning false.
        /// </summary>
        protected override RuleResult ValidateAmountValue(RuleArgs e)
        {
            return RuleResult.Success;
        }

        protected override RuleResult ValidatePriceRequired(RuleArgs e)
        {
            return RuleResult.Success;
        }

        protected override RuleResult ValidatePriceUnitNotEqualsZero(RuleArgs e)
        {
            return RuleResult.Success;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds criteria with a fixed object type code and the caller's values, including the
        /// movement type and the vehicle, which Create loads.
        /// </summary>
        internal static OrderOutFlowStoreExternal New(Int32 idDoc, Int32 rowNumber, Int32 idItem, Int32 idUnitRole, Int32 idTaxRule, DateTime vatDate, Decimal amount, Int32 idStore, Int32 idStoreExternalType, Int32 idContactVehicle)
        {
            return New(new Criteria(20090, idDoc, rowNumber, idItem, idUnitRole, idTaxRule, vatDate, amount, idStore, idStoreExternalType, idContactVehicle));
        }

        internal static Task<OrderOutFlowStoreExternal> NewAsync(Int32 idDoc, Int32 rowNumber, Int32 idItem, Int32 idUnitRole, Int32 idTaxRule, DateTime vatDate, Decimal amount, Int32 idStore, Int32 idStoreExternalType, Int32 idContactVehicle)
        {
            // The asynchronous path always goes through the data portal, with the same criteria as
            // New.
            return DataPortal.CreateAsync<OrderOutFlowStoreExternal>(new Criteria(20090, idDoc, rowNumber, idItem, idUnitRole, idTaxRule, vatDate, amount, idStore, idStoreExternalType, idContactVehicle));
        }

        private static OrderOutFlowStoreExternal New(Criteria criteria)
        {
            // On the server the object is built and created directly. Elsewhere creation is routed
            // through the data portal, which ends in the Create override either way.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                OrderOutFlowStoreExternal obj = new OrderOutFlowStoreExternal();
                obj.Create(criteria);
                return obj;
            }
            return DataPortal.Create<OrderOutFlowStoreExternal>(criteria);
        }

        /// <summary>
        /// Factory method. Fetches the specified criteria.
        /// </summary>
        /// <param name="map">DataMap containing data.</param>
        /// <returns>A reference to the fetched object.</returns>
        internal static OrderOutFlowStoreExternal Get(DataMap map)
        {
            // Wraps already loaded data; no data portal call is made here.
            return new OrderOutFlowStoreExternal(map);
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Creation criteria that add the movement type and vehicle to the base flow criteria, so
        /// Create can load them.
        /// </summary>
        [Serializable]
        private class Criteria : FlowItemRestStore<OrderOutFlowStoreExternal>.Criteria
        {
            #region Properties

            private static IPropertyInfo<Int32> IDStoreExternalTypeProperty = RegisterProperty<Int32>(p => ((Criteria)p).IDStoreExternalType);
            /// <summary>
            /// ID Typu pohybu na skladě
            /// </summary>
            public Int32 IDStoreExternalType
            {
                get { return ReadProperty(IDStoreExternalTypeProperty); }
                private set { LoadProperty(IDStoreExternalTypeProperty, value); }
            }

            private static IPropertyInfo<Int32> IDContactVehicleProperty = RegisterProperty<Int32>(p => ((Criteria)p).IDContactVehicle);
            /// <summary>
            /// ID vozidla
            /// </summary>
            public Int32 IDContactVehicle
            {
                get { return ReadProperty(IDContactVehicleProperty); }
                private set { LoadProperty(IDContactVehicleProperty, value); }
            }

            #endregion

            /// <summary>Constructor</summary>
            public Criteria(Int32 idObjectType, Int32 idDoc, Int32 rowNumber, Int32 idItem, Int32 idUnitRole, Int32 idTaxRule,
                DateTime vatDate, Decimal amount, Int32 idStore, Int32 idStoreExternalType, Int32 idContactVehicle) :
                base(Int32.MinValue, idObjectType, idDoc, rowNumber, idItem, idUnitRole, idTaxRule, vatDate, amount, idStore)
            {
                // Loaded without change tracking. The first base argument is passed as
                // Int32.MinValue.
                this.IDStoreExternalType = idStoreExternalType;
                this.IDContactVehicle = idContactVehicle;
            }

            #region Serialization

            /// <summary>
            /// Deserialization constructor; the added values travel through the base serialization.
            /// </summary>
            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {}
            #endregion
        }

        #endregion

        #region DataPortal

        #region Create

        protected override void Create(Flow<OrderOutFlowStoreExternal>.Criteria baseCriteria)
        {
            // The cast requires criteria built by this class's factory methods; any other criteria
            // type throws.
            Criteria criteria = (Criteria)baseCriteria;

            base.Create(baseCriteria);
            // Type and vehicle are loaded after base.Create, so base initialisation does not
            // overwrite them.
            LoadProperty(IDStoreExternalTypeProperty, criteria.IDStoreExternalType);
            LoadProperty(IDContactVehicleProperty, criteria.IDContactVehicle);

            // All rules are run once after loading, so a new row shows its broken rules straight
            // away.
            ValidationRules.CheckRules();
        }

        #endregion

        #region Fetch

        protected override void Fetch(DataMap map)
        {
            // No extra columns are read here; all mapping is left to the base class.
            base.Fetch(map);
        }

        #endregion

        #region Update

        internal override void Update()
        {
            // A row that is not dirty is skipped entirely, including the store and wheel writes.
            if (!IsDirty) { return; }

            base.Update(); // Druh pohybu musí být už uložen

            if (!IsDeleted)
            {
                // A non-store row that has no descriptor yet must first be booked into the store
                // at the store's transfer location. Example: a vehicle row with amount 4 first
                // writes +4 as type 10, which yields a descriptor, and then -4 as type 20 with
                // that descriptor.
                Boolean swap = !IsStoreExternalType && IDStoreDescriptor == Int32.MinValue;
                Int32 idContactLocation = swap ? GetTransferIDContactLocation() : IDContactLocation;

                // když probíhá transfer nebo záznam o zadávákovi (vzorek).
                if (swap) { UpdateStore(10, idContactLocation); }

                // Writes the row's own movement. For store rows the sign is positive, for others
                // negative; see UpdateStore.
                UpdateStore(IDStoreExternalType, idContactLocation);

                // Runs last, because it needs the descriptor id that UpdateStore may have just
                // read back.
                UpdateWheel();
            }

            // Reached also for deleted rows, after the base update.
            MarkOld();
        }

        /// <summary>
        /// Writes one store movement through the stored procedure and takes the descriptor id back
        /// from the same map. Calling it twice, as Update does, lets the second call reuse the id
        /// from the first.
        /// </summary>
        private void UpdateStore(int idStoreExternalType, int idContactLocation)
        {
            IPersister persistenceService = ServiceProvider.GetService<IPersister>();

            // Store movements (type 10) add to the store and all other types subtract. Example:
            // amount 3 gives 3 for type 10 and -3 for type 20 or 30.
            Decimal amount = idStoreExternalType == 10 ? this.Amount : -this.Amount;

            // The descriptor and location entries are declared with an explicit Int32 type
            // mapping. The descriptor entry is read back after Execute.
            DataMap map = new DataMap(10) {
                { "IDFlow", this.ID },
                { "IDStore", this.IDStore },
                { "FlowAmount", amount },
                { "Amount", amount },
                { "IDUnit", this.IDUnit },
                { new DataMapping("IDStoreDescriptor", typeof(Int32)), this.IDStoreDescriptor },
                { new DataMapping("IDContactLocation", typeof(Int32)), idContactLocation }, //adresa prodavače
                { "IDItem", this.IDItem },
                { "IDStoreExternalType", idStoreExternalType },
                { "IDStoreDescriptorSource", this.IDStoreDescriptorSource }
              };

            persistenceService.Execute("pOrderOutExternalFlowStore_IU", map);
            // The value is written with LoadProperty, so the row is not marked changed by this
            // write-back.
            LoadProperty(IDStoreDescriptorProperty, (Int32)map["IDStoreDescriptor"]);
        }

        /// <summary>
        /// Saves the tyre and wheel details under the row's current descriptor id; it must run
        /// after UpdateStore.
        /// </summary>
        private void UpdateWheel()
        {
            IPersister persistenceService = ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap(11) {
                { "IDStoreDescriptor", this.IDStoreDescriptor },
                { "IDContactVehicle", this.IDContactVehicle },
                { "IDSeason", this.IDSeason },
                { "PneuBrandModel", this.PneuBrandModel },
                { "PneuDimension", this.PneuDimension },
                { "PneuDescription", this.PneuDescription },
                { "DOT", this.DOT },
                { "TreadDepth", this.TreadDepth },
                { "DiscTypeCode", this.DiscTypeCode },
                { "DiscDescription", this.DiscDescription },
                { "HasWheelCover", this.HasWheelCover }
            };

            // One call per save, carrying every detail field, including the season and the
            // vehicle.
            persistenceService.Execute("pStoreDescriptorVehicleWheel_IU", map);
        }

        #endregion

        #endregion
    }
}
