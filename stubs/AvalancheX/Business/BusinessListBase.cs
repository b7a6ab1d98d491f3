// Stand-in for the AvalancheX framework (not available): the editable list of business objects, written from the
// callers in src/ (see ../shared/reference/avalanchex-api.md §4.1 BusinessListBase<T,C>, §5b, §5c).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Threading;
using AvalancheX.Business;
using AvalancheX.Caching;
using AvalancheX.Data;
using AvalancheX.Serialization;

namespace AvalancheX
{
    /// <summary>
    /// Editable list of C (any editable object). Adding sets the item's Parent; removing an item that is not new moves
    /// it to DeletedList and marks it deleted (unless CompletelyRemoveChild). Changes raise CollectionChanged (held back
    /// inside CollectionChangedBatch) and are reported to the list's parent; item changes reach OnChildChanged.
    /// </summary>
    [Serializable]
    public abstract class BusinessListBase<T, C> : ObservableCollection<C>, IBusinessNode, IDataPortalTarget, IEditableBusinessObjectList,
        IChild, INotifyCollectionChanged, INotifyPropertyChanged, ISerializable
        where T : BusinessListBase<T, C>
    {
        private const string StatePrefix = "!l:";

        private readonly List<C> _deletedList = new List<C>();
        private bool _isReadOnly;

        [NonSerialized]
        private object _parent;
        [NonSerialized]
        private int _batchDepth;
        [NonSerialized]
        private bool _batchChanged;
        [NonSerialized]
        private int _loading;
        [NonSerialized]
        private int _busy;

        [field: NonSerialized]
        public new event NotifyCollectionChangedEventHandler CollectionChanged;

        [field: NonSerialized]
        public new event PropertyChangedEventHandler PropertyChanged;

        protected BusinessListBase()
        {
        }

        protected BusinessListBase(SerializationInfo info, StreamingContext context)
        {
            using (LoadingBlock())
            {
                int count = info.GetInt32(StatePrefix + "count");
                for (int i = 0; i < count; i++) Add((C)info.GetValue(StatePrefix + "item" + i, typeof(object)));
                int deleted = info.GetInt32(StatePrefix + "deleted");
                for (int i = 0; i < deleted; i++)
                {
                    var item = (C)info.GetValue(StatePrefix + "deleted" + i, typeof(object));
                    if (item is IBusinessNode node) node.NodeParent = this;
                    _deletedList.Add(item);
                }
                _isReadOnly = info.GetBoolean(StatePrefix + "isReadOnly");
            }
            OnSetState(info);
            OnDeserialized();
        }

        #region State

        /// <summary>Removed items that are not new; Update code deletes them, then clears the list.</summary>
        protected List<C> DeletedList => _deletedList;

        /// <summary>When true, items can not be added or removed.</summary>
        public virtual bool IsReadOnly
        {
            get => _isReadOnly;
            set => _isReadOnly = value;
        }

        /// <summary>True when an item is dirty or DeletedList holds items.</summary>
        public virtual bool IsDirty => _deletedList.Count > 0 || this.OfType<IBusinessNode>().Any(i => i.NodeIsDirty);

        public virtual bool IsValid => this.OfType<IBusinessNode>().All(i => i.NodeIsValid);

        public bool IsBusy => _busy > 0;

        protected void MarkBusy() => Interlocked.Increment(ref _busy);

        protected void MarkIdle()
        {
            if (_busy > 0) Interlocked.Decrement(ref _busy);
        }

        /// <summary>The owning object, set when the list is stored in a parent's property.</summary>
        protected object Parent => _parent;

        public bool TryGetParent<P>(out P parent) => ParentChain.TryGet(_parent, out parent);

        /// <summary>
        /// Makes this list the child of the given object, as storing it in one of the object's properties does: the list
        /// reads it as its Parent, reports its changes to it and is saved with it (Save() on the list then refuses). For a
        /// list that no property of its parent holds (the host joins a document's list of stored wheels to its order).
        /// </summary>
        public void SetParent(object parent) => _parent = parent;

        /// <summary>When true, a removed item is dropped instead of moving to DeletedList.</summary>
        protected virtual bool CompletelyRemoveChild => false;

        #endregion

        #region List changes

        protected override void InsertItem(int index, C item)
        {
            CheckWritable();
            if (item is IBusinessNode node)
            {
                node.NodeParent = this;
                if (_deletedList.Remove(item)) node.NodeUndelete();
            }
            base.InsertItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            C item = this[index];
            base.RemoveItem(index);
            Discard(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, C item)
        {
            CheckWritable();
            C old = this[index];
            if (item is IBusinessNode node) node.NodeParent = this;
            base.SetItem(index, item);
            Discard(old);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void ClearItems()
        {
            CheckWritable();
            List<C> items = this.ToList();
            base.ClearItems();
            foreach (C item in items) Discard(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Detaches the item from this list (it no longer reports its changes here).</summary>
        protected virtual void OnRemoveEventHooks(C child)
        {
            if (child is IBusinessNode node && ReferenceEquals(node.NodeParent, this)) node.NodeParent = null;
        }

        private void Discard(C item)
        {
            if (!(item is IBusinessNode node)) return;
            if (!CompletelyRemoveChild && !node.NodeIsNew)
            {
                node.NodeMarkDeleted();
                if (!_deletedList.Contains(item)) _deletedList.Add(item);
            }
            else
            {
                OnRemoveEventHooks(item);
            }
        }

        private void CheckWritable()
        {
            if (_loading == 0 && IsReadOnly) throw new NotSupportedException($"{GetType().Name} is read-only.");
        }

        /// <summary>Holds back CollectionChanged until disposed; then one Reset is raised if anything changed.</summary>
        protected IDisposable CollectionChangedBatch() => CollectionChangedBatch(false);

        protected IDisposable CollectionChangedBatch(bool noEvents)
        {
            return new StateBlock(() => _batchDepth++, () =>
            {
                if (--_batchDepth == 0 && _batchChanged)
                {
                    _batchChanged = false;
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            });
        }

        protected IDisposable CollectionChangedBatch(bool isUntrappedBatch, int _u = 0) => CollectionChangedBatch(isUntrappedBatch);

        protected IDisposable CollectionChangedBatch(bool isEnabled, long _e = 0) => CollectionChangedBatch(isEnabled);

        private new void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_batchDepth > 0 || _loading > 0)
            {
                _batchChanged |= _loading == 0;
                return;
            }
            RaiseCollectionChanged(e);
        }

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            OnPropertyChanged("Count");
            (_parent as IBusinessNode)?.NodeChildChanged(new ChildChangedEventArgs(this, null, e));
        }

        private IDisposable LoadingBlock() => new StateBlock(() => _loading++, () => _loading--);

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>An item (or something below it) changed; the base passes it on to the list's parent.</summary>
        protected virtual void OnChildChanged(ChildChangedEventArgs e)
        {
            (_parent as IBusinessNode)?.NodeChildChanged(e);
        }

        #endregion

        #region Data access

        /// <summary>Runs the procedure with the criteria's parameters (criteria object or DataMap); each row becomes an item through the factory.</summary>
        protected void Fetch(string procedureName, object criteria, Func<DataMap, C> factory, int commandTimeout = -1)
        {
            AddRows(ObjectMapper.FetchRows(procedureName, null, criteria, commandTimeout), factory);
        }

        protected void Fetch<TCriteria, TChild>(string procedureName, TCriteria criteria, Func<DataMap, TChild> factory, int commandTimeout = -1) where TChild : C
        {
            AddRows(ObjectMapper.FetchRows(procedureName, null, criteria, commandTimeout), row => factory(row));
        }

        /// <summary>A procedure without parameters.</summary>
        protected void Fetch(string procedureName, Func<DataMap, C> factory)
        {
            AddRows(ObjectMapper.FetchRows(procedureName, null, null, -1), factory);
        }

        /// <summary>Reads the given columns only.</summary>
        protected void Fetch(string connectionStringCode, string procedureName, int commandTimeout, DataMapping[] resultMappings, DataMap parameters, Func<DataMap, C> factory)
        {
            AddRows(ObjectMapper.FetchRows(procedureName, resultMappings, parameters, commandTimeout), factory);
        }

        protected void Fetch(string source, string procedureName, int commandTimeout, DataMap parameters, Func<DataMap, C> factory)
        {
            AddRows(ObjectMapper.FetchRows(procedureName, null, parameters, commandTimeout), factory);
        }

        private void AddRows(IEnumerable<DataMap> rows, Func<DataMap, C> factory)
        {
            using (LoadingBlock())
            {
                foreach (DataMap row in rows)
                {
                    C item = factory(row);
                    if (item != null) Add(item);
                }
            }
        }

        protected dynamic GetContainerDial(string code) => DialCache.GetDial(code);

        protected D GetContainerDial<D>(string code) => (D)(object)DialCache.GetDial(code);

        #endregion

        #region Data portal and serialization

        /// <summary>Saves a root list through DataPortalUpdate; a list with an item that breaks an Error rule throws.</summary>
        public T Save() => (T)((IDataPortalTarget)this).PortalSave();

        object IDataPortalTarget.PortalSave()
        {
            if (_parent != null) throw new InvalidOperationException($"{GetType().Name} is a child list; save its root object instead.");
            if (!IsDirty) return this;
            if (!IsValid)
            {
                throw new AvalancheException($"{GetType().Name} is not valid and was not saved: " + string.Join(" ", ((IBusinessNode)this).NodeBrokenRules()), ExceptionReportMode.DisplayToUser);
            }
            DataPortalUpdate();
            return this;
        }

        /// <summary>Runs the list's own DataPortalCreate / DataPortal_Create taking the criteria's type, if it has one.</summary>
        protected virtual void DataPortalCreate(object criteria)
        {
            CallTyped("Create", criteria);
        }

        /// <summary>Runs the list's own DataPortalFetch / DataPortal_Fetch taking the criteria's type (private ones too).</summary>
        protected virtual void DataPortalFetch(object criteria)
        {
            if (!CallTyped("Fetch", criteria)) throw new NotSupportedException($"{GetType().Name} does not implement DataPortalFetch.");
        }

        private bool CallTyped(string operation, object criteria)
        {
            MethodInfo method = criteria == null ? null : new[] { "DataPortal" + operation, "DataPortal_" + operation }
                .Select(name => GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { criteria.GetType() }, null))
                .FirstOrDefault(m => m != null && m.GetParameters()[0].ParameterType != typeof(object));
            if (method == null) return false;
            try
            {
                method.Invoke(this, new[] { criteria });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            return true;
        }

        protected virtual void DataPortalUpdate()
        {
            throw new NotSupportedException($"{GetType().Name} does not implement DataPortalUpdate.");
        }

        protected virtual void OnGetState(SerializationInfo info)
        {
        }

        protected virtual void OnSetState(SerializationInfo info)
        {
        }

        /// <summary>Runs at the end of the serialization constructor.</summary>
        protected virtual void OnDeserialized()
        {
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(StatePrefix + "count", Count);
            for (int i = 0; i < Count; i++) info.AddValue(StatePrefix + "item" + i, this[i]);
            info.AddValue(StatePrefix + "deleted", _deletedList.Count);
            for (int i = 0; i < _deletedList.Count; i++) info.AddValue(StatePrefix + "deleted" + i, _deletedList[i]);
            info.AddValue(StatePrefix + "isReadOnly", _isReadOnly);
            OnGetState(info);
        }

        void IDataPortalTarget.PortalCreate(object criteria) => DataPortalCreate(criteria);
        void IDataPortalTarget.PortalFetch(object criteria) => DataPortalFetch(criteria);
        void IDataPortalTarget.PortalUpdate() => DataPortalUpdate();
        void IDataPortalTarget.PortalDeleteSelf() => throw new NotSupportedException($"{GetType().Name} is a list; it can not be deleted.");
        void IDataPortalTarget.PortalExecute(object criteria) => throw new NotSupportedException($"{GetType().Name} is a list; it can not be executed.");

        object IBusinessNode.NodeParent
        {
            get => _parent;
            set => _parent = value;
        }

        bool IBusinessNode.NodeIsDirty => IsDirty;
        bool IBusinessNode.NodeIsValid => IsValid;
        bool IBusinessNode.NodeIsNew => false;
        bool IBusinessNode.NodeIsDeleted => false;

        void IBusinessNode.NodeMarkDeleted()
        {
        }

        void IBusinessNode.NodeUndelete()
        {
        }

        void IBusinessNode.NodeChildChanged(ChildChangedEventArgs e) => OnChildChanged(e);

        IEnumerable<string> IBusinessNode.NodeBrokenRules() => this.OfType<IBusinessNode>().SelectMany(i => i.NodeBrokenRules()).ToList();

        #endregion
    }
}
