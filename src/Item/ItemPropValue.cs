/*
 * Represents one selectable value of an item's property, keyed by item, property and property
 * value, with a Selected flag and display code and name. Instances are built either from a fetched
 * data row through Get, or as a placeholder through GetNullItemPropValue. Update saves only dirty,
 * non-placeholder instances through the pItemPropValue_IU procedure. It then keeps the row id only
 * while the value stays selected.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Serialization;
using System;
using Newtonsoft.Json;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// ItemPropValue (Editable child object).<br/>
    /// This is an automatically generated class.
    /// </summary>
    [Serializable]
    public sealed class ItemPropValue : BusinessBase<ItemPropValue>
    {
        /// <summary>
        /// int.MinValue here means no stored row yet; Update then sends a typed null for this id
        /// and loads whatever int the procedure writes back.
        /// </summary>
        private static readonly IPropertyInfo<int> IDItemPropValueProperty = RegisterProperty<int>(p => p.IDItemPropValue, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false) });
        public int IDItemPropValue { get { return this.ReadProperty(IDItemPropValueProperty); } internal set { this.SetProperty(IDItemPropValueProperty, value); } }

        private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Key() });
        public int IDItem { get { return this.ReadProperty(IDItemProperty); } set { this.SetProperty(IDItemProperty, value); } }

        private static readonly IPropertyInfo<int> IDPropProperty = RegisterProperty<int>(p => p.IDProp, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Key() });
        public int IDProp { get { return this.ReadProperty(IDPropProperty); } internal set { this.SetProperty(IDPropProperty, value); } }

        private static readonly IPropertyInfo<int> IDPropTypeProperty = RegisterProperty<int>(p => p.IDPropType);
        public int IDPropType { get { return this.ReadProperty(IDPropTypeProperty); } internal set { this.SetProperty(IDPropTypeProperty, value); } }

        private static readonly IPropertyInfo<int> IDPropValueProperty = RegisterProperty<int>(p => p.IDPropValue, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Key() });
        public int IDPropValue { get { return this.ReadProperty(IDPropValueProperty); } internal set { this.SetProperty(IDPropValueProperty, value); } }

        private static readonly IPropertyInfo<string> CodePropValueProperty = RegisterProperty<string>(p => p.CodePropValue, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false)});
        public string CodePropValue { get { return this.ReadProperty(CodePropValueProperty); } set { this.SetProperty(CodePropValueProperty, value); } }

        private static readonly IPropertyInfo<string> NamePropValueProperty = RegisterProperty<string>(p => p.NamePropValue, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false) });
        public string NamePropValue { get { return this.ReadProperty(NamePropValueProperty); } set { this.SetProperty(NamePropValueProperty, value); } }

        private static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected);
        public bool Selected { get { return this.ReadProperty(SelectedProperty); } set { this.SetProperty(SelectedProperty, value); } }
        /// <summary>
        /// The setter calls SetProperty only when the new value differs from the stored one, so
        /// assigning the current value leaves the property untouched.
        /// </summary>
        internal bool SelectedInternal { get {
                return this.ReadProperty(SelectedProperty);
            }
            set {
                if (!this.ReadProperty(SelectedProperty).Equals(value)) this.SetProperty(SelectedProperty, value);
            }
        }

        /// <summary>
        /// GetNullItemPropValue is the only place in this class that sets this to true, and Update
        /// skips the database call for any instance where it is true.
        /// </summary>
        private static readonly IPropertyInfo<bool> IsNullPropValueProperty = RegisterProperty<bool>(p => p.IsNullPropValue, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false) });
        public bool IsNullPropValue { get { return this.ReadProperty(IsNullPropValueProperty); } set { this.SetProperty(IsNullPropValueProperty, value); } }

        private static readonly IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage, new IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false) });
        /// <summary>
        /// Unlike the other setters, this one uses LoadProperty; it is assigned by the
        /// placeholder's initializer.
        /// </summary>
        public int IDLanguage { get { return this.ReadProperty(IDLanguageProperty); } private set { this.LoadProperty(IDLanguageProperty, value); } }

        internal void SetReadOnly(bool isReadOnly) {
            this.IsReadOnly = isReadOnly;
        }

        #region Data Access

        internal static ItemPropValue Get(DataMap map) {
            return new ItemPropValue(map);
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPropValue"/> class.
        /// <remarks> Use in serialization only.</remarks>
        /// </summary>
        private ItemPropValue(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPropValue"/> class.
        /// <remarks> Do not use to create a Business object. Use factory methods instead.</remarks>
        /// </summary>
        private ItemPropValue(DataMap map){
            Fetch(map);
        }

        private ItemPropValue() { }

        #endregion

        #region Null Values
        /// <summary>
        /// Builds a placeholder value: all ids are int.MinValue, the name comes from the
        /// NullValueItemName resource, and only Selected and IDLanguage come from the caller.
        /// </summary>
        internal static ItemPropValue GetNullItemPropValue(bool isSelected, int idLanguage) {            
            var npv = new ItemPropValue() {  
                IDProp = int.MinValue,
                IDItem = int.MinValue,
                IDItemPropValue = int.MinValue,
                IDPropType = int.MinValue,
                IDPropValue = int.MinValue,
                NamePropValue = AvalancheX.Properties.Resources.NullValueItemName,
                Selected = isSelected,
                IsNullPropValue = true,
                IDLanguage = idLanguage
            };

            // Runs after the initializer's property sets, in the same way that Fetch calls it
            // after loading values, so the placeholder ends in the same state as a fetched row.
            npv.MarkOld();
            return npv;
        }
        #endregion

        #region Data Access - Fetch

        /// <summary>
        /// Updates the in memory instance with the passed data from the database.
        /// </summary>
        /// <param name="map">The access to the transfer object that transfer information between DTO and business object.</param>
        private void Fetch(DataMap map){
            // Values are loaded first and MarkOld follows, so the loaded data is not left as
            // pending changes.
            FetchValues(map);
            MarkOld();
        }

        #endregion

        #region Data Access - Update

        /// <summary>
        /// Update the object in the database and update the local properties;
        /// </summary>
        internal void Update() {
            // A clean object makes no database call and is not marked again.
            if(!this.IsDirty) return;

            if(!IsNullPropValue) {
            var queryParams = new DataMap(1);
            // Example: a newly selected value still holding int.MinValue sends a null int
            // parameter, so the procedure receives no existing row id.
            if(this.ReadProperty(IDItemPropValueProperty) == int.MinValue)
                    queryParams.Add(("IDItemPropValue", typeof(int)), null);
            else
                    queryParams.Add("IDItemPropValue", this.ReadProperty(IDItemPropValueProperty));

                base.Update("pItemPropValue_IU", queryParams);
                // The procedure may write the id back into the parameter map; it is stored only
                // when an int comes back, otherwise the previous id stays.
                if(queryParams["IDItemPropValue"] is int)                
                    this.LoadProperty(IDItemPropValueProperty, (int)queryParams["IDItemPropValue"]);

                // Example: if the procedure returns id 12 but Selected is false, the id is reset
                // to int.MinValue, so the next save again sends null; with Selected true the id
                // stays 12.
                if(this.ReadProperty(IDItemPropValueProperty) != int.MinValue && !this.ReadProperty(SelectedProperty))
                    this.LoadProperty(IDItemPropValueProperty, int.MinValue);
            }
            MarkOld();
        }        

        /// <summary>
        /// Unlike Update, this makes no database call and only calls MarkOld when the object is
        /// dirty.
        /// </summary>
        internal void AfterUpdate() {           
            if (this.IsDirty) this.MarkOld();
        }

        #endregion
    }
}
