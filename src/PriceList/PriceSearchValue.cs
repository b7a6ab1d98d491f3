/*
 * Adds a contact id and two weights to the price-search record and combines them with Priority
 * into a cached ranking string.
 */
using System;

using AvalancheX;
using System.ComponentModel.DataAnnotations;
using AvalancheX.Data;
using System.Data.Common;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public abstract partial class PriceSearchValue : PriceSearchBase
    {
        #region Properties

        /// <summary>
        /// Weight is built on first read and then stored, so it keeps the Priority and weights it
        /// saw at that read. The parts are zero-padded to 2, 2 and 6 digits. For example, Priority
        /// 3, ContactWeight 12 and ArticleWeight 45 give 0312000045. For non-negative values within
        /// those widths every weight is 10 characters long. Comparing two weights as strings then
        /// orders them by priority first, then contact weight, then article weight.
        /// </summary>
        public string Weight {
            get {
                var t = ReadProperty<string>(WeightProperty);
                if (string.IsNullOrEmpty(t))
                {
                    t = string.Format("{0}{1}{2}",
                       Priority.ToString().PadLeft(2, '0'),
                       ContactWeight.ToString().PadLeft(2, '0'),
                       ArticleWeight.ToString().PadLeft(6, '0'));

                    LoadProperty(WeightProperty, t);
                }
                return t;
            }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> WeightProperty = RegisterProperty<string>(p => ((PriceSearchValue)p).Weight, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int ArticleWeight {
            get { return ReadProperty<int>(ArticleWeightProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> ArticleWeightProperty = RegisterProperty<int>(p => ((PriceSearchValue)p).ArticleWeight, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int ContactWeight {
            get { return ReadProperty<int>(ContactWeightProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> ContactWeightProperty = RegisterProperty<int>(p => ((PriceSearchValue)p).ContactWeight, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));

        public int IDContact {
            get { return ReadProperty<int>(IDContactProperty); }
        } protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => ((PriceSearchValue)p).IDContact, new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));


        #endregion

        #region Constructor

        protected PriceSearchValue(DataMap map) : base(map) { }

        protected PriceSearchValue() { }

        #endregion

        #region Serialization

        protected PriceSearchValue(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion
    }
}
