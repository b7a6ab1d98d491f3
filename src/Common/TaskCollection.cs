using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.ComponentModel;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using VELVITO.Library.Common;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// TaskCollection (editable child list).<br />
    /// This is the <see cref="TaskCollection"/> business object.
    /// </summary>
    /// <remarks>
    /// This class contains a collection of <see cref="Task"/> items.
    /// </remarks>
    [Serializable]
#if !NET45
    [AvalancheX.Transport.RunLocal]
#endif
    public sealed class TaskCollection : AvalancheX.BusinessListBase<TaskCollection, VELVITO.Library.Common.Task>
    {
        #region Properties

        /// <summary> 
        /// Gets or sets the value of the <see cref="TaskCollection.IDTicket"/> property.
        /// </summary>
        /// <value>The value of the <see cref="TaskCollection.IDTicket"/> property.</value>
        internal int IDTicket
        {
            get
            {
                return _idTicket;
            }
            set
            {
                _idTicket = value;
                using (var enumerator = this.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
						enumerator.Current.IDTicket = _idTicket;
                    }
                }
            }
        }

        /// <summary> 
        /// Gets the value of the <see cref="TaskCollection.Ticket"/> property.
        /// </summary>
        /// <value>The value of the <see cref="TaskCollection.Ticket"/> property.</value>
        internal Ticket Ticket
        {
            get { return this.Parent as Ticket; }
        }

        #endregion

        #region Child Factory Methods

        /// <summary>
        /// Adds a new <see cref="Task"/> item to the collection.
        /// </summary>
        /// <param name="idTaskType">The IDTaskType property value of the <see cref="Task"/> item.</param>
        /// <param name="idObject">The IDObject property value of the <see cref="Task"/> item.</param>
        /// <param name="description">The Description property value of the <see cref="Task"/> item.</param>
        /// <param name="idContactScope">The IDContactScope property value of the <see cref="Task"/> item.</param>
        /// <returns>The newly added <see cref="Task"/> item.</returns>
        public Task AddNew(Int32 idTaskType,Int32 idObject,String description,Int32 idContactScope)
        {
            var item = Task.New(idTaskType,_idTicket,idObject,description,idContactScope);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// Factory method. Creates a new <see cref="TaskCollection"/> collection.
        /// </summary>
        public static TaskCollection New(Int32 idTicket)
        {
            return New(new Criteria(idTicket, Int32.MinValue));
        }

        /// <summary>
        /// Factory method. Creates a new <see cref="TaskCollection"/> collection.
        /// </summary>
        /// <param name="criteria">The create criteria.</param>
        private static TaskCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var loader = new TaskCollection();
                loader.Create(criteria);
                return loader;
            }
            else
                return DataPortal.Create<TaskCollection>(criteria);
        }

        /// <summary>
        /// Factory method. Asynchronously loads a <see cref="TaskCollection"/> object.
        /// </summary>
        /// <param name="callback">The completion callback method.</param>
        /// <param name="idTicket">The idTicket parameter of the TaskCollection to fetch.</param>
        public static void Get(EventHandler<DataPortalResult<TaskCollection>> callback, Int32 idTicket, Int32 idTaskExcept = Int32.MinValue)
        {
            DataPortal.BeginFetch<TaskCollection>(new Criteria(idTicket, idTaskExcept), callback);
        }

        /// <summary>
        /// Factory method. Loads a <see cref="TaskCollection"/> object, based on given parameters.
        /// </summary>
        /// <param name="idTicket">The IDTicket parameter of the TaskCollection to fetch.</param>
        /// <returns>A reference to the fetched <see cref="TaskCollection"/> object.</returns>
        public static TaskCollection Get(Int32 idTicket, Int32 idTaskExcept = Int32.MinValue)
        {
            return Get(new Criteria(idTicket, idTaskExcept));
        }

        /// <summary>
        /// Factory method. Loads a <see cref="TaskCollection"/> object, based on given parameters.
        /// </summary>
        /// <param name="criteria">The fetch criteria.</param>
        /// <returns>A reference to the fetched <see cref="TaskCollection"/> object.</returns>
        private static TaskCollection Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var child = new TaskCollection();
                child.Fetch(criteria);
                return child;
            }
            else
                return DataPortal.Fetch<TaskCollection>(criteria);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Prevents a default instance of the <see cref="TaskCollection"/> type from being created.
        /// </summary>
        private TaskCollection() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskCollection"/> type.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private TaskCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Serialization State

        private int _idTicket = int.MinValue;
        #region State Fields

        /// <summary>
        /// Called on serializing to add custom values to the serialized state.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idTicket", _idTicket);
        }

        /// <summary>
        /// Called on deserialized to get custom values from the serialized state.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            if (info.GetNameSet().Contains("_idTicket"))
                _idTicket = info.GetValue<int>("_idTicket");
        }

        #endregion

        #endregion

        #region Data Access

        /// <summary>
        /// Creates a new <see cref="TaskCollection"/> collection.
        /// </summary>
        /// <param name="criteria">The create criteria.</param>
        private void Create(Criteria criteria)
        {
            // idTicket
            _idTicket = criteria.IDTicket;
        }

        /// <summary>
        /// Loads a <see cref="TaskCollection"/> collection from the database.
        /// </summary>
        /// <param name="criteria">The fetch criteria.</param>
        private void Fetch(Criteria criteria)
        {
            // idTicket
            _idTicket = criteria.IDTicket;

            DataMap dm;
            dm = new DataMap(2);
            dm.Add("IDTicket", IDTicket);
            if (criteria.IDTaskExcept != Int32.MinValue)
            {
                dm.Add("IDTaskExcept", criteria.IDTaskExcept);
            }
            
            Fetch("pTask_S", dm, Task.Get);
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="Task"/> typed child list collection.
        /// </summary>
        internal void Update()
        {
            using (this.CollectionChangedBatch())
            {
                foreach (var deletedChild in DeletedList)
                {
                    deletedChild.DeleteSelf();
                }
                DeletedList.Clear();

                using (var enumerator = this.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new <see cref="TaskCollection"/> collection.
        /// </summary>
        /// <param name="criteria">The create criteria.</param>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        /// <summary>
        /// Loads a <see cref="TaskCollection"/> collection from the database.
        /// </summary>
        /// <param name="criteria">The fetch criteria.</param>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="TaskCollection"/> object.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ctx.Complete();
            }
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Criteria for TaskCollection list
        /// </summary>
        [Serializable]
        private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
        {
            private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
            public int IDTicket
            {
                get { return ReadProperty(IDTicketProperty); }
                private set { LoadProperty(IDTicketProperty, value); }
            }

            private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTaskExceptProperty = RegisterProperty<int>(p => p.IDTaskExcept);
            public int IDTaskExcept
            {
                get { return ReadProperty(IDTaskExceptProperty); }
                private set { LoadProperty(IDTaskExceptProperty, value); }
            }

            public Criteria(int idTicket, int idTaskExcept)
            {
                this.IDTicket = idTicket;
                this.IDTaskExcept = idTaskExcept;
            }
            
            #region Serialization

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria"/> type.
            /// </summary>
            /// <param name="info">The serialization info.</param>
            /// <param name="context">The streaming context.</param>
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            #endregion
        }

        #endregion
    }
}
