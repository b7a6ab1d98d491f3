/*
 * Represents one value of a task for a given value type, with an IsRequired flag and an IsSet flag
 * that follows whether Value is non-empty. New creates an object with initial values, and Get
 * builds one from a fetched DataMap. A fetched row with no value is turned back into a new, clean
 * object, so it acts as an unsaved placeholder. Update writes through pTaskValue_IUD only when
 * something changed and, for a new object, only once a value is set. DeleteSelf calls the same
 * procedure with a null Value.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;
using BRATEREX.Library.Properties;
using System.Runtime.Serialization;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class TaskValue : BusinessBase<TaskValue>
    {
        static TaskValue()
        {
            // declare properties
            IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
            IDTaskValueTypeProperty = RegisterProperty<int>(p => p.IDTaskValueType,  Resources.TaskValue_IDTaskValueType);
            ValueProperty = RegisterProperty<string>(p => p.Value, Resources.TaskValue_Value);
            IsRequiredProperty = RegisterProperty<bool>(p => p.IsRequired, Resources.TaskValue_IsRequired, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
            IsSetProperty = RegisterProperty<bool>(p => p.IsSet, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        }

        #region Properties

        #region IDTask

        private static IPropertyInfo<int> IDTaskProperty;

        public int IDTask
        {
            get { return ReadProperty(IDTaskProperty); }
            // The internal setter lets TaskValueCollection.IDTask push a changed task ID into each
            // child.
            internal set { SetProperty(IDTaskProperty, value); }
        }
        #endregion
        #region IDTaskValueType

        private static IPropertyInfo<int> IDTaskValueTypeProperty;

        public int IDTaskValueType
        {
            get { return ReadProperty(IDTaskValueTypeProperty); }
            set { SetProperty(IDTaskValueTypeProperty, value); }
        }
        #endregion
        #region Value

        private static IPropertyInfo<string> ValueProperty;

        public string Value
        {
            get { return ReadProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }
        #endregion
        #region IsRequired

        private static IPropertyInfo<bool> IsRequiredProperty;

        public bool IsRequired
        {
            get { return ReadProperty(IsRequiredProperty); }
        }
        #endregion
        #region IsRequired iconname

        /// <summary>
        /// Gives the fixed identifier when IsRequired is true and an empty string otherwise.
        /// </summary>
        public string IsRequiredIconID
        {
            get { return IsRequired ? "ID:5002" : string.Empty; }
        }

        #endregion
        #region IsSet

        private static IPropertyInfo<bool> IsSetProperty;

        public bool IsSet
        {
            get { return ReadProperty(IsSetProperty); }
            // The private setter means IsSet changes only in OnPropertyChanged, so it follows
            // Value rather than callers.
            private set { SetProperty(IsSetProperty, value); }
        }
        #endregion

        #endregion

        #region Overrides

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Recomputing IsSet on each Value change keeps the two in step. Setting Value to "abc"
            // makes IsSet true, and setting it to null or "" makes it false, which decides whether
            // Update saves a new object.
            if (propertyName == ValueProperty.Name)
                this.IsSet = !String.IsNullOrEmpty(this.Value);
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // Only IDTaskValueType has a rule here, so an empty Value stays valid.
            this.ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<int>, new AvalancheX.Validation.RuleArgs(IDTaskValueTypeProperty));
        }

        #endregion

        #region Factory Methods

        internal static TaskValue New(int idTask, int idTaskValueType, string value)
        {
            var item = new TaskValue();

            // Create loads IsSet alongside Value itself instead of relying on the Value setter
            // path.
            item.Create(new Criteria(idTask, idTaskValueType, value));
            return item;
        }

        internal static TaskValue Get(DataMap map)
        {
            return new TaskValue(map);
        }

        private TaskValue() { }

        /// <summary>
        /// Chains to the parameterless constructor, then fills the object from the row.
        /// </summary>
        private TaskValue(DataMap map) : this() { this.Fetch(map); }

        private TaskValue(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private void Create(Criteria criteria)
        {
            this.LoadProperty(IDTaskProperty, criteria.IDTask);
            this.LoadProperty(IDTaskValueTypeProperty, criteria.IDTaskValueType);
            this.LoadProperty(ValueProperty, criteria.Value);
            this.LoadProperty(IsSetProperty, !String.IsNullOrEmpty(criteria.Value));
        }

        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            // A fetched row first counts as old, and if it holds a value it stays old and the
            // method ends.
            MarkOld();
            if (this.IsSet)
            { 
                MarkOld();
                return;
            }

            // A row with no value becomes a placeholder: it is marked new and clean and its rules
            // are checked. Update then skips it until a value is set, and DeleteSelf ignores it
            // because it is new.
            MarkNew();
            MarkClean();
            this.ValidationRules.CheckRules();
        }

        /// <summary>
        /// Carries the three initial values from New into Create.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            static Criteria()
            {
                // declare references to the properties for lambda methods
                IDTaskProperty = RegisterProperty<int>(p => p.IDTask);
                IDTaskValueTypeProperty = RegisterProperty<int>(p => p.IDTaskValueType);
                ValueProperty = RegisterProperty<string>(p => p.Value);
            }

            #region Properties

            #region IDTask

            private static IPropertyInfo<int> IDTaskProperty;

            public int IDTask
            {
                get { return ReadProperty(IDTaskProperty); }
                private set { LoadProperty(IDTaskProperty, value); }
            }
            #endregion
            #region IDTaskValueType

            private static IPropertyInfo<int> IDTaskValueTypeProperty;

            public int IDTaskValueType
            {
                get { return ReadProperty(IDTaskValueTypeProperty); }
                private set { LoadProperty(IDTaskValueTypeProperty, value); }
            }
            #endregion
            #region Value

            private static IPropertyInfo<string> ValueProperty;

            public string Value
            {
                get { return ReadProperty(ValueProperty); }
                private set { LoadProperty(ValueProperty, value); }
            }

            #endregion

            #endregion

            #region Constructors
            public Criteria(int idTask, int idTaskValueType, string value)
            {
                this.IDTask = idTask;
                this.IDTaskValueType = idTaskValueType;
                this.Value = value;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
            #endregion

        }
        #endregion

        #region Update

        /// <summary>
        /// Attempt to update any changes to the database
        /// </summary>
        internal void Update()
        {
            // Nothing is written when the object reports no changes.
            if (this.IsDirty == false) return;

            // A new object whose value is still empty is never written, so unused placeholders
            // create no rows.
            if (this.IsNew && !this.IsSet)
            {
                //Don't save empty new ones
                return;
            }

            // save self if dirty
            if (this.IsSelfDirty)
                base.Update("pTaskValue_IUD");

            // The object is marked old even when IsSelfDirty was false, so later saves treat it as
            // persisted.
            this.MarkOld();
        }

        internal void DeleteSelf()
        {
            // Only objects that are both changed and not new are deleted, and new objects are
            // skipped.
            if (this.IsDirty == false || this.IsNew)
                return;

            // delete the object using a stored procedure
            var persist = ServiceProvider.GetService<IPersister>();
            // The delete uses the same procedure as Update, keyed by IDTask and IDTaskValueType,
            // with Value sent as null.
            DataMap map = new DataMap()
                {
                    {"IDTask", this.IDTask },
                    {"IDTaskValueType", this.IDTaskValueType },
                    {"Value", null }
                };

            persist.Execute("pTaskValue_IUD", map);
            this.MarkNew(); // after we get a successful delete, we can mark as new since we did create a record to delete even though it just got nuked
        }

        #endregion
    }

}
