#region Using Directives

using System;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

#endregion

namespace VELVITO.Library.Common
{
    #region Entry

    /// <summary>
    /// Represents an event type entry.
    /// </summary>
    [Serializable()]
    public class EventTypeEntry: DialEntryBase<EventTypeEntry>
    {
        #region Business Methods

        /// <summary>
        /// Gets a ID object type property.
        /// </summary>
        private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);

        /// <summary>
        /// Gets the object type ID.
        /// </summary>
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        /// <summary>
        /// Gets a bo type property.
        /// </summary>
        private static readonly IPropertyInfo<string> BOTypeProperty = RegisterProperty<string>(p => p.BOType);

        public string BOType
        {
            get { return ReadProperty(BOTypeProperty); }
        }

        /// <summary>
        /// Gets a is unique property.
        /// </summary>
        private static readonly IPropertyInfo<bool> IsUniqueProperty = RegisterProperty<bool>(p => p.IsUnique);

        /// <summary>
        /// Gets the is unique.
        /// </summary>
        public bool IsUnique
        {
            get { return ReadProperty(IsUniqueProperty); }
        }

        /// <summary>
        /// Gets a id event var type XML property.
        /// </summary>
        private static readonly IPropertyInfo<string> IDEventVarTypeXmlProperty = RegisterProperty<string>(p => p.IDEventVarTypeXml);

        /// <summary>
        /// Gets the id event var type XML.
        /// </summary>
        public string IDEventVarTypeXml
        {
            get { return ReadProperty(IDEventVarTypeXmlProperty); }
        }

        /// <summary>
        /// Gets a id event var type list property.
        /// </summary>
        private static readonly IPropertyInfo<int[]> IDEventVarTypeListProperty = RegisterProperty<int[]>(p => p.IDEventVarTypeList, new Fetch(false));

        /// <summary>
        /// Gets the id event var type list.
        /// </summary>
        public int[] IDEventVarTypeList
        {
            get { return ReadProperty(IDEventVarTypeListProperty); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new blank entry.
        /// </summary>
        internal static EventTypeEntry New()
        {
            return new EventTypeEntry();
        }

        /// <summary>
        /// Creates a new <see cref="EventTypeEntry" />.
        /// </summary>
        /// <param name="map">The data map.</param>
        internal static EventTypeEntry Get(DataMap map)
        {
            return new EventTypeEntry(map);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventTypeEntry" /> class.
        /// </summary>
        private EventTypeEntry()
        {
            /* Require use of factory methods */
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventTypeEntry" /> class.
        /// </summary>
        /// <param name="map">The data map.</param>
        private EventTypeEntry(DataMap map)
            : base(map)
        {
        }

        #endregion

        #region Serialization Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EventTypeEntry" /> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private EventTypeEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Sets the entry values based on the given data map.
        /// </summary>
        /// <param name="map">The data map from which to set entry values.</param>
        /// <remarks>
        /// Also includes the id event var type list.
        /// </remarks>
        protected override void FetchValues(DataMap map)
        {
            base.FetchValues(map);

            if (!string.IsNullOrEmpty(IDEventVarTypeXml))
            {
                var ids = XDocument.Parse(IDEventVarTypeXml).Descendants("ID").Select(p => int.Parse(p.Value)).ToArray();
                LoadProperty(IDEventVarTypeListProperty, ids);
            }
            else
            {
                LoadProperty(IDEventVarTypeListProperty, new int[] { });
            }
        }
        #endregion
    }

    #endregion

    #region Dial

    /// <summary>
    /// Represents the event type dial.
    /// </summary>
    [Serializable()]
    public class EventType: DialBase<EventType, EventTypeEntry>
    {
        #region Overrides

        /// <summary>
        /// Get a new unsaved entry.
        /// </summary>
        /// <remarks>
        /// Manually adds the new entry to the dial.
        /// </remarks>
        public override IDialEntry GetNewEntry()
        {
            var entry = EventTypeEntry.New();
            Add(entry);
            return entry;
        }

        /// <summary>
        /// Returns a method which is used to create the child object from a data map.
        /// </summary>
        protected override Func<DataMap, EventTypeEntry> GetGetChildMethod()
        {
            return EventTypeEntry.Get;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Gets the event type dial of the given code
        /// </summary>
        /// <param name="code">The code.</param>
        public static EventType Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new EventType();
                dial.Fetch(new Criteria(code));
                return dial;
            }
            return DataPortal.Fetch<EventType>(new Criteria(code));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventType" /> class.
        /// </summary>
        protected EventType()
        {
            /* Require use of factory methods */
        }

        #endregion

        #region Serialization Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EventType" /> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private EventType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }

    #endregion
}
