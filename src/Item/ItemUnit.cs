/*
 * Represents one unit row of an item that lives inside an ItemUnitCollection, and whose selected
 * state comes from whether its role list has any entries. Any change to the role list runs
 * OnPropertyChanged, which loads the amounts, the target unit and the item indivisible amount,
 * then runs the validation rules. The rules cover required and minimum amounts, role uniqueness
 * across sibling rows, and divisibility. Instances come from the factory methods, built either
 * from a DataMap or from item and unit IDs plus a UnitX dial entry. Update sends two stored values
 * and marks the row old, and role IDs are read from XML text by the nested converter.
 */
using System;
using System.Linq;
using System.Xml;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Collections.Generic;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Validation;
using static AvalancheX.Validation.CommonRules;
using AvalancheX.Components;


using BRATEREX.Library.Properties;

namespace VELVITO.Library.Item
{
    /// <summary> 
    /// Item Unit (editable child object).
    /// </summary>
    [Serializable]
    public sealed class ItemUnit : AvalancheX.BusinessBase<ItemUnit>
    {
        #region PropertyMetadata

        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

        private static readonly IPropertyInfo<int> IDUnitProperty =
        RegisterProperty<int>(p => p.IDUnit, Resources.ItemUnit_IDUnit);
        private static readonly IPropertyInfo<int> IDUnitToProperty = RegisterProperty<int>(p => p.IDUnitTo);

        /// <summary>
        /// The same converter is attached to the insert, update and fetch metadata, so the role
        /// list is translated in the same way whichever direction the data travels.
        /// </summary>
        private static readonly IPropertyInfo<List<int>> IDUnitRoleListProperty =
            RegisterProperty<List<int>>(
                p => p.IDUnitRoleList,
                Resources.ItemUnit_IDUnitRole,
                new PropertyMetadata.Insert()
                {
                    Converter = IDUnitRoleListConverter.Instance
                },
                new PropertyMetadata.Update()
                {
                    Converter = IDUnitRoleListConverter.Instance
                },
                new PropertyMetadata.Fetch()
                {
                    Converter = IDUnitRoleListConverter.Instance
                }
            );

        /// <summary>
        /// IndivisibleAmountUnit and IndivisibleAmountItem share one resource label, so messages
        /// show the same display name for both.
        /// </summary>
        private static readonly IPropertyInfo<decimal> IndivisibleAmountUnitProperty =
            RegisterProperty<decimal>(
                p => p.IndivisibleAmountUnit, Resources.ItemUnit_IndivisibleAmount,
                    new PropertyMetadata.Insert(false),
                    new PropertyMetadata.Update(false)
            );

        private static readonly IPropertyInfo<decimal> IndivisibleAmountItemProperty =
            RegisterProperty<decimal>(
                p => p.IndivisibleAmountItem, Resources.ItemUnit_IndivisibleAmount,
                    new PropertyMetadata.Insert(false),
                    new PropertyMetadata.Update(false)
            );

        private static readonly IPropertyInfo<decimal> AmountFromProperty =
            RegisterProperty<decimal>(p => p.AmountFrom, Resources.ItemUnit_AmountFrom);

        private static readonly IPropertyInfo<decimal> AmountToProperty =
            RegisterProperty<decimal>(p => p.AmountTo, Resources.ItemUnit_AmountTo);


        private static readonly IPropertyInfo<bool> SelectedProperty =
            RegisterProperty<bool>(
                p => p.Selected, Resources.ItemUnit_Selected,
                    new PropertyMetadata.Insert(false),
                    new PropertyMetadata.Update(false)
            );

        private static readonly IPropertyInfo<bool> HasMeasuresProperty =
        RegisterProperty<bool>(p => p.HasMeasures,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false)
            );


        #endregion

        #region read/write properties

        public int IDItem
        {
            get { return ReadProperty(IDItemProperty); }
            // The setter is internal, so only code in this assembly can reassign the item ID.
            internal set { SetProperty(IDItemProperty, value); }
        }

        public int IDUnit
        {
            get { return ReadProperty(IDUnitProperty); }
            set { SetProperty(IDUnitProperty, value); }
        }

        public int IDUnitTo
        {
            get { return ReadProperty(IDUnitToProperty); }
            set { SetProperty(IDUnitToProperty, value); }
        }

        /// <summary>
        /// Gets or sets the unit role list.
        /// </summary>
        public List<int> IDUnitRoleList
        {
            get { return ReadProperty(IDUnitRoleListProperty); }
            set
            {
                // List<int> keeps reference equality, so this check skips only re-assignment of
                // the same list instance; a new list with identical contents is still set. Edits
                // made in place never pass through here, which is why RoleListChanged exists.
                var oldValue = ReadProperty(IDUnitRoleListProperty);
                if (oldValue == null || !oldValue.Equals(value))
                    SetProperty(IDUnitRoleListProperty, value);
            }
        }

        public decimal IndivisibleAmountUnit
        {
            get { return ReadProperty(IndivisibleAmountUnitProperty); }
            set { SetProperty(IndivisibleAmountUnitProperty, value); }
        }

        public decimal IndivisibleAmountItem
        {
            get { return ReadProperty(IndivisibleAmountItemProperty); }
            set { SetProperty(IndivisibleAmountItemProperty, value); }
        }

        public decimal AmountFrom
        {
            get { return ReadProperty(AmountFromProperty); }
            set { SetProperty(AmountFromProperty, value); }
        }

        public decimal AmountTo
        {
            get { return ReadProperty(AmountToProperty); }
            set { SetProperty(AmountToProperty, value); }
        }

        public bool Selected
        {
            // Derived entirely from the role list: [3] or [1, 4] gives true, while an empty or
            // null list gives false.
            get { return (IDUnitRoleList != null && IDUnitRoleList.Count > 0); }
        }

        #endregion

        #region read only properties

        public string UnitCode
        {
            // Looks up the UnitX dial entry whose ID matches IDUnit and returns its FullName
            // value.
            get { return (string)ToolSupport.GetDial("UnitX").GetEntry("ID", IDUnit).GetPropertyValue("FullName"); }
        }

        public string UnitName
        {
            get { return (string)ToolSupport.GetDial("UnitX").GetEntry("ID", IDUnit).GetPropertyValue("Name"); }
        }

        public string UnitRoleListName
        {
            get
            {
                // Joins the dial names of the roles with ", ", so roles [2, 5] give "name of 2,
                // name of 5". A null or empty list gives an empty string.
                var unitRoleListName = string.Empty;
                var list = IDUnitRoleList;

                if (list != null && list.Count() > 0)
                {
                    foreach (var idUnitRole in list)
                    {
                        if (unitRoleListName.Length > 0)
                            unitRoleListName += ", ";

                        unitRoleListName += (string)ToolSupport.GetDial("UnitRoleX").GetEntry("ID", idUnitRole).GetPropertyValue("Name");
                    }
                }

                return unitRoleListName;
            }
        }

        public bool HasMeasures
        {
            get { return ReadProperty(HasMeasuresProperty); }
        }

        #endregion

        #region common overrides

        /// <summary>
        /// Locks AmountFrom and AmountTo whenever role ID 1 is in the list, because
        /// OnPropertyChanged fixes both at -1 in that case. Every other property keeps the base
        /// answer.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            bool ret = base.CanWriteProperty(propertyName);

            var list = IDUnitRoleList;

            if (propertyName == "AmountFrom" || propertyName == "AmountTo")
            {
                // Containing 1 already makes the list non-empty, so the Selected test here always
                // holds once Contains succeeds.
                if (list != null && list.Contains(1) && Selected)
                    return false;
            }

            return ret;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Only a role-list change triggers the recalculation. The nested OnPropertyChanged
            // calls below pass other names, so they cannot re-enter this branch.
            if (propertyName == "IDUnitRoleList")
            {
                var list = ReadProperty(IDUnitRoleListProperty);

                if (list.Count > 0)
                {
                    if (list.Contains(1))
                    {
                        // With role 1, unit ID 101 forces the item indivisible amount to 1. Any
                        // other unit copies its own amount, so unit 7 with 0.5 gives 0.5.
                        var value = IDUnit == 101 ? 1 : IndivisibleAmountUnit;

                        LoadProperty(IndivisibleAmountItemProperty, value);
                        // Both amounts are set to -1, and the target unit becomes the row's own
                        // unit. Because the values are written with LoadProperty, each one is
                        // announced through the explicit OnPropertyChanged calls that follow.
                        LoadProperty(AmountFromProperty, -1.0M);
                        LoadProperty(AmountToProperty, -1.0M);
                        LoadProperty(IDUnitToProperty, IDUnit);

                        OnPropertyChanged("IndivisibleAmountItem");
                        OnPropertyChanged("AmountFrom");
                        OnPropertyChanged("AmountTo");
                        OnPropertyChanged("IDUnitTo");
                    }
                    else
                    {
                        // Non-empty lists without role 1 take the parent collection's DefaultUnit.
                        // Parent must be an ItemUnitCollection or the cast throws.
                        LoadProperty(IDUnitToProperty, ((ItemUnitCollection)this.Parent).DefaultUnit);
                    }
                }
                else
                {
                    // An empty list resets the fields to their sentinels: -1 for the amounts and
                    // the item indivisible amount, and int.MinValue for the target unit.
                    LoadProperty(AmountFromProperty, -1.0M);
                    LoadProperty(AmountToProperty, -1.0M);
                    LoadProperty(IDUnitToProperty, int.MinValue);
                    LoadProperty(IndivisibleAmountItemProperty, -1.0M);

                    OnPropertyChanged("AmountFrom");
                    OnPropertyChanged("AmountTo");
                    OnPropertyChanged("IDUnitTo");
                    OnPropertyChanged("IndivisibleAmountItem");
                }

                // Selected is computed rather than stored, so it is announced here on every
                // role-list change. Rules are checked last so they see the values that were just
                // loaded.
                OnPropertyChanged("Selected");
                ValidationRules.CheckRules();
            }
        }

        /// <summary>
        /// Callers that add or remove role IDs in the existing list use this to run the same
        /// recalculation that the setter would trigger.
        /// </summary>
        public void RoleListChanged()
        {
            OnPropertyChanged("IDUnitRoleList");
        }

        #endregion

        #region validation rules

        protected override void AddBusinessRules()
        {
            // Uniqueness, required and minimum rules are all gated on Selected inside their
            // methods, so an unselected row always passes them.
            ValidationRules.AddRule(UniqueInIDUnitRoleList, new RuleArgs(IDUnitRoleListProperty), RuleSeverity.Error);

            ValidationRules.AddRule(ValueRequired<decimal>, new RuleArgs(AmountFromProperty), RuleSeverity.Error);
            ValidationRules.AddRule(ValueRequired<decimal>, new RuleArgs(AmountToProperty), RuleSeverity.Error);
            ValidationRules.AddRule(MinValue<decimal>, new MinValueRuleArgs<decimal>(AmountFromProperty, 0), RuleSeverity.Warning);
            ValidationRules.AddRule(MinValue<decimal>, new MinValueRuleArgs<decimal>(AmountToProperty, 0), RuleSeverity.Warning);

            // Added without a severity argument, unlike the rules above.
            ValidationRules.AddRule(Divisibility, new RuleArgs(IndivisibleAmountItemProperty));
        }

        /// <summary>
        /// Passes for unselected rows and for rows holding role 1, whose amounts are fixed at -1.
        /// Otherwise the row fails when the value equals the EmptyValues entry for T. Selected
        /// guarantees the list is non-null before Contains runs.
        /// </summary>
        private static RuleResult ValueRequired<T>(object target, RuleArgs e) where T : IComparable
        {
            var result = (RuleResult)true;
            var uom = (ItemUnit)target;

            if (!uom.Selected)
                return result;

            var list = uom.IDUnitRoleList;

            if (list.Contains(1))
                return result;

            var propertyInfo = e.PropertyInfo;

            var value = (T)uom.ReadProperty(propertyInfo);
            var emptyValue = (T)EmptyValues.Get(typeof(T));

            if (value.Equals(emptyValue))
                return RuleResult.Failure(String.Format(AvalancheX.Properties.Resources.ValueRequiredRule, RuleArgs.GetPropertyName(e)));

            return result;
        }

        private static RuleResult MinValue<T>(object target, RuleArgs e) where T : IComparable
        {
            var result = (RuleResult)true;
            var uom = (ItemUnit)target;

            if (!uom.Selected)
                return result;

            var args = (DecoratedRuleArgs)e;
            var propertyInfo = args.PropertyInfo;
            var value = (T)uom.ReadProperty(propertyInfo);
            var minValue = (T)args["MinValue"];
            var emptyValue = (T)EmptyValues.Get(typeof(T));

            // An empty value is left to ValueRequired, so this rule reports nothing for it.
            if (value.Equals(emptyValue))
                return (RuleResult)true;

            // Fails when the value is below the minimum, so with a minimum of 0 an AmountTo of
            // -0.5 fails.
            if (value.CompareTo(minValue) <= -1)
            {
                var formatString = (string)args["Format"];
                // The escaped braces build a composite format from the stored format, so "N2"
                // becomes "{0:N2}". Without a format the minimum's plain ToString is used.
                var minValueString = (formatString != null && !String.IsNullOrEmpty(formatString)) ? String.Format(String.Format("{{0:{0}}}", formatString), minValue) : minValue.ToString();
                
                return RuleResult.Failure(String.Format(AvalancheX.Properties.Resources.MinValueRule, RuleArgs.GetPropertyName(e), minValueString));
            }

            return result;
        }

        /// <summary>
        /// Compares this row's role IDs with those of every non-deleted sibling in the parent
        /// collection, skipping itself by reference. For example, this row [1, 3] and a sibling [3]
        /// fail because they share 3.
        /// </summary>
        private static RuleResult UniqueInIDUnitRoleList(object target, RuleArgs e)
        {
            var result = (RuleResult)true;
            var uom = (ItemUnit)target;

            if (!uom.Selected)
                return result;

            var listA = uom.IDUnitRoleList;

            var lines = ((ItemUnitCollection)uom.Parent);

            foreach (var line in lines)
            {
                if (!line.IsDeleted)
                {
                    if (target != line && listA.Intersect(line.IDUnitRoleList).Any())
                        return RuleResult.Failure(String.Format(AvalancheX.Properties.Resources.UniqueInListRule, RuleArgs.GetPropertyName(e)));
                }
            }

            return (RuleResult)true;
        }

        private static RuleResult Divisibility(object target, RuleArgs e)
        {
            // Starts as a failure, so any case the check below skips ends in the error message.
            var result = (RuleResult)false;
            var uom = (ItemUnit)target;

            if (!uom.Selected)
                return (RuleResult)true;

            var itemAmount = uom.IndivisibleAmountItem;
            var unitAmount = uom.IndivisibleAmountUnit;

            // Computed only when neither amount holds the -1 sentinel and the unit amount is
            // non-zero, which also avoids dividing by zero. The item amount must be an exact
            // multiple: 1.5 over 0.5 passes, while 1.2 over 0.5 leaves 0.2 and fails.
            if (!itemAmount.Equals(-1.0M) && !unitAmount.Equals(-1.0M) && !unitAmount.Equals(0))
                result = (RuleResult)decimal.Remainder(itemAmount, unitAmount).Equals(0);

            if (result.Result)
                return result;

            // The message shows the unit amount with three decimals, so 0.5 appears as "0.500".
            return RuleResult.Failure(String.Format(Resources.ItemUnit_Divisibility, unitAmount.ToString("0.000")));
        }

        #endregion

        #region factory support

        /// <summary>
        /// Loads values from the map through Create without calling MarkOld, unlike Get(DataMap),
        /// whose constructor calls Fetch and marks the object old.
        /// </summary>
        internal static ItemUnit New(DataMap map)
        {
            var itemUnit = new ItemUnit();
            itemUnit.Create(map);
            return itemUnit;
        }
        
        internal static ItemUnit Get(DataMap map)
        {
            return new ItemUnit(map);
        }

        internal static ItemUnit Get(int idItem, int idUnit)
        {
            // The dial entry is cast with "as", so an entry that is not a UnitDialEntry arrives as
            // null, and the constructor then dereferences it.
            var unitDialEntry = ToolSupport.GetDial("UnitX").GetEntry("ID", idUnit) as UnitDialEntry;
            return new ItemUnit(idItem, idUnit, unitDialEntry);
        }

        #endregion

        #region contructors

        private ItemUnit(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private ItemUnit(DataMap map)
        {
            Fetch(map);
        }

        private ItemUnit()
        { }

        /// <summary>
        /// Starts with an empty role list, so the row is unselected, and takes its indivisible
        /// amount and HasMeasures from the dial entry before being marked old.
        /// </summary>
        private ItemUnit(int idItem, int idUnit, UnitDialEntry unitDialEntry)
            : this()
        {
            LoadProperty(IDItemProperty, idItem);
            LoadProperty(IDUnitProperty, idUnit);
            LoadProperty(SelectedProperty, false);
            LoadProperty(IDUnitRoleListProperty, new List<int>(0));
            LoadProperty(IndivisibleAmountUnitProperty, unitDialEntry.IndivisibleAmount);
            LoadProperty(HasMeasuresProperty, unitDialEntry.HasMeasures);

            MarkOld();
        }

        #endregion

        #region criteria

        /// <summary>
        /// Carries only the item ID, and sets it once in the constructor through LoadProperty.
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

            public int IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            public Criteria(int idItem)
            {
                this.IDItem = idItem;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) {}
        }

        #endregion

        #region data match support

        private void Create(DataMap map)
        {
            FetchValues(map);
        }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Rows that are not dirty are skipped. Otherwise the item indivisible amount is sent under
        /// the key "IndivisibleAmount", along with the derived Selected flag, and the row is marked
        /// old afterwards.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
                return;

            DataMap map = new DataMap {
                {"IndivisibleAmount", IndivisibleAmountItem},
                {"Selected", Selected},
            };


            base.Update("pItemUnit_IUD", map, -1, true);
            MarkOld();
        }
        #endregion

        #region Nested Types

        private class IDUnitRoleListConverter : DataConverterBase<IDUnitRoleListConverter, object, List<int>>
        {
            /// <summary>
            /// Expects an XML string with an IDList root and ID children, so
            /// "&lt;IDList&gt;&lt;ID&gt;2&lt;/ID&gt;&lt;ID/&gt;&lt;ID&gt;5&lt;/ID&gt;&lt;/IDList&gt;"
            /// gives [2, 5]. Empty elements, and text equal to int.MinValue, are dropped;
            /// non-numeric text makes int.Parse throw.
            /// </summary>
            public override List<int> ConvertSource(object source)
            {
                var s = (string)source;
                var xml = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external DTDs or entities while
                // loading.
                xml.XmlResolver = null;

                xml.LoadXml(s);

                int id;
                var list = new List<int>();

                foreach (XmlNode node in xml.SelectNodes("/IDList/ID"))
                {
                    id = !String.IsNullOrEmpty(node.InnerText) ? int.Parse(node.InnerText) : int.MinValue;

                    if (id != int.MinValue)
                        list.Add(id);
                }

                return list;
            }

            /// <summary>
            /// Turns the list into an int array when it is written out, rather than producing XML
            /// like the text read by ConvertSource.
            /// </summary>
            public override object ConvertTarget(List<int> target)
            {
                return target.ToArray();
            }
        }
        #endregion
    }
}
