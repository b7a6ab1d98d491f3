/*
 * Represents one price or discount line of a document as a serializable business object whose
 * amounts pass through rounding and validation. The price and discount types are held as IDs and
 * can also be read or written as one combined text code, resolved against the DocPriceTypeX and
 * DocDiscountTypeX lookup containers. New lines are built by New through Create with a negative
 * temporary key, and stored lines are loaded by Get from a data map and marked old.
 * DocPriceCollection calls Update and DeleteSelf to write changes through stored procedures.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Validation;
using System;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class DocPrice : BusinessBase<DocPrice>, ILogChange
    {
        /// <summary>
        /// Cache of the code built from price type and discount type. It is not serialized, so it
        /// is rebuilt after transport, and it is cleared when the code is set or when
        /// IDDocPriceType or IDDocDiscountType change.
        /// </summary>
        [NonSerialized]
        private string _docPriceCode = string.Empty;

        public const decimal VATReverseChargeExclVATLimit = 100000;
        public const decimal VATReverseChargeExclVATLimitSK = 5000;
        public const decimal VATNumCheckInclVATLimit = 10000;
        public const decimal VATNumCheckInclVATLimitSK = 0.01m;
        public const decimal VATNumCheckInclVATLimitSKSI = 1000;

        /// <summary>
        /// Shared by all instances in the process and decremented in Create before use, so the
        /// first new line gets -1, the next -2, and so on.
        /// </summary>
        private static int _lastNewIDDocPrice;
        /// <summary>
        /// Marked as the key. It has no setter, and within this class it is only loaded in Create.
        /// </summary>
        private static IPropertyInfo<int> IDDocPriceProperty = RegisterProperty<int>(p => p.IDDocPrice, new IPropertyMetadata[] { new PropertyMetadata.Key() });
        public int IDDocPrice
        {
            get { return ReadProperty(IDDocPriceProperty); }
        }

        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
            // Internal so that owning code, such as DocPriceCollection when its IDDoc changes, can
            // move the line to another document.
            internal set { SetProperty(IDDocProperty, value); }
        }

        private static IPropertyInfo<int> IDDocPriceTypeProperty = RegisterProperty<int>(p => p.IDDocPriceType, Resources.DocPrice_IDDocPriceType);
        public int IDDocPriceType
        {
            get { return ReadProperty(IDDocPriceTypeProperty); }
            // Clearing the cache makes DocPriceCode rebuild from the new type on its next read.
            set { SetProperty(IDDocPriceTypeProperty, value); _docPriceCode = string.Empty; }
        }

        /// <summary>
        /// The LogHistory metadata ties changes of this amount to the document IDDoc and to the
        /// price type, which is identified through the DocPriceTypeX container.
        /// </summary>
        private static IPropertyInfo<decimal> ValueInclVATProperty = RegisterProperty<decimal>(p => p.ValueInclVAT, Resources.DocPrice_ValueInclVAT, new IPropertyMetadata[] 
        {
            new ObjectLogging.LogHistory("DOCPRICEINCLVAT", IDDocProperty, (IDDocPriceTypeProperty, "DocPriceTypeX"))
        });
        public decimal ValueInclVAT
        {
            get { return ReadProperty<decimal>(ValueInclVATProperty); }
            set 
            {
                // Requires IDDocPriceType to name an entry in DocPriceTypeX. A missing entry
                // leaves docPriceType null and the next line throws, so amounts should be set only
                // once the type is known, as AddNew does.
                DocPriceType docPriceType = GetContainerDial("DocPriceTypeX").GetEntry("ID", IDDocPriceType) as DocPriceType;

                decimal calculatedValue = value;
                
                // int.MinValue marks a type without a rounding role, and in that case the value is
                // stored as given.
                if (docPriceType.IDPriceRoundRoleInclVAT != int.MinValue)
                {                    
                    // Price type 1040 is rounded by the service's RoundDocPriceTotalInclVAT. Every
                    // other type uses the general Round with the same role.
                    if (this.IDDocPriceType == 1040)
                    {
                        calculatedValue = ServiceProvider.GetService<IDocBizService>().RoundDocPriceTotalInclVAT(this, docPriceType.IDPriceRoundRoleInclVAT, calculatedValue);
                    }
                    else
                    {
                        calculatedValue = ServiceProvider.GetService<IDocBizService>().Round(this, docPriceType.IDPriceRoundRoleInclVAT, calculatedValue);
                    }
                }
                                
                // Rounding happens before SetProperty, so the stored value and any change
                // notification see the rounded amount.
                SetProperty(ValueInclVATProperty, calculatedValue);
            }
        }

        private static IPropertyInfo<decimal> ValueExclVATProperty = RegisterProperty<decimal>(p => p.ValueExclVAT, Resources.DocPrice_ValueExclVAT, new IPropertyMetadata[] 
        {
            new ObjectLogging.LogHistory("DOCPRICEEXCLVAT", IDDocProperty, (IDDocPriceTypeProperty, "DocPriceTypeX"))
        });
        public decimal ValueExclVAT
        {
            get { return ReadProperty(ValueExclVATProperty); }
            set 
            {
                // Same lookup and precondition as in ValueInclVAT, but with no special case by
                // price type.
                DocPriceType docPriceType = GetContainerDial("DocPriceTypeX").GetEntry("ID", IDDocPriceType) as DocPriceType;

                decimal calculatedValue = value;

                if (docPriceType.IDPriceRoundRoleExclVAT != int.MinValue)
                {
                    calculatedValue = ServiceProvider.GetService<IDocBizService>().Round(this, docPriceType.IDPriceRoundRoleExclVAT, calculatedValue);
                }
                
                SetProperty(ValueExclVATProperty, calculatedValue);
            }
        }

        private static IPropertyInfo<int> IDDocDiscountTypeProperty = RegisterProperty<int>(p => p.IDDocDiscountType, Resources.DocPrice_IDDocDiscountType);
        public int IDDocDiscountType
        {
            get { return ReadProperty(IDDocDiscountTypeProperty); }
            // For discount-role prices the code includes the discount type's code, so the cache is
            // reset here as well.
            set { SetProperty(IDDocDiscountTypeProperty, value); _docPriceCode = string.Empty; }
        }

        private static IPropertyInfo<int> IDDiscountReasonTypeProperty = RegisterProperty<int>(p => p.IDDiscountReasonType, Resources.DocPrice_IDDiscountReasonType);
        public int IDDiscountReasonType
        {
            get { return ReadProperty(IDDiscountReasonTypeProperty); }
            set { SetProperty(IDDiscountReasonTypeProperty, value); }
        }

        private static IPropertyInfo<decimal> DiscountRateProperty = RegisterProperty<decimal>(p => p.DiscountRate, Resources.DocPrice_DiscountRate);
        public decimal DiscountRate
        {
            get { return ReadProperty(DiscountRateProperty); }
            set 
            {
                // decimal.MinValue, the unset marker used throughout this class, is stored as
                // zero, so setting the marker yields a rate of 0.
                decimal calculatedValue = (value != decimal.MinValue) ? value : decimal.Zero;
                SetProperty(DiscountRateProperty, calculatedValue); 
            }
        }

        private static IPropertyInfo<string> DiscountNoteProperty = RegisterProperty<string>(p => p.DiscountNote, Resources.DocPrice_DiscountNote);
        public string DiscountNote
        {
            get { return ReadProperty(DiscountNoteProperty); }
            set { SetProperty(DiscountNoteProperty, value); }
        }

        public bool IsDiscount
        {
            // int.MinValue is the unset marker for the discount type. Any other value counts as a
            // discount, even one that has no entry in DocDiscountTypeX.
            get { return IDDocDiscountType != int.MinValue; }
        }

        public string DocPriceCode
        {
            get 
            {
                // Built on the first read and again after any reset.
                if (string.IsNullOrEmpty(_docPriceCode))
                {
                    DocPriceType docPriceType = GetContainerDial("DocPriceTypeX").GetEntry("ID", IDDocPriceType) as DocPriceType;

                    _docPriceCode = docPriceType.Code;
                    // Price role 20 appends the discount type's code. For example, a price type
                    // coded A with a discount type coded B yields AB.
                    if (docPriceType.IDPriceRole == 20)
                    {
                        _docPriceCode += GetContainerDial("DocDiscountTypeX").GetEntry("ID", IDDocDiscountType).Code;
                    }
                }

                return _docPriceCode;
            }
            set 
            {
                // Parsing writes the IDs through LoadProperty, which bypasses the setters that
                // reset the cache, so the cache is cleared here first. If no entry matches, both
                // IDs keep their old values.
                _docPriceCode = string.Empty;
                foreach (DocPriceType dicEntry in GetContainerDial("DocPriceTypeX") as DocPriceTypeCollection)
                {
                    // Matches either the exact code or, for role 20, a prefix: for the value AB, a
                    // role-20 entry coded A matches. Entries are tried in collection order and the
                    // first match wins.
                    if (value.Equals(dicEntry.Code) || (dicEntry.IDPriceRole == 20 && value.StartsWith(dicEntry.Code)))
                    {
                        LoadProperty(IDDocPriceTypeProperty, dicEntry.ID);

                        if (dicEntry.IDPriceRole == 20)
                        {
                            // The remainder left after removing the price type code is looked up
                            // by Code in DocDiscountTypeX. If that lookup does not yield a
                            // DialEntry, reading ID throws.
                            LoadProperty(IDDocDiscountTypeProperty, (GetContainerDial("DocDiscountTypeX").GetEntry("Code", value.Replace(dicEntry.Code, string.Empty)) as DialEntry).ID);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Implements ILogChange by tagging changes of this object with the DocPrice log type.
        /// </summary>
        public LogType LogType
        {
            get { return LogType.DocPrice; }
        }

        #region Validation Rules

        /// <summary>
        /// Required-value checks run in the first pass and the discount sign check in the second,
        /// so a missing amount is reported before its sign is tested. DiscountRate is registered as
        /// dependent on each amount.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDDocPriceTypeProperty), ConstRuleOrder.FirstExecution);
            ValidationRules.AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(ValueInclVATProperty), ConstRuleOrder.FirstExecution);
            ValidationRules.AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(ValueExclVATProperty), ConstRuleOrder.FirstExecution);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DiscountNoteProperty, 50));
            
            ValidationRules.AddRule(ValidateDiscountNegativeValue, new RuleArgs(ValueInclVATProperty), ConstRuleOrder.SecondExecution);
            ValidationRules.AddRule(ValidateDiscountNegativeValue, new RuleArgs(ValueExclVATProperty), ConstRuleOrder.SecondExecution);

            ValidationRules.AddDependentProperty(ValueInclVATProperty, DiscountRateProperty, true);
            ValidationRules.AddDependentProperty(ValueExclVATProperty, DiscountRateProperty, true);
        }
               
        /// <summary>
        /// Registered for both amounts; it reads whichever property triggered it by name. Only
        /// discount type 1001 is checked: a value of -5 fails, while 0 or the unset
        /// decimal.MinValue passes. All other types pass.
        /// </summary>
        private static RuleResult ValidateDiscountNegativeValue(object target, RuleArgs e)
        {
            bool isValid = true;

            DocPrice docPrice = target as DocPrice;
                        
            if (docPrice.IsDiscount && docPrice.IDDocDiscountType == 1001)
            {
                decimal value = (decimal)docPrice.GetInstanceValue(e.PropertyName);

                isValid = (value == decimal.MinValue) || value >= 0;
            }

            if (!isValid)
            {
                return RuleResult.Failure(Resources.DocPriceDiscountNegativeValue_ErrorText);
            }

            // Reached only when the value is valid; the bool converts implicitly to a RuleResult.
            return isValid;
        }

        private static RuleResult ValidateDiscountObligatoryProperties(object target, RuleArgs e)
        {
            bool isValid = true;

            DocPrice docPrice = target as DocPrice;
            if (docPrice.IsDiscount)
            {
                if (docPrice.IDDocDiscountType == 1001 || docPrice.IDDocDiscountType == 1005)
                {
                    if (docPrice.ValueInclVAT != decimal.MinValue && docPrice.ValueInclVAT != decimal.Zero)
                    {
                        isValid = !string.IsNullOrEmpty(docPrice.DiscountNote);
                    }
                }
            }

            if (!isValid)
            {
                return RuleResult.Failure(Resources.DocPriceDiscountObligatoryProperties_ErrorText);
            }

            return isValid;
        }

        private static RuleResult DiscountStaffReasonTypeRequiredValidation(object target, RuleArgs e)
        {
            bool isValid = true;

            DocPrice docPrice = target as DocPrice;
            if (docPrice.IDDocDiscountType == 1001)
            {
                if (docPrice.ValueInclVAT != decimal.MinValue && docPrice.ValueInclVAT != decimal.Zero
                    && ServiceProvider.GetService<IDocBizService>().DiscountStaffReasonTypeRequired(docPrice))
                {
                    isValid = (docPrice.IDDiscountReasonType != int.MinValue);
                }
            }

            if (!isValid)
            {
                return RuleResult.Failure(Resources.DocPrice_FlowPrice_DiscountStaffReasonTypeRequiredValidation_ErrorText);
            }

            return isValid;
        }
        #endregion

        #region Creator

        /// <summary>
        /// The amounts are loaded as given, without rounding. AddNew passes zeros and sets the real
        /// amounts afterwards through the setters.
        /// </summary>
        internal static DocPrice New(int idDoc, string code, decimal valueInclVAT, decimal valueExclVAT)
        {
            DocPrice docPrice = new DocPrice();
            docPrice.Create(new Criteria(idDoc, code, valueInclVAT, valueExclVAT));

            return docPrice;
        }

        /// <summary>
        /// Used by DocPriceCollection.Fetch as the factory for each row.
        /// </summary>
        internal static DocPrice Get(DataMap map)
        {
            return new DocPrice(map);
        }
        #endregion

        #region Constructors

        private DocPrice(DataMap map)
        {
            Fetch(map);
        }

        private DocPrice() { /* require use of factory method */ }
        #endregion

        #region Serialization Support

        /// <summary>
        /// Used by the serializer. _docPriceCode is not restored and is rebuilt on the first read
        /// of DocPriceCode.
        /// </summary>
        private DocPrice(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Order matters here. The amounts are loaded directly, skipping the rounding setters that
        /// would need the price type. Only then does the DocPriceCode setter resolve IDDocPriceType
        /// and IDDocDiscountType. Discount lines get an explicit zero DiscountRate, and the final
        /// CheckRules evaluates the ValueInclVAT rules so the new object starts with a known
        /// validity.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty(IDDocPriceProperty, --_lastNewIDDocPrice);
            LoadProperty(IDDocProperty, criteria.IDDoc);
            LoadProperty(ValueInclVATProperty, criteria.ValueInclVAT);
            LoadProperty(ValueExclVATProperty, criteria.ValueExclVAT);
            DocPriceCode = criteria.Code;
            if (IsDiscount)
            {
                LoadProperty(DiscountRateProperty, decimal.Zero);
            }

            ValidationRules.CheckRules(ValueInclVATProperty);
        }

        /// <summary>
        /// MarkOld flags the loaded object as already stored, so it is not treated as new.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Only the object's own changes are written, through pDocPrice_IU. MarkOld afterwards
        /// clears the dirty state, so a second call returns early.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
            {
                return;
            }

            if (IsSelfDirty)
            {
                Update("pDocPrice_IU", -1);
            }

            MarkOld();
        }

        internal void DeleteSelf()
        {
            // A new line was never stored, so there is nothing to delete. The key is the only
            // parameter sent to pDocPrice_D.
            if (!IsDirty || IsNew)
            {
                return;
            }
            IPersister persister = ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap(1)
            {
                { "IDDocPrice", IDDocPrice }
            };

            persister.Execute("pDocPrice_D", map, -1);
            // MarkNew reflects that the row no longer exists in storage.
            MarkNew();
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Carries the arguments of New into Create. Its properties are loaded once in the
        /// constructor and cannot be changed from outside it.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                private set { LoadProperty(IDDocProperty, value); }
            }

            private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                private set { LoadProperty(CodeProperty, value); }
            }

            private static IPropertyInfo<decimal> ValueInclVATProperty = RegisterProperty<decimal>(p => p.ValueInclVAT);
            public decimal ValueInclVAT
            {
                get { return ReadProperty(ValueInclVATProperty); }
                private set { LoadProperty(ValueInclVATProperty, value); }
            }

            private static IPropertyInfo<decimal> ValueExclVATProperty = RegisterProperty<decimal>(p => p.ValueExclVAT);
            public decimal ValueExclVAT
            {
                get { return ReadProperty(ValueExclVATProperty); }
                private set { LoadProperty(ValueExclVATProperty, value); }
            }

            public Criteria(int idDoc, string code, decimal valueInclVAT, decimal valueExclVAT)
            {
                IDDoc = idDoc;
                Code = code;
                ValueInclVAT = valueInclVAT;
                ValueExclVAT = valueExclVAT;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
        #endregion
    }
}
