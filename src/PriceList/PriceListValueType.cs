/*
 * Defines a price list value type as a business object whose fields are registered properties,
 * read and written through ReadProperty, SetProperty and LoadProperty. Instances are built only
 * from a DataMap through the static Get factory, which loads the map's values and then calls
 * MarkOld; the collection class passes Get as its child factory. Tax type IDs arrive as an XML
 * string that the nested one-way converter turns into a list, and HasVAT reads and edits that list
 * in place. Validation requires the IDs and names, limits their length and format, and requires a
 * calculation type only for calculated sources, which matches the read restriction in
 * CanReadProperty.
 */
using System;
using System.Collections.Generic;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using BRATEREX.Library.Properties;
using AvalancheX.Tools;
using System.Runtime.Serialization;
using System.Linq;
using System.Xml;
using XmlConvert = System.Xml.XmlConvert;
using System.Xml.Linq;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceListValueType : BusinessBase<PriceListValueType>, IDialEntry
    {
        #region Item attributes

        private static int _lastNewIDPriceListValueType;

        /// <summary>
        /// Registered with Insert(false) and Update(false) metadata, and exposed below through a
        /// getter only, like Counter.
        /// </summary>
        private static readonly IPropertyInfo<int> IDPriceListValueTypeProperty =
            RegisterProperty<int>(p => p.IDPriceListValueType, new IPropertyMetadata[] {
                    new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false)});

        public int IDPriceListValueType
        {
            get { return ReadProperty(IDPriceListValueTypeProperty); }
        }

        private static readonly IPropertyInfo<int> IDPriceListValueKindProperty =
            RegisterProperty<int>(p => p.IDPriceListValueKind, Resources.PriceListValueType_IDPriceListValueKind);

        /// <summary>
        /// ID vrste vrednosti cenovnika
        /// </summary>
        public int IDPriceListValueKind
        {
            get { return ReadProperty(IDPriceListValueKindProperty); }
            set { SetProperty(IDPriceListValueKindProperty, value); }
        }


        /// <summary>
        /// Exposed through a getter only, yet this value controls both whether IDPriceListCalcType
        /// can be read and whether CalcTypeRequired demands a calculation type.
        /// </summary>
        private static readonly IPropertyInfo<int> IDPriceListValueSourceProperty =
            RegisterProperty<int>(p => p.IDPriceListValueSource, Resources.PriceListValueType_IDPriceListValueSource);

        /// <summary>
        /// ID izvora vrednosti cenovnika
        /// </summary>
        public int IDPriceListValueSource
        {
            get { return ReadProperty(IDPriceListValueSourceProperty); }
        }

        /// <summary>
        /// Unlike the other properties, this one carries a Mapping("Code") entry, which pairs the
        /// property with the name Code.
        /// </summary>
        private static readonly IPropertyInfo<string> PriceListValueTypeCodeProperty =
            RegisterProperty<string>(p => p.PriceListValueTypeCode, Resources.PriceListValueType_Code,
            new PropertyMetadata.Mapping("Code"));

        /// <summary>
        /// Šifra tipa vrednosti cenovnika
        /// </summary>
        public string PriceListValueTypeCode
        {
            get { return ReadProperty(PriceListValueTypeCodeProperty); }
            set { SetProperty(PriceListValueTypeCodeProperty, value); }
        }

        private static readonly IPropertyInfo<string> ShortNameProperty =
            RegisterProperty<string>(p => p.ShortName, Resources.PriceListValueType_ShortName);

        /// <summary>
        /// Kratak naziv
        /// </summary>
        public string ShortName
        {
            get { return ReadProperty(ShortNameProperty); }
            set { SetProperty(ShortNameProperty, value); }
        }

        private static readonly IPropertyInfo<string> NameProperty =
            RegisterProperty<string>(p => p.Name, Resources.PriceListValueType_Name);

        /// <summary>
        /// Naziv
        /// </summary>
        public string Name
        {
            get { return ReadProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        /// <summary>
        /// CalcTypeRequired treats int.MinValue in this property as "not set".
        /// </summary>
        private static readonly IPropertyInfo<int> IDPriceListCalcTypeProperty =
            RegisterProperty<int>(p => p.IDPriceListCalcType, Resources.PriceListValueType_IDPriceListCalcType);

        /// <summary>
        /// ID tipa proračuna
        /// </summary>
        public int IDPriceListCalcType
        {
            get { return ReadProperty(IDPriceListCalcTypeProperty); }
            set { SetProperty(IDPriceListCalcTypeProperty, value); }
        }

        private static readonly IPropertyInfo<string> DescriptionProperty =
            RegisterProperty<string>(p => p.Description, Resources.PriceListValueType_Description);

        /// <summary>
        /// Opis
        /// </summary>
        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        private static readonly IPropertyInfo<bool> IsSystemProperty =
            RegisterProperty<bool>(p => p.IsSystem, Resources.PriceListValueType_IsSystem);

        public bool IsSystem
        {
            get { return ReadProperty(IsSystemProperty); }
            set { SetProperty(IsSystemProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDOwnerProperty =
            RegisterProperty<int>(p => p.IDOwner, Resources.PriceListValueType_IDOwner);

        /// <summary>
        /// ID vlasnika
        /// </summary>
        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
        }

        private static readonly IPropertyInfo<int> CounterProperty =
            RegisterProperty<int>(p => p.Counter, Resources.PriceListValueType_Counter,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Brojač zapisa
        /// </summary>
        public int Counter
        {
            get { return ReadProperty(CounterProperty); }
        }

        /// <summary>
        /// Fetched through IDTaxTypeXmlConverter, so the stored XML string becomes a list of
        /// integer tax type IDs.
        /// </summary>
        private static readonly IPropertyInfo<List<int>> IDTaxTypeTableProperty =
            RegisterProperty<List<int>>(p => p.IDTaxTypeTable, Resources.PriceListValueType_IDTaxTypeTable,
            new PropertyMetadata.Fetch() { Converter = IDTaxTypeXmlConverter.Instance});

        public List<int> IDTaxTypeTable
        {
            get
            {
                // If FieldManager reports no value yet, an empty list is loaded first, so HasVAT
                // and other callers can call Contains, Add or Remove on the result.
                if (!FieldManager.FieldHasValue(IDTaxTypeTableProperty))
                    LoadProperty(IDTaxTypeTableProperty, new List<int>());

                return ReadProperty(IDTaxTypeTableProperty);
            }
            set { SetProperty(IDTaxTypeTableProperty, value); }
        }

        /// <summary>
        /// HasVAT is registered with Fetch, Insert and Update all false, and its getter never reads
        /// this field; the value is always derived from IDTaxTypeTable.
        /// </summary>
        private static readonly IPropertyInfo<bool> HasVATProperty =
            RegisterProperty<bool>(p => p.HasVAT, Resources.PriceListValueType_HasVAT,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        public bool HasVAT
        {
            get { return IDTaxTypeTable.Contains((int)BRATEREX.Library.Enum.TaxType.VAT); }
            // The list is changed in place rather than through SetProperty, and HasVAT change
            // notification is raised only when membership actually changes; for example, setting
            // true on [2] adds the VAT ID and notifies, and setting true again does nothing.
            set
            {
                if (value)
                {
                    if (!IDTaxTypeTable.Contains((int)BRATEREX.Library.Enum.TaxType.VAT))
                    {
                        IDTaxTypeTable.Add((int)BRATEREX.Library.Enum.TaxType.VAT);
                        OnPropertyChanged("HasVAT");
                    }
                }
                else
                {
                    if (IDTaxTypeTable.Contains((int)BRATEREX.Library.Enum.TaxType.VAT))
                    {
                        // List.Remove drops only the first matching entry, but this setter never
                        // adds a second copy, because of the Contains check above.
                        IDTaxTypeTable.Remove((int)BRATEREX.Library.Enum.TaxType.VAT);
                        OnPropertyChanged("HasVAT");
                    }
                }
            }
        }

        private static readonly IPropertyInfo<int> IDPriceRoundRoleProperty =
            RegisterProperty<int>(p => p.IDPriceRoundRole, Resources.PriceListValueType_IDPriceRoundRole);

        /// <summary>
        /// ID vrste inkrementa
        /// </summary>
        public int IDPriceRoundRole
        {
            get { return ReadProperty(IDPriceRoundRoleProperty); }
            set { SetProperty(IDPriceRoundRoleProperty, value); }
        }
        #endregion

        #region Item properties

        /// <summary>
        /// Da li je promenljivo
        /// </summary>
        public bool IsEditable
        {
            get
            {
                // True only when Counter is 0 and the record's owner equals the signed-in user's
                // owner; a record with a nonzero Counter is never editable, even for its own
                // owner.
                return ((Counter == 0) && (IDOwner == ApplicationContext.User.Identity.IDOwner));
            }
        }

        public string FullName
        {
            // ShortName "PDV" and Name "Tax" give "PDV - Tax"; a null part formats as an empty
            // string, giving for example " - Tax".
            get { return string.Format("{0} - {1}", ShortName, Name); }
        }

        #endregion

        #region Item methods

        /// <summary>
        /// Adds one extra condition on top of the base permission: IDPriceListCalcType is readable
        /// only when the value source is Calculated, and every other property is left to the base
        /// answer.
        /// </summary>
        public override bool CanReadProperty(string propertyName)
        {
            bool retVal = base.CanReadProperty(propertyName);
            if (propertyName == "IDPriceListCalcType")
            {
                retVal = retVal && (IDPriceListValueSource == (int)BRATEREX.Library.Enum.PriceListValueSource.Calculated);
            }
            return retVal;
        }
        #endregion

        #region Object overloads

        #endregion

        #region Item data access

        /// <summary>
        /// Factory the collection uses for each row it reads; the private constructors leave it as
        /// the only way shown here to build an instance.
        /// </summary>
        internal static PriceListValueType Get(DataMap map)
        {
            return new PriceListValueType(map);
        }
        #endregion

        #region Constructors

        private PriceListValueType(DataMap map)
        {
            Fetch(map);
        }

        private PriceListValueType()
        {
            /* require use of factory method */
        }

        private PriceListValueType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            /* used by async server code for returning results */
        }

        /// <summary>
        /// MarkOld is called only after FetchValues has copied the map into the fields.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
        #endregion

        #region Business methods

        protected override void AddBusinessRules()
        {
            // The three integer IDs get required rules with no stage argument, unlike the string
            // rules below.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDPriceListValueKindProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDPriceListValueSourceProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDPriceRoundRoleProperty));

            // Code, short name and name are required at the OnLocalAndServer stage, while their
            // length limits below run only at the OnLocal stage.
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(PriceListValueTypeCodeProperty), (int)BRATEREX.Library.ValidatonStages.OnLocalAndServer);
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(ShortNameProperty), (int)BRATEREX.Library.ValidatonStages.OnLocalAndServer);
            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(NameProperty), (int)BRATEREX.Library.ValidatonStages.OnLocalAndServer);

            ValidationRules.AddRule(CommonRules.StringMaxLength,
                new CommonRules.MaxLengthRuleArgs(PriceListValueType.PriceListValueTypeCodeProperty, 50),
                (int)BRATEREX.Library.ValidatonStages.OnLocal);

            ValidationRules.AddRule(CommonRules.StringMaxLength,
                new CommonRules.MaxLengthRuleArgs(PriceListValueType.ShortNameProperty, 50),
                (int)BRATEREX.Library.ValidatonStages.OnLocal);

            ValidationRules.AddRule(CommonRules.StringMaxLength,
                new CommonRules.MaxLengthRuleArgs(PriceListValueType.NameProperty, 255),
                (int)BRATEREX.Library.ValidatonStages.OnLocal);

            // The code may hold only ASCII letters and the short name no whitespace; both patterns
            // use *, so an empty string matches, and a null value counts as success through
            // SuccessResult.
            ValidationRules.AddRule(CommonRules.RegExMatch,
               new CommonRules.RegExRuleArgs(PriceListValueType.PriceListValueTypeCodeProperty,
                   @"^[a-zA-Z]*$", CommonRules.RegExRuleArgs.NullResultOptions.SuccessResult),
                    2);

            ValidationRules.AddRule(CommonRules.RegExMatch,
                new CommonRules.RegExRuleArgs(PriceListValueType.ShortNameProperty,
                    @"^[\S]*$", CommonRules.RegExRuleArgs.NullResultOptions.SuccessResult),
                    2);

            // CalcTypeRequired is a cross-field rule: it is attached to IDPriceListCalcType but
            // also reads IDPriceListValueSource.
            ValidationRules.AddRule(CalcTypeRequired, new RuleArgs(IDPriceListCalcTypeProperty));
        }

        /// <summary>
        /// Example: with source Calculated and calc type int.MinValue, the resource message is
        /// returned as the failure; with calc type 3 the rule passes; with any other source it
        /// passes whatever the calc type holds.
        /// </summary>
        private static RuleResult CalcTypeRequired(object target, RuleArgs e)
        {
            var control = target as PriceListValueType;
            if (control.IDPriceListValueSource.Equals((int)BRATEREX.Library.Enum.PriceListValueSource.Calculated))
            {
                if (control.IDPriceListCalcType.Equals(int.MinValue))
                    return Resources.PriceListValueType_CalcTypeRequired;
            }
            return true;
        }

        #endregion

        #region IDial

        /// <summary>
        /// ID and Value both return IDPriceListValueType, so a dial entry is identified and valued
        /// by the same key.
        /// </summary>
        public int ID
        {
            get { return IDPriceListValueType; }
        }

        public string Code
        {
            get { return PriceListValueTypeCode; }
        }

        public object Value
        {
            get { return IDPriceListValueType; }
        }

        public string DisplayText
        {
            get { return Name; }
        }

        public string Icon
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Property access by name for dial consumers goes through the base GetInstanceValue and
        /// SetInstanceValue.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            return GetInstanceValue(propertyName);
        }

        public void SetPropertyValue(string propertyName, object value)
        {
            SetInstanceValue(propertyName, value);
        }
        #endregion
        #region IDTaxTypeXmlConverter

        /// <summary>
        /// One-way converter used only when tax type IDs are fetched.
        /// </summary>
        private class IDTaxTypeXmlConverter : DataConverterBase<IDTaxTypeXmlConverter, string, List<int>>
        {
            public override List<int> ConvertSource(string source)
            {
                // Null or empty source yields null rather than an empty list.
                if (!string.IsNullOrEmpty(source))
                {
                    var document = XDocument.Parse(source);
                    // Collects every IDTaxType element at any depth, in document order; for
                    // example, <r><IDTaxType>1</IDTaxType><IDTaxType>4</IDTaxType></r> gives [1,
                    // 4]. XmlConvert.ToInt32 throws on text that is not an integer, and
                    // XDocument.Parse throws on malformed XML.
                    return document.Descendants("IDTaxType").Select(i => XmlConvert.ToInt32(i.Value)).ToList();
                }

                return null;
            }

            public override string ConvertTarget(List<int> target)
            {
                // Converting the list back to XML is not supported, so the property is fetch-only
                // through this converter.
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
