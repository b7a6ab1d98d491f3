/*
 * Holds the units of one item for one object type, loads them through the data portal and saves
 * them inside one transaction. Each factory wraps the item and object type in a Criteria. Get
 * fetches in place when running on the server and goes through DataPortal elsewhere. FetchCore
 * reads stored rows for a positive item ID and otherwise builds one unit per dial entry of the
 * object type. Role 1 marks the default unit: DefaultUnit reads and moves that role and points the
 * other units' IDUnitTo at it, and HasMeasures reads from that unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemUnitCollection : BusinessListBase<ItemUnitCollection, ItemUnit>
    {
        private int _idItem = int.MinValue;
        public int IDItem
        {
            get
            {
                return _idItem;
            }
            internal set
            {
                // The new ID is pushed to every child only when it differs, so setting the same
                // value leaves the children untouched.
                if (!_idItem.Equals(value))
                {
                    _idItem = value;
                    foreach (ItemUnit item in this)
                    {
                        item.IDItem = _idItem;
                    }
                }
            }
        }

        private int _idObjectType = int.MinValue;
        public int IDObjectType
        {
            get
            {
                return _idObjectType;
            }
        }

        public int DefaultUnit
        {
            get
            {
                int result = int.MinValue;

                // The unit must carry role 1 and also be Selected; otherwise the result stays
                // int.MinValue.
                ItemUnit defaultUnit = this.FirstOrDefault(i => i.IDUnitRoleList.Contains(/*defaultID*/1) &&
                    i.Selected);

                if (defaultUnit != null)
                {
                    result = defaultUnit.IDUnit;
                }

                return result;
            }
            set
            {
                //Set roleUnitTo to false
                ItemUnit oldRoleUnitTo = this.FirstOrDefault(i => i.IDUnitRoleList.Contains(/*defaultID*/1));
                if (oldRoleUnitTo != null)
                {
                    oldRoleUnitTo.IDUnitRoleList.Remove(1);
                    oldRoleUnitTo.RoleListChanged();
                }

                if (!value.Equals(int.MinValue))
                {
                    // First throws InvalidOperationException when no unit has this IDUnit, after
                    // role 1 has already been removed above.
                    ItemUnit unitTo = this.Where(iu => iu.IDUnit.Equals(value)).First();
                    // The role list is replaced, so any other roles this unit held are dropped.
                    unitTo.IDUnitRoleList = new List<int>() { 1 };

                    //Assign UnitTo to other units who are not set as roleunitto
                    foreach (ItemUnit unit in this)
                    {
                        // Every unit except the new default now converts to it; for example, if
                        // value is 5, each other unit gets IDUnitTo 5.
                        if (!unit.IDUnitRoleList.Contains(1))
                        {
                            unit.IDUnitTo = value;
                        }
                    }
                }
                else
                {
                    // int.MinValue clears the default, and every unit's amounts, roles, target
                    // unit and indivisible amount are reset to their MinValue markers.
                    foreach (ItemUnit unit in this)
                    {
                        unit.AmountFrom = decimal.MinValue;
                        unit.AmountTo = decimal.MinValue;
                        unit.IDUnitRoleList = new List<int>();
                        unit.IDUnitTo = int.MinValue;
                        unit.IndivisibleAmountItem = decimal.MinValue;
                    }
                }
            }

        }

        public bool HasMeasures
        {
            get
            {
                bool result = false;

                // Unlike the DefaultUnit getter, this takes the role 1 unit without checking
                // Selected.
                ItemUnit defaultUnit = this.FirstOrDefault(i => i.IDUnitRoleList.Contains(/*defaultID*/1));

                if (defaultUnit != null)
                {
                    result = defaultUnit.HasMeasures;
                }

                return result;
            }
        }

        #region EntityGroupRef
        public Dictionary<int, string> UnitSource
        {
            get
            {
                // ToDictionary throws ArgumentException if two dial entries of the same object
                // type share an ID.
                return (ToolSupport.GetDial("UnitX") as UnitDial)
                .Where(i => i.IDObjectType == IDObjectType)
                .ToDictionary(k => k.ID, v => v.Name);
            }
        }
        #endregion

        #region Construction
        public static ItemUnitCollection Get(int idItem, int idObjectType)
        {
            return Get(new Criteria(idItem, idObjectType));
        }

        public static Task<ItemUnitCollection> GetAsync(int idItem, int idObjectType)
        {
            return DataPortal.FetchAsync<ItemUnitCollection>(new Criteria(idItem, idObjectType));
        }

        public static void Get(EventHandler<DataPortalResult<ItemUnitCollection>> completed, int idItem, int idObjectType)
        {
            DataPortal.BeginFetch<ItemUnitCollection>(new Criteria(idItem, idObjectType), completed);
        }

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region PropertyInfos
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
            public int IDItem
            {
                get { return ReadProperty(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            public int IDObjectType
            {
                get { return ReadProperty(IDObjectTypeProperty); }
                private set { LoadProperty(IDObjectTypeProperty, value); }
            }
            #endregion

            public Criteria(int idItem, int idObjectType) { IDItem = idItem; IDObjectType = idObjectType; }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        private static ItemUnitCollection Get(Criteria criteria)
        {
            // On the server the collection is built and fetched directly; on the client DataPortal
            // carries the call.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new ItemUnitCollection();
                item.Fetch(criteria);
                return item;
            }
            else
            {
                return DataPortal.Fetch<ItemUnitCollection>(criteria);
            }
        }

        private static Task<ItemUnitCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ItemUnitCollection>(criteria);
        }

        private ItemUnitCollection() { }

        private ItemUnitCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // UnitSource is written along with both IDs, but OnSetState below reads back only the
            // two IDs.
            info.AddValue("_idItem", _idItem);
            info.AddValue("_idObjectType", _idObjectType);
            info.AddValue("UnitSource", UnitSource);// proxy for entity pick list
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            SerializationInfoExtensions.NameSet members = info.GetNameSet();
            // Each ID is restored only when present, so state without it keeps the int.MinValue
            // default.
            if (members.Contains("_idItem"))
                _idItem = info.GetValue<int>("_idItem");
            if (members.Contains("_idObjectType"))
                _idObjectType = info.GetValue<int>("_idObjectType");
        }

        private void Create(Criteria criteria)
        {
            _idItem = criteria.IDItem;
            // ItemUnit.New is the child factory for stored rows, while Fetch passes ItemUnit.Get.
            FetchCore(criteria, ItemUnit.New);
        }

        private void Fetch(Criteria criteria)
        {
            FetchCore(criteria, ItemUnit.Get);
        }

        private void FetchCore(Criteria criteria, Func<AvalancheX.Data.DataMap, ItemUnit> getChild)
        {
            _idItem = criteria.IDItem;
            _idObjectType = criteria.IDObjectType;

            // Only a positive item ID reads the stored rows; zero, negative or int.MinValue builds
            // units from the dial.
            if (_idItem > 0)
            {

                Fetch("pItemUnit_S", criteria, getChild);

            }
            else
            {
                // This branch always uses ItemUnit.Get, whatever factory was passed, so Create and
                // Fetch give the same units here.
                foreach (UnitDialEntry unit in ToolSupport.GetDial("UnitX"))
                {
                    if (unit.IDObjectType.Equals(_idObjectType))
                    {
                        Add(ItemUnit.Get(_idItem, unit.ID));
                    }
                }
            }
        }

        internal void Update()
        {
            // The child updates run inside the CollectionChangedBatch scope, which is disposed
            // when the loop ends or throws.
            using (this.CollectionChangedBatch(false))
            {
                foreach (ItemUnit unit in this)
                {
                    unit.Update();
                }
            }
        }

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
            // Complete is reached only after every child Update has returned, so an exception from
            // any unit skips it.
            using (ITransactionScope ts = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }

        }
        #endregion
    }
}
