/*
 * Test root object whose Fetch assigns a negative id from its own static counter, a name built
 * from that id, and a freshly fetched ChildItemCollection. Reading ID, writing Name and calling
 * IncrementID are allowed only while ID is below 1, so all three lock once IncrementID has raised
 * the id to 1. Get runs Fetch directly on the server and otherwise goes through the data portal,
 * whose DataPortalFetch calls the same Fetch. GetAsync and the callback overload always use the
 * data portal.
 */
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Test
{

    [Serializable]
    public sealed class RootObject : AvalancheX.BusinessBase<RootObject>
    {
        #region Business properties

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDProperty = RegisterProperty<int>(p => p.ID);

        public int ID
        {
            get => ReadProperty(IDProperty);
            private set => SetProperty(IDProperty, value);
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);

        public string Name
        {
            get => ReadProperty(NameProperty);
            set => SetProperty(NameProperty, value);
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<ChildItemCollection> ChildItemCollectionProperty = RegisterProperty<ChildItemCollection>(p => p.ChildItemCollection);

        public ChildItemCollection ChildItemCollection => ReadProperty(ChildItemCollectionProperty);

        #endregion Business properties

        public override bool CanReadProperty(string propertyName)
        {
            // Example: fetched with ID -1, two IncrementID calls bring it to 1, after which this
            // returns false.
            if (propertyName == "ID")
                return ID < 1;
            return base.CanReadProperty(propertyName);
        }

        public override bool CanWriteProperty(string propertyName)
        {
            if (propertyName == "Name")
                return ID < 1;
            return base.CanWriteProperty(propertyName);
        }

        public override bool CanExecuteMethod(string methodName)
        {
            if (methodName == "IncrementID")
                return ID < 1;
            return base.CanExecuteMethod(methodName);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Name's writability depends on ID, so a change to ID also raises a change
            // notification for Name.
            if (propertyName == "ID")
            {
                OnPropertyChanged(NameProperty);
            }
        }

        public void IncrementID()
        {
            ID++;
        }

        /// <summary>
        /// Starts an asynchronous fetch; the result arrives through the callback, not as a return
        /// value.
        /// </summary>
        public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<RootObject>> callback)
        {
            AvalancheX.Transport.Client.DataPortal.BeginFetch<RootObject>(callback);
        }

        public static RootObject Get()
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                RootObject rootObject = new();
                rootObject.Fetch();
                return rootObject;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<RootObject>();
            }
        }

        public static Task<RootObject> GetAsync()
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<RootObject>();
        }

        /// <summary>
        /// Separate from ChildItem's counter, so root ids and child ids count down independently.
        /// </summary>
        static int _lastID = 0;

        #region Constructors

        private RootObject()
        {
        }

        private RootObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
            base(info, context)
        {
        }

        #endregion Constructors

        private void Fetch()
        {
            // Pre-decrement gives the first root -1; the name and the child collection are then
            // built from the new id.
            LoadProperty(IDProperty, --_lastID);
            LoadProperty(NameProperty, $"Název {ID}");
            LoadProperty(ChildItemCollectionProperty, ChildItemCollection.Get());
            MarkOld();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch();
        }
    }
}
