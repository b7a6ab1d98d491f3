using System;
using BRATEREX.Library.Properties;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Read-only summary of one document, built from a single row. Every public setter is internal,
    /// so only this library can change values after loading. The class is Serializable so instances
    /// can be passed across process boundaries.
    /// </summary>
    [System.Serializable]
    public sealed class DocExtData : BusinessBase<DocExtData>
    {
        #region Static

        /// <summary>
        /// Factory used inside the library to wrap one data row. Each call creates a new object,
        /// and that object is already in the not-new, not-dirty state when it is returned.
        /// </summary>
        internal static DocExtData Get(DataMap map)
        {
            return new DocExtData(map);
        }

        #endregion

        #region Property Definitions

        #region Doc_IDDocType

        /// <summary>
        /// Property definition for IDDoc.
        /// </summary>
        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

        /// <summary>
        /// Gets IDDoc.
        /// </summary>
        public int IDDoc => ReadProperty<int>(IDDocProperty);

        #endregion

        #region Doc_IDDocType

        /// <summary>
        /// Property definition for IDDocType.
        /// </summary>
        private static IPropertyInfo<int> IDDocTypeProperty = RegisterProperty<int>(p => p.IDDocType, Resources.Doc_IDDocType);

        /// <summary>
        /// Gets IDDocType.
        /// </summary>
        public int IDDocType => ReadProperty<int>(IDDocTypeProperty);

        #endregion

        #region Doc_IDDocType

        /// <summary>
        /// Property definition for TypeIcon.
        /// </summary>
        private static IPropertyInfo<string> TypeIconProperty = RegisterProperty<string>(p => p.TypeIcon, Resources.Doc_IDDocType, new Fetch(false));

        /// <summary>
        /// Gets string with the TypeIcon.
        /// </summary>
        public string TypeIcon
        {
            // Properties registered with new Fetch(false) are left out of FetchValues, so the map
            // does not fill them. The internal setter is the only way they get a value, and they
            // keep their default until the library sets them.
            get { return ReadProperty<string>(TypeIconProperty); }
            // LoadProperty stores the value without marking the object dirty or running rules, so
            // setting a display value leaves the loaded state unchanged.
            internal set { LoadProperty<string>(TypeIconProperty, value); }
        }

        #endregion

        #region Doc_IDDocType

        /// <summary>
        /// Property definition for TypeName.
        /// </summary>
        private static IPropertyInfo<string> TypeNameProperty = RegisterProperty<string>(p => p.TypeName, Resources.Doc_IDDocType, new Fetch(false));

        /// <summary>
        /// Gets string with the TypeName.
        /// </summary>
        public string TypeName
        {
            // Not filled from the map because of Fetch(false). It shares the label of IDDocType,
            // so lists show this name under the same caption as the id.
            get { return ReadProperty<string>(TypeNameProperty); }
            internal set { LoadProperty<string>(TypeNameProperty, value); }
        }

        #endregion

        #region Doc_IDState

        /// <summary>
        /// Property definition for StateIcon.
        /// </summary>
        private static IPropertyInfo<string> StateIconProperty = RegisterProperty<string>(p => p.StateIcon, Resources.Doc_IDState, new Fetch(false));

        /// <summary>
        /// Gets string with the StateIcon.
        /// </summary>
        public string StateIcon
        {
            // Not filled from the map because of Fetch(false). The library sets it afterwards
            // through the internal setter.
            get { return ReadProperty<string>(StateIconProperty); }
            internal set { LoadProperty<string>(StateIconProperty, value); }
        }

        #endregion

        #region Doc_IDState

        /// <summary>
        /// Property definition for IDState.
        /// </summary>
        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, Resources.Doc_IDState);

        /// <summary>
        /// Gets IDState.
        /// </summary>
        public int IDState => ReadProperty<int>(IDStateProperty);

        #endregion

        #region Object_IDUserCreate

        /// <summary>
        /// Property definition for IDUserCreate.
        /// </summary>
        private static IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, Resources.Object_IDUserCreate);

        /// <summary>
        /// Gets IDUserCreate.
        /// </summary>
        public int IDUserCreate => ReadProperty<int>(IDUserCreateProperty);

        #endregion

        #region Object_IDUserCreate

        /// <summary>
        /// Property definition for UserCreateName.
        /// </summary>
        private static IPropertyInfo<string> UserCreateNameProperty = RegisterProperty<string>(p => p.UserCreateName, Resources.Object_IDUserCreate, new Fetch(false));

        /// <summary>
        /// Gets string with the UserCreateName.
        /// </summary>
        public string UserCreateName
        {
            // Not filled from the map because of Fetch(false). It uses the same label as
            // IDUserCreate, so the name can stand in for the id in displays.
            get { return ReadProperty<string>(UserCreateNameProperty); }
            internal set { LoadProperty<string>(UserCreateNameProperty, value); }
        }

        #endregion

        #region Object_CreateTime

        /// <summary>
        /// Property definition for CreateTime.
        /// </summary>
        private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.Object_CreateTime);

        /// <summary>
        /// Gets CreateTime.
        /// </summary>
        public DateTime CreateTime => ReadProperty<DateTime>(CreateTimeProperty);

        #endregion

        #region Object_IDUserModify

        /// <summary>
        /// Property definition for IDUserModify.
        /// </summary>
        private static IPropertyInfo<int> IDUserModifyProperty = RegisterProperty<int>(p => p.IDUserModify, Resources.Object_IDUserModify);

        /// <summary>
        /// Gets IDUserModify.
        /// </summary>
        public int IDUserModify => ReadProperty<int>(IDUserModifyProperty);

        #endregion

        #region Object_IDUserModify

        /// <summary>
        /// Property definition for UserModifyName.
        /// </summary>
        private static IPropertyInfo<string> UserModifyNameProperty = RegisterProperty<string>(p => p.UserModifyName, Resources.Object_IDUserModify, new Fetch(false));

        /// <summary>
        /// Gets string with the UserModifyName.
        /// </summary>
        public string UserModifyName
        {
            // Not filled from the map because of Fetch(false). It carries the same label as
            // IDUserModify.
            get { return ReadProperty<string>(UserModifyNameProperty); }
            internal set { LoadProperty<string>(UserModifyNameProperty, value); }
        }

        #endregion

        #region Object_ModifyTime

        /// <summary>
        /// Property definition for ModifyTime.
        /// </summary>
        private static IPropertyInfo<DateTime> ModifyTimeProperty = RegisterProperty<DateTime>(p => p.ModifyTime, Resources.Object_ModifyTime);

        /// <summary>
        /// Gets ModifyTime.
        /// </summary>
        public DateTime ModifyTime => ReadProperty<DateTime>(ModifyTimeProperty);

        #endregion

        #region Doc_IDOwnerCompany

        /// <summary>
        /// Property definition for IDOwnerCompany.
        /// </summary>
        private static IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany, Resources.Doc_IDOwnerCompany);

        /// <summary>
        /// Gets IDOwnerCompany.
        /// </summary>
        public int IDOwnerCompany => ReadProperty<int>(IDOwnerCompanyProperty);

        #endregion

        #region Doc_IDOwnerBranch

        /// <summary>
        /// Property definition for IDOwnerBranch.
        /// </summary>
        private static IPropertyInfo<int> IDOwnerBranchProperty = RegisterProperty<int>(p => p.IDOwnerBranch, Resources.Doc_IDOwnerBranch);

        /// <summary>
        /// Gets IDOwnerBranch.
        /// </summary>
        public int IDOwnerBranch => ReadProperty<int>(IDOwnerBranchProperty);

        #endregion

        #region Doc_IDOwnerBranch

        /// <summary>
        /// Property definition for BranchName.
        /// </summary>
        private static IPropertyInfo<string> BranchNameProperty = RegisterProperty<string>(p => p.BranchName, Resources.Doc_IDOwnerBranch, new Fetch(false));

        /// <summary>
        /// Gets string with the BranchName.
        /// </summary>
        public string BranchName
        {
            // Not filled from the map because of Fetch(false). It carries the same label as
            // IDOwnerBranch.
            get { return ReadProperty<string>(BranchNameProperty); }
            internal set { LoadProperty<string>(BranchNameProperty, value); }
        }

        #endregion

        #region Object_IDAttribute

        /// <summary>
        /// Property definition for IDAttribute.
        /// </summary>
        private static IPropertyInfo<int> IDAttributeProperty = RegisterProperty<int>(p => p.IDAttribute, Resources.Object_IDAttribute);

        /// <summary>
        /// Gets IDAttribute.
        /// </summary>
        public int IDAttribute => ReadProperty<int>(IDAttributeProperty);

        #endregion

        #region Object_IDAttribute

        /// <summary>
        /// Property definition for AttributeIcon.
        /// </summary>
        private static IPropertyInfo<string> AttributeIconProperty = RegisterProperty<string>(p => p.AttributeIcon, Resources.Object_IDAttribute, new Fetch(false));

        /// <summary>
        /// Gets string with the AttributeIcon.
        /// </summary>
        public string AttributeIcon
        {
            // Not filled from the map because of Fetch(false). It is set later through the
            // internal setter.
            get { return ReadProperty<string>(AttributeIconProperty); }
            internal set { LoadProperty<string>(AttributeIconProperty, value); }
        }

        #endregion

        #region Object_IDAttribute

        /// <summary>
        /// Property definition for AttributeName.
        /// </summary>
        private static IPropertyInfo<string> AttributeNameProperty = RegisterProperty<string>(p => p.AttributeName, Resources.Object_IDAttribute, new Fetch(false));

        /// <summary>
        /// Gets string with the AttributeName.
        /// </summary>
        public string AttributeName
        {
            // Not filled from the map because of Fetch(false). It carries the same label as
            // IDAttribute.
            get { return ReadProperty<string>(AttributeNameProperty); }
            internal set { LoadProperty<string>(AttributeNameProperty, value); }
        }

        #endregion

        #region DocBiz_IDDocCancelReasonType

        /// <summary>
        /// Property definition for IDDocCancelReasonType.
        /// </summary>
        private static IPropertyInfo<int> IDDocCancelReasonTypeProperty = RegisterProperty<int>(p => p.IDDocCancelReasonType, Resources.DocBiz_IDDocCancelReasonType);

        /// <summary>
        /// Gets IDDocCancelReasonType.
        /// </summary>
        public int IDDocCancelReasonType => ReadProperty<int>(IDDocCancelReasonTypeProperty);

        #endregion

        #region DocBiz_IDDocCancelReasonType

        /// <summary>
        /// Property definition for DocCancelReasonTypeName.
        /// </summary>
        private static IPropertyInfo<string> DocCancelReasonTypeNameProperty = RegisterProperty<string>(p => p.DocCancelReasonTypeName, Resources.DocBiz_IDDocCancelReasonType, new Fetch(false));

        /// <summary>
        /// Gets string with the DocCancelReasonTypeName.
        /// </summary>
        public string DocCancelReasonTypeName
        {
            // Not filled from the map because of Fetch(false). It carries the same label as
            // IDDocCancelReasonType.
            get { return ReadProperty<string>(DocCancelReasonTypeNameProperty); }
            internal set { LoadProperty<string>(DocCancelReasonTypeNameProperty, value); }
        }

        #endregion

        #region DocBiz_DocCancelReasonNote

        /// <summary>
        /// Property definition for DocCancelReasonNote.
        /// </summary>
        private static IPropertyInfo<string> DocCancelReasonNoteProperty = RegisterProperty<string>(p => p.DocCancelReasonNote, Resources.DocBiz_DocCancelReasonNote);

        /// <summary>
        /// Gets DocCancelReasonNote.
        /// </summary>
        public string DocCancelReasonNote => ReadProperty<string>(DocCancelReasonNoteProperty);

        #endregion

        #region DocPrice_IDCurrency

        /// <summary>
        /// Property definition for IDCurrency.
        /// </summary>
        private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, Resources.DocPrice_IDCurrency);

        /// <summary>
        /// Gets IDCurrency.
        /// </summary>
        public int IDCurrency => ReadProperty<int>(IDCurrencyProperty);

        #endregion

        #region DocPrice_IDCurrency

        /// <summary>
        /// Property definition for CurrencyCode.
        /// </summary>
        private static IPropertyInfo<string> CurrencyCodeProperty = RegisterProperty<string>(p => p.CurrencyCode, Resources.DocPrice_IDCurrency, new Fetch(false));

        /// <summary>
        /// Gets string with the CurrencyCode.
        /// </summary>
        public string CurrencyCode
        {
            // Not filled from the map because of Fetch(false). It carries the same label as
            // IDCurrency.
            get { return ReadProperty<string>(CurrencyCodeProperty); }
            internal set { LoadProperty<string>(CurrencyCodeProperty, value); }
        }

        #endregion

        #region DocExtData_DocDate

        /// <summary>
        /// Property definition for DocDate.
        /// </summary>
        private static IPropertyInfo<DateTime> DocDateProperty = RegisterProperty<DateTime>(p => p.DocDate, Resources.DocExtData_DocDate);

        /// <summary>
        /// Gets DocDate.
        /// </summary>
        public DateTime DocDate => ReadProperty<DateTime>(DocDateProperty);

        #endregion

        #region DocExtData_DPHDate

        /// <summary>
        /// Property definition for VATDate.
        /// </summary>
        private static IPropertyInfo<DateTime> VATDateProperty = RegisterProperty<DateTime>(p => p.VATDate, Resources.DocExtData_DPHDate);

        /// <summary>
        /// Gets VATDate.
        /// </summary>
        public DateTime VATDate => ReadProperty<DateTime>(VATDateProperty);

        #endregion

        #region DocExtData_DocNum

        /// <summary>
        /// Property definition for DocNum.
        /// </summary>
        private static IPropertyInfo<string> DocNumProperty = RegisterProperty<string>(p => p.DocNum, Resources.DocExtData_DocNum);

        /// <summary>
        /// Gets DocNum.
        /// </summary>
        public string DocNum => ReadProperty<string>(DocNumProperty);

        #endregion

        #region DocExtData_ReceivedNum

        /// <summary>
        /// Property definition for ReceivedNum.
        /// </summary>
        private static IPropertyInfo<string> ReceivedNumProperty = RegisterProperty<string>(p => p.ReceivedNum, Resources.DocExtData_ReceivedNum);

        /// <summary>
        /// Gets ReceivedNum.
        /// </summary>
        public string ReceivedNum => ReadProperty<string>(ReceivedNumProperty);

        #endregion

        #region DocExtData_SupplierDeliveryNum

        /// <summary>
        /// Property definition for SupplierDeliveryNum.
        /// </summary>
        private static IPropertyInfo<string> SupplierDeliveryNumProperty = RegisterProperty<string>(p => p.SupplierDeliveryNum, Resources.DocExtData_SupplierDeliveryNum);

        /// <summary>
        /// Gets SupplierDeliveryNum.
        /// </summary>
        public string SupplierDeliveryNum => ReadProperty<string>(SupplierDeliveryNumProperty);

        #endregion

        #region DocExtData_SupplierInvoiceNum

        /// <summary>
        /// Property definition for SupplierInvoiceNum.
        /// </summary>
        private static IPropertyInfo<string> SupplierInvoiceNumProperty = RegisterProperty<string>(p => p.SupplierInvoiceNum, Resources.DocExtData_SupplierInvoiceNum);

        /// <summary>
        /// Gets SupplierInvoiceNum.
        /// </summary>
        public string SupplierInvoiceNum => ReadProperty<string>(SupplierInvoiceNumProperty);

        #endregion

        #region DocExtData_VariableSymbol

        /// <summary>
        /// Property definition for VariableSymbol.
        /// </summary>
        private static IPropertyInfo<string> VariableSymbolProperty = RegisterProperty<string>(p => p.VariableSymbol, Resources.DocExtData_VariableSymbol);

        /// <summary>
        /// Gets VariableSymbol.
        /// </summary>
        public string VariableSymbol => ReadProperty<string>(VariableSymbolProperty);

        #endregion

        #region PrintResources_Total

        /// <summary>
        /// Property definition for DocPriceTotalExclVAT.
        /// </summary>
        private static IPropertyInfo<decimal> DocPriceTotalExclVATProperty = RegisterProperty<decimal>(p => p.DocPriceTotalExclVAT, Resources.PrintResources_Total);

        /// <summary>
        /// Gets DocPriceTotalExclVAT.
        /// </summary>
        public decimal DocPriceTotalExclVAT => ReadProperty<decimal>(DocPriceTotalExclVATProperty);

        #endregion

        #region PrintResources_PriceTotalInclVAT

        /// <summary>
        /// Property definition for DocPriceTotalInclVAT.
        /// </summary>
        private static IPropertyInfo<decimal> DocPriceTotalInclVATProperty = RegisterProperty<decimal>(p => p.DocPriceTotalInclVAT, Resources.PrintResources_PriceTotalInclVAT);

        /// <summary>
        /// Gets DocPriceTotalInclVAT.
        /// </summary>
        public decimal DocPriceTotalInclVAT => ReadProperty<decimal>(DocPriceTotalInclVATProperty);

        #endregion

        #region DocExtData_FlowItemCount

        /// <summary>
        /// Property definition for FlowItemCount.
        /// </summary>
        private static IPropertyInfo<decimal> FlowItemCountProperty = RegisterProperty<decimal>(p => p.FlowItemCount, Resources.DocExtData_FlowItemCount);

        /// <summary>
        /// Gets FlowItemCount.
        /// </summary>
        public decimal FlowItemCount => ReadProperty<decimal>(FlowItemCountProperty);

        #endregion

        #region FlowItem_Amount

        /// <summary>
        /// Property definition for FlowAmountSum.
        /// </summary>
        private static IPropertyInfo<decimal> FlowAmountSumProperty = RegisterProperty<decimal>(p => p.FlowAmountSum, Resources.FlowItem_Amount);

        /// <summary>
        /// Gets FlowAmountSum.
        /// </summary>
        public decimal FlowAmountSum => ReadProperty<decimal>(FlowAmountSumProperty);

        #endregion

        #region DocData_DocNote

        /// <summary>
        /// Property definition for DocNote.
        /// </summary>
        private static IPropertyInfo<string> DocNoteProperty = RegisterProperty<string>(p => p.DocNote, Resources.DocData_DocNote);

        /// <summary>
        /// Gets DocNote.
        /// </summary>
        public string DocNote => ReadProperty<string>(DocNoteProperty);

        #endregion

        #region Doc_NoteInternal

        /// <summary>
        /// Property definition for InternalNote.
        /// </summary>
        private static IPropertyInfo<string> InternalNoteProperty = RegisterProperty<string>(p => p.InternalNote, Resources.Doc_NoteInternal);

        /// <summary>
        /// Gets InternalNote.
        /// </summary>
        public string InternalNote => ReadProperty<string>(InternalNoteProperty);

        #endregion

        #region Doc_IDContact

        /// <summary>
        /// Property definition for IDContact.
        /// </summary>
        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        /// <summary>
        /// Gets IDContact.
        /// </summary>
        public int IDContact => ReadProperty<int>(IDContactProperty);

        #endregion

        #region DocFilter_IDContactTable

        /// <summary>
        /// Property definition for ContactName.
        /// </summary>
        private static IPropertyInfo<string> ContactNameProperty = RegisterProperty<string>(p => p.ContactName, Resources.DocFilter_IDContactTable);

        /// <summary>
        /// Gets ContactName.
        /// </summary>
        public string ContactName => ReadProperty<string>(ContactNameProperty);

        #endregion

        #region ContactCompany_NumID

        /// <summary>
        /// Property definition for ContactNumID.
        /// </summary>
        private static IPropertyInfo<string> ContactNumIDProperty = RegisterProperty<string>(p => p.ContactNumID, Resources.ContactCompany_NumID);

        /// <summary>
        /// Gets ContactNumID.
        /// </summary>
        public string ContactNumID => ReadProperty<string>(ContactNumIDProperty);

        #endregion

        #region Address_City

        /// <summary>
        /// Property definition for ContactCity.
        /// </summary>
        private static IPropertyInfo<string> ContactCityProperty = RegisterProperty<string>(p => p.ContactCity, Resources.Address_City);

        /// <summary>
        /// Gets ContactCity.
        /// </summary>
        public string ContactCity => ReadProperty<string>(ContactCityProperty);

        #endregion

        #region PartnerFilter_PhoneText

        /// <summary>
        /// Property definition for ContactPhone.
        /// </summary>
        private static IPropertyInfo<string> ContactPhoneProperty = RegisterProperty<string>(p => p.ContactPhone, Resources.PartnerFilter_PhoneText);

        /// <summary>
        /// Gets ContactPhone.
        /// </summary>
        public string ContactPhone => ReadProperty<string>(ContactPhoneProperty);

        #endregion

        #region ContactInfo_Email

        /// <summary>
        /// Property definition for ContactAddressNet.
        /// </summary>
        private static IPropertyInfo<string> ContactAddressNetProperty = RegisterProperty<string>(p => p.ContactAddressNet, Resources.ContactInfo_Email);

        /// <summary>
        /// Gets ContactAddressNet.
        /// </summary>
        public string ContactAddressNet => ReadProperty<string>(ContactAddressNetProperty);

        #endregion

        #region TransportOrderOut_WebShopName

        /// <summary>
        /// Property definition for IDWebShop.
        /// </summary>
        private static IPropertyInfo<int> IDWebShopProperty = RegisterProperty<int>(p => p.IDWebShop, Resources.TransportOrderOut_WebShopName);

        /// <summary>
        /// Gets IDWebShop.
        /// </summary>
        public int IDWebShop => ReadProperty<int>(IDWebShopProperty);

        #endregion

        #region TransportOrderOut_WebShopName

        /// <summary>
        /// Property definition for WebShopName.
        /// </summary>
        private static IPropertyInfo<string> WebShopNameProperty = RegisterProperty<string>(p => p.WebShopName, Resources.TransportOrderOut_WebShopName);

        /// <summary>
        /// Gets WebShopName.
        /// </summary>
        public string WebShopName => ReadProperty<string>(WebShopNameProperty);

        #endregion

        #region Transport_VehicleID

        /// <summary>
        /// Property definition for IDVehicle.
        /// </summary>
        private static IPropertyInfo<int> IDVehicleProperty = RegisterProperty<int>(p => p.IDVehicle, Resources.Transport_VehicleID);

        /// <summary>
        /// Gets IDVehicle.
        /// </summary>
        public int IDVehicle => ReadProperty<int>(IDVehicleProperty);

        #endregion

        #region ContactVehicle_SPZ

        /// <summary>
        /// Property definition for VehicleName.
        /// </summary>
        private static IPropertyInfo<string> VehicleNameProperty = RegisterProperty<string>(p => p.VehicleName, Resources.ContactVehicle_SPZ);

        /// <summary>
        /// Gets VehicleName.
        /// </summary>
        public string VehicleName => ReadProperty<string>(VehicleNameProperty);

        #endregion

        #region ContactVehicle_VIN

        /// <summary>
        /// Property definition for VehicleVIN.
        /// </summary>
        private static IPropertyInfo<string> VehicleVINProperty = RegisterProperty<string>(p => p.VehicleVIN, Resources.ContactVehicle_VIN);

        /// <summary>
        /// Gets VehicleVIN.
        /// </summary>
        public string VehicleVIN => ReadProperty<string>(VehicleVINProperty);

        #endregion

        #region Transport_VehicleID

        /// <summary>
        /// Property definition for VehicleDescr.
        /// </summary>
        private static IPropertyInfo<string> VehicleDescrProperty = RegisterProperty<string>(p => p.VehicleDescr, Resources.Transport_VehicleID);

        /// <summary>
        /// Gets VehicleDescr.
        /// </summary>
        public string VehicleDescr => ReadProperty<string>(VehicleDescrProperty);

        #endregion

        #region ContactVehicle_KMState

        /// <summary>
        /// Property definition for VehicleKMState.
        /// </summary>
        private static IPropertyInfo<int> VehicleKMStateProperty = RegisterProperty<int>(p => p.VehicleKMState, Resources.ContactVehicle_KMState);

        /// <summary>
        /// Gets VehicleKMState.
        /// </summary>
        public int VehicleKMState => ReadProperty<int>(VehicleKMStateProperty);

        #endregion

        #region ContactVehicle_IDContactDriver

        /// <summary>
        /// Property definition for VehicleDriverName.
        /// </summary>
        private static IPropertyInfo<string> VehicleDriverNameProperty = RegisterProperty<string>(p => p.VehicleDriverName, Resources.ContactVehicle_IDContactDriver);

        /// <summary>
        /// Gets VehicleDriverName.
        /// </summary>
        public string VehicleDriverName => ReadProperty<string>(VehicleDriverNameProperty);

        #endregion

        #region DocExtData_WorkPlanDateTimeFrom

        /// <summary>
        /// Property definition for WorkPlanDateTimeFrom.
        /// </summary>
        private static IPropertyInfo<DateTime> WorkPlanDateTimeFromProperty = RegisterProperty<DateTime>(p => p.WorkPlanDateTimeFrom, Resources.DocExtData_WorkPlanDateTimeFrom);

        /// <summary>
        /// Gets WorkPlanDateTimeFrom.
        /// </summary>
        public DateTime WorkPlanDateTimeFrom => ReadProperty<DateTime>(WorkPlanDateTimeFromProperty);

        #endregion

        #region DocExtData_DocFlag

        /// <summary>
        /// Property definition for DocFlag.
        /// </summary>
        private static IPropertyInfo<int> DocFlagProperty = RegisterProperty<int>(p => p.DocFlag, Resources.DocExtData_DocFlag);

        /// <summary>
        /// Gets DocFlag.
        /// </summary>
        public int DocFlag => ReadProperty<int>(DocFlagProperty);

        #endregion

        #region DocExtData_DocFlag

        /// <summary>
        /// Property definition for DocFlagName.
        /// </summary>
        private static IPropertyInfo<string> DocFlagNameProperty = RegisterProperty<string>(p => p.DocFlagName, Resources.DocExtData_DocFlag, new Fetch(false));

        /// <summary>
        /// Gets string with the DocFlagName.
        /// </summary>
        public string DocFlagName
        {
            // Not filled from the map because of Fetch(false). It carries the same label as
            // DocFlag.
            get { return ReadProperty<string>(DocFlagNameProperty); }
            internal set { LoadProperty<string>(DocFlagNameProperty, value); }
        }

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// The only constructor that fills the object, used by Get. Because it is private, a map is
        /// the single way to build a populated record.
        /// </summary>
        private DocExtData(DataMap map)
        {
            Fetch(map);
        }


        /// <summary>
        /// Parameterless constructor kept private so outside code cannot create an empty record;
        /// instances come only from Get or from deserialization.
        /// </summary>
        private DocExtData()
        {

        }

        #endregion

        #region Type-Specific Implementation

        /// <summary>
        /// Deserialization constructor required by the Serializable attribute. It hands state back
        /// to the base class so registered property values survive serialization, and it must keep
        /// this exact signature.
        /// </summary>
        private DocExtData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
        {
        }

        #endregion

        #region Fetch method

        /// <summary>
        /// Loads the object from one data row. The map is not checked here; if it is null or lacks
        /// a column, the outcome depends on FetchValues.
        /// </summary>
        private void Fetch(DataMap map)
        {
            // Fills every registered property from the map in one pass. This must run before
            // MarkOld, so the loaded values become the clean state rather than a change.
            FetchValues(map);
            // Marks the object as not new and not dirty right after loading, so values taken from
            // the row do not count as pending edits. Leaving this out would make every fetched
            // record look like a new object that still needs saving.
            MarkOld();
        }

        #endregion
    }
}
