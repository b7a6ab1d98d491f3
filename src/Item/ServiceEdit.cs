/*
 * Declares ServiceEdit as a serializable, sealed specialization of Service. Its constructors are
 * private, so instances come only from its own factory methods, from deserialization, or from
 * data-side code inside the class. The nested Criteria extends Item.Criteria with three extra
 * values: FetchChildrenAsync, IsAssortmentDefault and IDArchetype. Create and Fetch read them to
 * decide how children load, whether the assortment default is applied, and which archetype to set.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Item
{

    /// <summary>
    /// ServiceEdit
    /// </summary>
    [Serializable]
    public sealed partial class ServiceEdit : Service
    {
        #region Constructor

        /// <summary>
        /// Constructs ServiceEdit
        /// </summary>
        private ServiceEdit()
        { }

        /// <summary>
        /// Serialization Constructor
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">Serialization Context</param>
        private ServiceEdit(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion Constructor

        #region Criteria

        /// <summary>
        /// Criteria
        /// </summary>
        [Serializable]
        private sealed class Criteria : Item.Criteria
        {

            #region Property Infos

            /// <summary>
            /// Registered like business properties, so the values sit in the criteria's field
            /// storage and are accessed through ReadProperty and LoadProperty.
            /// </summary>
            private static IPropertyInfo<Boolean> FetchChildrenAsyncProperty =
                RegisterProperty<Boolean>(p => ((Criteria)p).FetchChildrenAsync);

            private static IPropertyInfo<Boolean> IsAssortmentDefaultProperty =
                RegisterProperty<Boolean>(p => ((Criteria)p).IsAssortmentDefault);

            private static IPropertyInfo<Int32> IDArchetypeProperty =
                RegisterProperty<Int32>(p => ((Criteria)p).IDArchetype);

            #endregion Property Infos

            #region Properties

            /// <summary>
            /// Gets or sets FetchChildrenAsync
            /// </summary>
            public Boolean FetchChildrenAsync
            {
                // The setter is private, so only the constructor assigns this value.
                get { return ReadProperty(FetchChildrenAsyncProperty); }
                private set { LoadProperty(FetchChildrenAsyncProperty, value); }
            }

            /// <summary>
            /// Gets or sets IsAssortmentDefault
            /// </summary>
            public Boolean IsAssortmentDefault
            {
                // Read by Create only; Fetch ignores it.
                get { return ReadProperty(IsAssortmentDefaultProperty); }
                private set { LoadProperty(IsAssortmentDefaultProperty, value); }
            }

            /// <summary>
            /// Gets or sets IDArchetype
            /// </summary>
            public Int32 IDArchetype
            {
                // Int32.MinValue means no archetype, and Create then leaves IDArchetype alone.
                get { return ReadProperty(IDArchetypeProperty); }
                private set { LoadProperty(IDArchetypeProperty, value); }
            }

            #endregion Properties

            #region Constructor

            /// <summary>
            /// Constructs Criteria
            /// </summary>
            /// <param name="idCatalog">IDCatalog</param>
            /// <param name="idItem">IDItem</param>
            /// <param name="fetchChildrenAsync">FetchChildren Async</param>
            /// <param name="isAssortmentDefault">IsAssortment Default</param>
            /// <param name="languageCode">LanguageCode</param>
            /// <param name="suppressCatalogOwnerValidation">SuppressCatalogOwnerValidation</param>
            /// <param name="idArchetype">IDArchetype</param>
            public Criteria(Int32 idCatalog, Int32 idItem, Boolean fetchChildrenAsync, Boolean isAssortmentDefault,
                            String languageCode, Boolean suppressCatalogOwnerValidation, Int32 idArchetype)
                : base(idCatalog, suppressCatalogOwnerValidation, Int32.MinValue, languageCode)
            {
                // The base constructor receives the catalog id, the validation flag,
                // Int32.MinValue and the language code. The item id is set afterwards, so a Get
                // call with catalog Int32.MinValue still carries its item id to Fetch.
                IDItem = idItem;
                // When true, Create and Fetch leave links, contacts and service to the lazy
                // getters instead of loading them.
                FetchChildrenAsync = fetchChildrenAsync;
                IsAssortmentDefault = isAssortmentDefault;
                IDArchetype = idArchetype;
            }

            #endregion Constructor

            #region Serialization Constructor

            /// <summary>
            /// Serialization Constructor
            /// </summary>
            /// <param name="info">Serialization Info</param>
            /// <param name="context">Serialization Context</param>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }

            #endregion Serialization Constructor
        }

        #endregion Criteria
    }
}
