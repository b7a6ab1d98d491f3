// Stand-in for the AvalancheX framework (not available): tree nodes and tree collections, written from the callers
// in src/ (see ../shared/reference/avalanchex-api.md §4.8).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace AvalancheX.Tools
{
    /// <summary>Marker of tree nodes.</summary>
    public interface ITree
    {
    }

    /// <summary>The tree collection a node belongs to (TreeBase.Collection).</summary>
    public interface ITreeCollection<T>
    {
        T GetItem(int id);
        IEnumerable<T> GetChildItems(int id);
        DialSelectionMode SelectionMode { get; }
    }

    /// <summary>A tree node: a dial entry with IDParent (int.MinValue = root) inside a TreeCollectionBase.</summary>
    [Serializable]
    public abstract class TreeBase<T> : DialEntryBase<T>, ITree
        where T : TreeBase<T>
    {
        protected static readonly PropertyInfo<int> IDParentProperty = RegisterProperty<int>(p => p.IDParent, string.Empty, int.MinValue);
        private static readonly PropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => p.IsSelected,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));
        private static readonly PropertyInfo<bool> CollapsedProperty = RegisterProperty<bool>(p => p.Collapsed,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));

        protected TreeBase()
        {
        }

        protected TreeBase(DataMap map) : base(map)
        {
        }

        protected TreeBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public int IDParent
        {
            get => ReadProperty(IDParentProperty);
            set => SetProperty(IDParentProperty, value);
        }

        /// <summary>Selection state (not saved); with SelectionMode Cascade the node's descendants follow it.</summary>
        public bool IsSelected
        {
            get => ReadProperty(IsSelectedProperty);
            set
            {
                if (IsSelected == value) return;
                LoadProperty(IsSelectedProperty, value);
                OnPropertyChanged(IsSelectedProperty);
                ITreeCollection<T> collection = Collection;
                if (collection != null && collection.SelectionMode == DialSelectionMode.Cascade)
                {
                    foreach (T child in collection.GetChildItems(ID).ToList()) child.IsSelected = value;
                }
            }
        }

        /// <summary>UI state (not saved).</summary>
        public bool Collapsed
        {
            get => ReadProperty(CollapsedProperty);
            set
            {
                if (Collapsed == value) return;
                LoadProperty(CollapsedProperty, value);
                OnPropertyChanged(CollapsedProperty);
            }
        }

        /// <summary>The tree collection holding this node, or null.</summary>
        public ITreeCollection<T> Collection => Parent as ITreeCollection<T>;

        public bool HasChildNodes => ChildItems.Any();

        /// <summary>The nodes whose IDParent is this node's ID (none outside a collection).</summary>
        public IEnumerable<T> ChildItems => Collection?.GetChildItems(ID) ?? Enumerable.Empty<T>();

        /// <summary>True when no node follows this one as its child: the last node of a path (a region tree's region).</summary>
        public bool LastNode => !HasChildNodes;

        /// <summary>Depth: 0 for a root node.</summary>
        public int Level
        {
            get
            {
                int level = 0;
                ITreeCollection<T> collection = Collection;
                var seen = new HashSet<int> { ID };
                for (T parent = collection?.GetItem(IDParent); parent != null && seen.Add(parent.ID); parent = collection.GetItem(parent.IDParent)) level++;
                return level;
            }
        }

        /// <summary>Saves the node; called by TreeCollectionBase.UpdateCore. The base has no procedure to run.</summary>
        protected internal virtual void Update()
        {
            throw new NotSupportedException($"{GetType().Name} does not implement Update.");
        }

        /// <summary>Deletes the node's row; called by TreeCollectionBase.UpdateCore for removed nodes.</summary>
        protected internal virtual new void DeleteSelf()
        {
            base.DeleteSelf();
        }

        /// <summary>Gives the node its stored id and moves the children that pointed at the old id to it.</summary>
        protected void UpdateIDAndReferences(int id)
        {
            int oldID = ID;
            if (Parent is IEnumerable<T> siblings)
            {
                foreach (T child in siblings.Where(i => !ReferenceEquals(i, this) && i.IDParent == oldID).ToList())
                {
                    child.LoadCore(IDParentProperty, id);
                }
            }
            LoadCore(IDProperty, id);
        }
    }

    /// <summary>A tree collection: a dial of nodes linked by IDParent.</summary>
    [Serializable]
    public abstract class TreeCollectionBase<T, C> : DialBase<T, C>, ITreeCollection<C>
        where T : TreeCollectionBase<T, C>
        where C : TreeBase<C>
    {
        protected TreeCollectionBase()
        {
        }

        protected TreeCollectionBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string Code { get; set; }

        public DateTime Timestamp { get; set; }

        public DialSelectionMode SelectionMode { get; set; }

        public C GetItem(int id) => this.FirstOrDefault(i => i.ID == id);

        public IEnumerable<C> GetChildItems(int id) => this.Where(i => i.IDParent == id).ToList();

        /// <summary>Parents before their children (roots first, then level by level); nodes in a cycle last.</summary>
        public IEnumerable<C> GetItemsOrderedForUpdate()
        {
            var result = new List<C>();
            var done = new HashSet<C>();
            var ids = new HashSet<int>(this.Select(i => i.ID));
            var level = this.Where(i => i.IDParent == int.MinValue || !ids.Contains(i.IDParent) || i.IDParent == i.ID).ToList();
            while (level.Count > 0)
            {
                foreach (C item in level) if (done.Add(item)) result.Add(item);
                var parentIDs = new HashSet<int>(level.Select(i => i.ID));
                level = this.Where(i => !done.Contains(i) && parentIDs.Contains(i.IDParent)).ToList();
            }
            result.AddRange(this.Where(i => !done.Contains(i)));
            return result;
        }

        /// <summary>Adds a node under the parent of that id, after CheckHierarchyRules.</summary>
        public void Add(C item, int idParent)
        {
            if (!CheckHierarchyRules(GetItem(idParent), item)) throw new InvalidOperationException("The item can not be added under the given parent.");
            item.IDParent = idParent;
            Add(item);
        }

        /// <summary>Whether <paramref name="child"/> may sit under <paramref name="parent"/> (null = root); the base allows all.</summary>
        protected virtual bool CheckHierarchyRules(C parent, C child) => true;

        /// <summary>Parent/child/level information is computed from IDParent on each read, so there is nothing to rebuild.</summary>
        protected void FillTreeInfo()
        {
        }

        /// <summary>Deletes the removed nodes, then saves the others, parents first.</summary>
        protected virtual void UpdateCore()
        {
            using (CollectionChangedBatch())
            {
                foreach (C item in DeletedList) CallMostDerived(item, nameof(TreeBase<C>.DeleteSelf));
                DeletedList.Clear();
                foreach (C item in GetItemsOrderedForUpdate()) CallMostDerived(item, nameof(TreeBase<C>.Update));
            }
        }

        /// <summary>UpdateCore in a transaction, then OnSaved.</summary>
        protected override void DataPortalUpdate()
        {
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                UpdateCore();
                scope.Complete();
            }
            OnSaved((T)this, null, null);
        }

        protected virtual void OnSaved(T newObject, Exception e, object userState)
        {
        }

        /// <summary>
        /// Calls the node's most derived parameterless method of that name: node classes often declare their own
        /// Update()/DeleteSelf() (hiding the TreeBase ones), and that is the one that saves them.
        /// </summary>
        private static void CallMostDerived(C item, string name)
        {
            for (Type type = item.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(item, null);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                return;
            }
        }
    }
}
