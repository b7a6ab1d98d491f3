/*
 * Defines a dial, a lookup list, of operation types and the entry type it holds. Each entry is
 * read from a data row and exposes read-only BOType and UCType strings and a list of
 * IDOperationTypePrev IDs. The dial is fetched by a code, and the base class builds entries from
 * rows through the method that GetGetChildMethod returns.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using AvalancheX.Components;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class OperationTypeEntry : DialEntryBase<OperationTypeEntry>
    {
        #region Business Methods

        private static IPropertyInfo<String> BOTypeProperty = RegisterProperty<String>(p => p.BOType);
        public String BOType
        {
            get
            {
                return ReadProperty<String>(BOTypeProperty);
            }
        }
        private static IPropertyInfo<String> UCTypeProperty = RegisterProperty<String>(p => p.UCType);
        public String UCType
        {
            get
            {
                return ReadProperty<String>(UCTypeProperty);
            }
        }

        /// <summary>
        /// The fetched value goes through ListConverter&lt;Int32&gt; so it becomes an Int32 array.
        /// The getter has no setter, so the array only comes from a fetch.
        /// </summary>
        private static IPropertyInfo<Int32[]> IDOperationTypePrevProperty = RegisterProperty<Int32[]>(p => p.IDOperationTypePrev, new PropertyMetadata.Fetch { Converter = ListConverter<Int32>.Instance });
        public Int32[] IDOperationTypePrev
        {
            get
            {
                return ReadProperty<Int32[]>(IDOperationTypePrevProperty);
            }
        }
        #endregion

        #region Business and Validation Rules

        #endregion

        #region Factory Methods

        internal static OperationTypeEntry New()
        {
            return new OperationTypeEntry();
        }

        internal static OperationTypeEntry Get(DataMap map)
        {
            return new OperationTypeEntry(map);
        }
        #endregion

        #region Constructors

        private OperationTypeEntry()
            : base()
        {
            //Require use of factory methods
        }

        #region Serialization

        private OperationTypeEntry(DataMap map)
            : this()
        {
            Fetch(map);
        }

        private OperationTypeEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion
        #endregion

        #region Data Access

        /// <summary>
        /// Copies the row's values into the registered properties, then marks the entry as not new.
        /// </summary>
        private void Fetch(DataMap map)
        {
            this.FetchValues(map);

            MarkOld();
        }
        #endregion
    }
}

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class OperationType : DialBase<OperationType, OperationTypeEntry>
    {
        #region Factory Methods

        /// <summary>
        /// Creates an entry and adds it to this dial before returning it, so the caller gets an
        /// entry already in the list.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            OperationTypeEntry result = OperationTypeEntry.New();

            this.Add(result);

            return result;
        }
        protected override Func<DataMap, OperationTypeEntry> GetGetChildMethod()
        {
            // Tells the base class to build each entry from a data row with
            // OperationTypeEntry.Get.
            return OperationTypeEntry.Get;
        }

        public static OperationType Get(String code)
        {
            // On the server the dial is built and fetched in-process. Elsewhere the same Criteria
            // goes through DataPortal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new OperationType();
                result.Fetch(new Criteria(code));

                return result;
            }

            return DataPortal.Fetch<OperationType>(new Criteria(code));
        }
        public static Task<OperationType> GetAsync(String code)
        {
            // Always goes through DataPortal, with no in-process branch for the server as Get has.
            return DataPortal.FetchAsync<OperationType>(new Criteria(code));
        }
        #endregion

        #region Constructor

        private OperationType()
            : base()
        { 
            //Require use of Factory methods
        }

        #region Serialization

        private OperationType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion
        #endregion
    }
}
