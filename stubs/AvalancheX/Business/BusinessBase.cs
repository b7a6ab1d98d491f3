// Stand-in for the AvalancheX framework (not available): the editable business object, written from the callers in
// src/ (see ../shared/reference/avalanchex-api.md §4.1 BusinessBase<T>, §5b, §5c).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Caching;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Validation;

namespace AvalancheX
{
    /// <summary>
    /// Editable root or child object. State: new and dirty until MarkOld; SetProperty checks write access, marks the
    /// object dirty, runs the property's rules and raises PropertyChanged; a child object or list held in a registered
    /// property counts for IsDirty/IsValid and reports its changes through OnChildChanged.
    /// </summary>
    [Serializable]
    public abstract class BusinessBase<T> : ManagedObjectBase<T>, IBusinessNode, IDataPortalTarget, IEditableBusinessObject,
        IManagedObject, IChild, INotifyPropertyChanged, INotifyDataErrorInfo
        where T : BusinessBase<T>
    {
        private bool _isNew = true;
        private bool _isDirty = true;
        private bool _isDeleted;
        private bool _isReadOnly;
        private bool _suppressReadOnly;

        [NonSerialized]
        private object _parent;
        [NonSerialized]
        private ValidationRules _validationRules;
        [NonSerialized]
        private int _busy;
        [NonSerialized]
        private int _bypassPropertyChecks;
        [NonSerialized]
        private HashSet<IPropertyInfo> _loading;
        [NonSerialized]
        private readonly object _sync = new object();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected BusinessBase()
        {
        }

        protected BusinessBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #region State

        public bool IsNew => _isNew;

        public bool IsDeleted => _isDeleted;

        /// <summary>True when one of this object's own tracked properties changed (children ignored).</summary>
        public virtual bool IsSelfDirty => _isDirty;

        /// <summary>True when this object, or a child object or list held in a tracked property, is dirty.</summary>
        public virtual bool IsDirty => IsSelfDirty || TrackedChildren(dirty: true).Any(c => c.NodeIsDirty);

        /// <summary>No broken rule of Error severity on this object or a tracked child.</summary>
        public virtual bool IsValid => !ValidationRules.HasErrors && TrackedChildren(dirty: false).All(c => c.NodeIsValid);

        public BrokenRulesCollection BrokenRulesCollection => ValidationRules.GetBrokenRules();

        public bool IsBusy
        {
            get
            {
                lock (_sync)
                {
                    return _busy > 0 || _loading?.Count > 0;
                }
            }
        }

        public virtual bool IsReadOnly
        {
            get => _isReadOnly;
            set => _isReadOnly = value;
        }

        /// <summary>While true, IsReadOnly does not block writes.</summary>
        public virtual bool SuppressReadOnly
        {
            get => _suppressReadOnly;
            set => _suppressReadOnly = value;
        }

        /// <summary>The owning list or object, set when this object is added to a list or stored in a parent's property.</summary>
        protected object Parent => _parent;

        /// <summary>Existing and clean: IsNew, IsDirty and IsSelfDirty become false.</summary>
        public void MarkOld()
        {
            _isNew = false;
            MarkClean();
        }

        /// <summary>New and dirty (e.g. after its row was deleted).</summary>
        public void MarkNew()
        {
            _isNew = true;
            _isDeleted = false;
            _isDirty = true;
        }

        /// <summary>Clears the dirty flags; IsNew is kept.</summary>
        protected void MarkClean()
        {
            _isDirty = false;
            Fields.MarkClean();
        }

        /// <summary>Marks the object for deletion; the row is deleted by the following save (DataPortalDeleteSelf).</summary>
        public void Delete()
        {
            _isDeleted = true;
            _isDirty = true;
        }

        public bool TryGetParent<P>(out P parent) => ParentChain.TryGet(_parent, out parent);

        protected IDisposable BusyBlock => new StateBlock(() => Interlocked.Increment(ref _busy), () => Interlocked.Decrement(ref _busy));

        /// <summary>Inside the block SetProperty skips the write checks (CanWriteProperty, IsReadOnly).</summary>
        protected IDisposable BypassPropertyChecks => new StateBlock(() => _bypassPropertyChecks++, () => _bypassPropertyChecks--);

        private IEnumerable<IBusinessNode> TrackedChildren(bool dirty)
        {
            foreach (var (property, node) in ChildNodes())
            {
                PropertyMetadata.TrackStatus track = property.GetMetadata<PropertyMetadata.TrackStatus>();
                if (track == null || (dirty ? track.IsDirtyTracked : track.IsValidTracked)) yield return node;
            }
        }

        #endregion

        #region Properties

        protected void SetProperty<P>(IPropertyInfo<P> propertyInfo, P value)
        {
            SetPropertyCore(propertyInfo, value, null);
        }

        /// <summary>As SetProperty; <paramref name="onChanged"/>(old, new) runs after an actual change.</summary>
        protected void SetProperty<P>(IPropertyInfo<P> propertyInfo, P value, Action<P, P> onChanged)
        {
            SetPropertyCore(propertyInfo, value, onChanged == null ? (Action<object, object>)null : (o, n) => onChanged((P)o, (P)n));
        }

        protected void SetInstanceValue(string propertyName, object value)
        {
            IPropertyInfo property = FindProperty(propertyName) ?? throw new ArgumentException($"{GetType().Name} has no registered property {propertyName}.", nameof(propertyName));
            SetPropertyCore(property, ValueConverter.To(value, property.Type), null);
        }

        protected object GetInstanceValue(string propertyName)
        {
            IPropertyInfo property = FindProperty(propertyName) ?? throw new ArgumentException($"{GetType().Name} has no registered property {propertyName}.", nameof(propertyName));
            return ReadCore(property);
        }

        /// <summary>ReadProperty behind a CanReadProperty check: the type's default when reading is not allowed.</summary>
        protected P GetProperty<P>(IPropertyInfo<P> propertyInfo)
        {
            return CanReadProperty(propertyInfo.Name) ? ReadProperty(propertyInfo) : default(P);
        }

        private void SetPropertyCore(IPropertyInfo propertyInfo, object value, Action<object, object> onChanged)
        {
            if (_bypassPropertyChecks == 0) CanWriteProperty(propertyInfo.Name, true);
            object oldValue = ReadCore(propertyInfo);
            if (Equals(oldValue, value))
            {
                if (!Fields.FieldExists(propertyInfo)) LoadCore(propertyInfo, value);
                return;
            }
            bool tracked = propertyInfo.GetMetadata<PropertyMetadata.TrackStatus>()?.IsDirtyTracked ?? true;
            LoadCore(propertyInfo, value, markDirty: true);
            if (tracked) _isDirty = true;
            ValidationRules.CheckRules(propertyInfo);
            onChanged?.Invoke(oldValue, value);
            OnPropertyChanged(propertyInfo.Name);
        }

        public virtual bool CanReadProperty(string propertyName) => true;

        /// <summary>False while the object is read-only (unless SuppressReadOnly).</summary>
        public virtual bool CanWriteProperty(string propertyName) => !IsReadOnly || SuppressReadOnly;

        /// <summary>As CanWriteProperty; with <paramref name="throwOnFalse"/> a refusal throws a SecurityException.</summary>
        public bool CanWriteProperty(string propertyName, bool throwOnFalse)
        {
            bool result = CanWriteProperty(propertyName);
            if (!result && throwOnFalse) throw new SecurityException($"Property {propertyName} of {GetType().Name} can not be changed.");
            return result;
        }

        public virtual bool CanExecuteMethod(string methodName) => true;

        protected virtual bool IsAuthorizable => true;

        protected AuthorizationRules AuthorizationRules { get; } = new AuthorizationRules();

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
            (_parent as IBusinessNode)?.NodeChildChanged(new ChildChangedEventArgs(this, args, null));
        }

        protected void OnPropertyChanged(IPropertyInfo propertyInfo)
        {
            OnPropertyChanged(propertyInfo.Name);
        }

        /// <summary>A child object or list (or something below it) changed; the base passes it on to the parent.</summary>
        protected virtual void OnChildChanged(ChildChangedEventArgs e)
        {
            (_parent as IBusinessNode)?.NodeChildChanged(e);
        }

        #endregion

        #region Async loading

        /// <summary>True when the property has no value yet and no load of it is running.</summary>
        protected bool ShouldLoadPropertyAsync<P>(IPropertyInfo<P> propertyInfo)
        {
            lock (_sync)
            {
                return !Fields.FieldHasValue(propertyInfo) && !(_loading?.Contains(propertyInfo) ?? false);
            }
        }

        /// <summary>Starts the factory; when its task completes the value is loaded and PropertyChanged raised.</summary>
        protected void LoadPropertyAsync<P>(IPropertyInfo<P> propertyInfo, Func<Task<P>> factory)
        {
            LoadAsyncCore(propertyInfo, () => factory());
        }

        protected void LoadBasePropertyAsync<B, P>(IPropertyInfo<B> propertyInfo, Func<Task<P>> factory) where P : B
        {
            LoadAsyncCore(propertyInfo, () => factory());
        }

        private void LoadAsyncCore<P>(IPropertyInfo propertyInfo, Func<Task<P>> start)
        {
            lock (_sync)
            {
                if (_loading == null) _loading = new HashSet<IPropertyInfo>();
                if (!_loading.Add(propertyInfo)) return;
            }
            Task<P> task = null;
            try
            {
                task = start();
            }
            catch
            {
                Finish(false);
                throw;
            }
            if (task.IsCompleted)
            {
                Finish(task.Status == TaskStatus.RanToCompletion);
                if (task.IsFaulted) task.GetAwaiter().GetResult();
            }
            else
            {
                task.ContinueWith(t => Finish(t.Status == TaskStatus.RanToCompletion), TaskScheduler.Default);
            }

            void Finish(bool loaded)
            {
                lock (_sync)
                {
                    _loading.Remove(propertyInfo);
                }
                if (!loaded) return;
                LoadCore(propertyInfo, task.Result);
                OnPropertyChanged(propertyInfo.Name);
            }
        }

        #endregion

        #region Rules

        /// <summary>The object's rules; AddBusinessRules runs once, on first use.</summary>
        public ValidationRules ValidationRules
        {
            get
            {
                if (_validationRules == null)
                {
                    _validationRules = new ValidationRules(this, OnErrorsChanged);
                    AddBusinessRules();
                }
                return _validationRules;
            }
        }

        protected virtual void AddBusinessRules()
        {
        }

        public void CheckRules() => ValidationRules.CheckRules();

        public void CheckRules(string propertyName) => ValidationRules.CheckRules(propertyName);

        protected virtual void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>The texts of the property's broken rules of Error severity.</summary>
        protected virtual IEnumerable GetErrors(string propertyName)
        {
            return ValidationRules.GetBrokenRules().GetBrokenRules(propertyName).Where(r => r.Severity == RuleSeverity.Error).Select(r => r.Description).ToList();
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) => GetErrors(propertyName);

        bool INotifyDataErrorInfo.HasErrors => ValidationRules.HasErrors;

        #endregion

        #region Data access

        /// <summary>Loads the registered properties from a row (see ObjectMapper.FetchValues); no dirty marking, no rules.</summary>
        protected virtual void FetchValues(DataMap map)
        {
            ObjectMapper.FetchValues(this, map);
        }

        /// <summary>Runs the procedure with the criteria's parameters and loads the first row; no row throws (ThrowNotFound).</summary>
        protected void Fetch(string procedureName, object criteria, int commandTimeout = -1, int mapper = -1)
        {
            if (!TryFetch(procedureName, criteria, commandTimeout)) ThrowNotFound();
        }

        /// <summary>As Fetch; false when the procedure returns no row.</summary>
        protected bool TryFetch(string procedureName, object criteria, int commandTimeout = -1)
        {
            DataMap row = ObjectMapper.FetchRows(procedureName, null, criteria, commandTimeout).FirstOrDefault();
            if (row == null) return false;
            FetchValues(row);
            return true;
        }

        /// <summary>Reads the given columns of the first row of the procedure.</summary>
        protected void Fetch(string procedureName, DataMapping[] mappings, DataMap parameters)
        {
            DataMap row = ObjectMapper.FetchRows(procedureName, mappings, parameters, -1).FirstOrDefault();
            if (row == null) ThrowNotFound();
            FetchValues(row);
        }

        protected void ThrowNotFound()
        {
            throw new AvalancheException($"{GetType().Name}: the record was not found.", FetchNotFoundReportMode);
        }

        protected virtual ExceptionReportMode FetchNotFoundReportMode => ExceptionReportMode.Error;

        /// <summary>
        /// Writes this object through one procedure (see ObjectMapper.Update): its properties allowed by Insert (new) or
        /// Update metadata, IDUser, then the entries of <paramref name="map"/>; output values are read back into the
        /// properties and into <paramref name="map"/>. Does not MarkOld.
        /// </summary>
        protected void Update(string procedureName, DataMap map = null, int timeout = -1, bool forceUpdate = false, bool enableRuleProcessing = false, bool doNotWaitForResult = false, bool useTransaction = false)
        {
            if (!useTransaction)
            {
                ObjectMapper.Update(this, IsNew, procedureName, map, timeout, enableRuleProcessing, doNotWaitForResult);
                return;
            }
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                ObjectMapper.Update(this, IsNew, procedureName, map, timeout, enableRuleProcessing, doNotWaitForResult);
                scope.Complete();
            }
        }

        /// <summary>As Update; <typeparamref name="O"/> names the object type whose properties are mapped (this object's).</summary>
        protected void Update<O>(string procedureName, DataMap map = null, int timeout = -1, bool forceUpdates = false)
        {
            Update(procedureName, map, timeout, forceUpdates);
        }

        protected void Update(string procedureName, int timeout, bool forceUpdate = false)
        {
            Update(procedureName, null, timeout, forceUpdate);
        }

        /// <summary>Runs the procedure with exactly <paramref name="values"/> (plus <paramref name="outputs"/>); outputs are left in <paramref name="values"/>.</summary>
        protected void Update(string connectionStringCode, string procedureName, int timeout, bool forceUpdate, DataMapping[] outputs, DataMap values)
        {
            ObjectMapper.Execute(procedureName, timeout, outputs, values);
        }

        /// <summary>
        /// Deletes this object's row through <c>p&lt;TypeName&gt;_D</c> with its Key properties, then marks it new.
        /// Nothing happens for a new object.
        /// </summary>
        public void DeleteSelf()
        {
            if (IsNew) return;
            var map = new DataMap();
            foreach (IPropertyInfo key in RegisteredProperties.Where(p => p.GetMetadata<PropertyMetadata.Key>() != null))
            {
                map.Add(key.DataMapping, ReadCore(key));
            }
            if (map.Count == 0) throw new NotSupportedException($"{GetType().Name} has no Key property to delete by.");
            ServiceProvider.GetService<IPersister>().Execute("p" + GetType().Name + "_D", map);
            MarkNew();
        }

        /// <summary>The code list (dial) of that code from the shared dial cache.</summary>
        protected dynamic GetContainerDial(string code) => DialCache.GetDial(code);

        protected D GetContainerDial<D>(string code) => (D)(object)DialCache.GetDial(code);

        #endregion

        #region Data portal

        /// <summary>
        /// Saves a root: a deleted object through DataPortalDeleteSelf (then new), a dirty one through DataPortalUpdate
        /// (then old); an object with a broken Error rule (rules run when a property is set and on CheckRules) throws
        /// with the broken rules' texts and nothing is saved.
        /// </summary>
        public T Save() => (T)((IDataPortalTarget)this).PortalSave();

        object IDataPortalTarget.PortalSave()
        {
            if (_parent != null) throw new InvalidOperationException($"{GetType().Name} is a child object; save its root object instead.");
            if (IsDeleted)
            {
                if (!IsNew) DataPortalDeleteSelf();
                MarkNew();
                return this;
            }
            if (!IsDirty) return this;
            if (!IsValid)
            {
                throw new AvalancheException($"{GetType().Name} is not valid and was not saved: " + string.Join(" ", BrokenRuleTexts(this)), ExceptionReportMode.DisplayToUser);
            }
            DataPortalUpdate();
            MarkOld();
            return this;
        }

        public T Clone() => (T)ObjectCloner.Clone(this);

        protected virtual void DataPortalCreate(object criteria)
        {
        }

        protected virtual void DataPortalFetch(object criteria)
        {
            throw new NotSupportedException($"{GetType().Name} does not implement DataPortalFetch.");
        }

        protected virtual void DataPortalUpdate()
        {
            throw new NotSupportedException($"{GetType().Name} does not implement DataPortalUpdate.");
        }

        protected virtual void DataPortalDeleteSelf()
        {
            throw new NotSupportedException($"{GetType().Name} does not implement DataPortalDeleteSelf.");
        }

        protected virtual void DataPortalExecute(object criteria)
        {
            throw new NotSupportedException($"{GetType().Name} does not implement DataPortalExecute.");
        }

        void IDataPortalTarget.PortalCreate(object criteria) => DataPortalCreate(criteria);
        void IDataPortalTarget.PortalFetch(object criteria) => DataPortalFetch(criteria);
        void IDataPortalTarget.PortalUpdate() => DataPortalUpdate();
        void IDataPortalTarget.PortalDeleteSelf() => DataPortalDeleteSelf();
        void IDataPortalTarget.PortalExecute(object criteria) => DataPortalExecute(criteria);

        #endregion

        #region Framework internals

        object IBusinessNode.NodeParent
        {
            get => _parent;
            set => _parent = value;
        }

        bool IBusinessNode.NodeIsDirty => IsDirty;
        bool IBusinessNode.NodeIsValid => IsValid;
        bool IBusinessNode.NodeIsNew => IsNew;
        bool IBusinessNode.NodeIsDeleted => IsDeleted;
        void IBusinessNode.NodeMarkDeleted() => Delete();

        void IBusinessNode.NodeUndelete()
        {
            _isDeleted = false;
        }

        void IBusinessNode.NodeChildChanged(ChildChangedEventArgs e) => OnChildChanged(e);

        IEnumerable<string> IBusinessNode.NodeBrokenRules() => BrokenRuleTexts(this);

        private IEnumerable<string> BrokenRuleTexts(BusinessBase<T> source)
        {
            IEnumerable<string> own = source.ValidationRules.GetBrokenRules().Where(r => r.Severity == RuleSeverity.Error).Select(r => r.Description);
            return own.Concat(source.TrackedChildren(dirty: false).SelectMany(c => c.NodeBrokenRules())).ToList();
        }

        private const string StatePrefix = "!s:";

        internal override void GetStateCore(SerializationInfo info)
        {
            info.AddValue(StatePrefix + "isNew", _isNew);
            info.AddValue(StatePrefix + "isDirty", _isDirty);
            info.AddValue(StatePrefix + "isDeleted", _isDeleted);
            info.AddValue(StatePrefix + "isReadOnly", _isReadOnly);
            info.AddValue(StatePrefix + "suppressReadOnly", _suppressReadOnly);
            info.AddValue(StatePrefix + "hasBrokenRules", _validationRules != null && _validationRules.GetBrokenRules().Count > 0);
            base.GetStateCore(info);
        }

        internal override void SetStateCore(SerializationInfo info)
        {
            SerializationInfoExtensions.NameSet names = info.GetNameSet();
            if (names.Contains(StatePrefix + "isNew"))
            {
                _isNew = info.GetBoolean(StatePrefix + "isNew");
                _isDirty = info.GetBoolean(StatePrefix + "isDirty");
                _isDeleted = info.GetBoolean(StatePrefix + "isDeleted");
                _isReadOnly = info.GetBoolean(StatePrefix + "isReadOnly");
                _suppressReadOnly = info.GetBoolean(StatePrefix + "suppressReadOnly");
            }
            base.SetStateCore(info);
            // Broken rules are not copied: a copy of an object with broken rules checks its rules again.
            if (names.Contains(StatePrefix + "hasBrokenRules") && info.GetBoolean(StatePrefix + "hasBrokenRules")) ValidationRules.CheckRules();
        }

        #endregion
    }

    /// <summary>Walks up the Parent chain (framework-internal).</summary>
    internal static class ParentChain
    {
        internal static bool TryGet<P>(object start, out P parent)
        {
            for (object node = start; node != null; node = (node as IBusinessNode)?.NodeParent)
            {
                if (node is P found)
                {
                    parent = found;
                    return true;
                }
            }
            parent = default(P);
            return false;
        }
    }
}
