/*
 * Represents one task-type row: read-only values loaded from a DataMap, plus a list of
 * operation-type IDs parsed from an XML column. Get(map) builds an entry and runs Fetch, which
 * copies the row values, turns IDOperationTypeXml into IDOperationTypeList and marks the entry as
 * old. New() returns an entry that skips all of this.
 */
using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using System.Xml.Linq;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Елемент довідника TaskType
    /// </summary>
    [Serializable]
    public sealed class TaskTypeEntry : DialEntryBase<TaskTypeEntry>
    {
    
        #region Properties

        /// <summary>
        /// Task: IDTaskGroup
        /// </summary>
        /// <value>1 member(-s), the <see cref="int" />.</value>
        private static IPropertyInfo<int> IDTaskGroupProperty = RegisterProperty<int>(p => p.IDTaskGroup);
        public int IDTaskGroup
        {
            get { return ReadProperty(IDTaskGroupProperty); }
        }
        /// <summary>
        /// Task: BOType
        /// </summary>
        /// <value>1 member(-s), the <see cref="string" />.</value>
        private static IPropertyInfo<string> BOTypeProperty = RegisterProperty<string>(p => p.BOType);
        public string BOType
        {
            get { return ReadProperty(BOTypeProperty); }
        }
        /// <summary>
        /// Task: UCType
        /// </summary>
        /// <value>1 member(-s), the <see cref="string" />.</value>
        private static IPropertyInfo<string> UCTypeProperty = RegisterProperty<string>(p => p.UCType);
        public string UCType
        {
            get { return ReadProperty(UCTypeProperty); }
        }
        /// <summary>
        /// Task: Color
        /// </summary>
        /// <value>1 member(-s), the <see cref="string" />.</value>
        private static IPropertyInfo<string> ColorProperty = RegisterProperty<string>(p => p.Color);
        public string Color
        {
            get { return ReadProperty(ColorProperty); }
        }
        /// <summary>
        /// Task: SoundNotification
        /// </summary>
        /// <value>1 member(-s), the <see cref="string" />.</value>
        private static IPropertyInfo<string> SoundNotificationProperty = RegisterProperty<string>(p => p.SoundNotification);
        public string SoundNotification
        {
            get { return ReadProperty(SoundNotificationProperty); }
        }

        /// <summary>
        /// Task: IDOperationTypeXml - XML "<IDOperationTypeXml Checked="true"><ID>20</ID><ID>31</ID></IDOperationTypeXml>
        /// </summary>
        /// <value>1 member(-s), the <see cref="string" />.</value>
        private static IPropertyInfo<string> IDOperationTypeXmlProperty = RegisterProperty<string>(p => p.IDOperationTypeXml);
        public string IDOperationTypeXml
        {
            get { return ReadProperty(IDOperationTypeXmlProperty); }
        }
        /// <summary>
        /// Task: IDOperationTypeList
        /// </summary>
        /// <value>1 member(-s), the <see cref="int[]" />.</value>
        private static IPropertyInfo<int[]> IDOperationTypeListProperty = RegisterProperty<int[]>(p => p.IDOperationTypeList, new PropertyMetadata.Fetch(false));
        /// <summary>
        /// Registered with Fetch(false) metadata and set only by Fetch, which derives it from
        /// IDOperationTypeXml.
        /// </summary>
        public int[] IDOperationTypeList
        {
            get { return ReadProperty(IDOperationTypeListProperty); }
        }
        #endregion

        #region Constructors

        private TaskTypeEntry()
        { }

        private TaskTypeEntry(DataMap map)
            : this()
        {
            Fetch(map);
        }

        #endregion

        #region Serialization Constructor

        private TaskTypeEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Server side methods
        #region DataAccess

        /// <summary>
        /// Creates a blank entry without running Fetch, so neither the XML parsing nor MarkOld is
        /// applied. TaskType.GetNewEntry calls this.
        /// </summary>
        static internal TaskTypeEntry New()
        {
            return new TaskTypeEntry();
        }

        static internal TaskTypeEntry Get(DataMap map)
        {
            return new TaskTypeEntry(map);
        }

        /// <summary>
        /// FetchValues must run first, because the XML string read below is one of the values it
        /// loads.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);

            if (!string.IsNullOrEmpty(this.IDOperationTypeXml))
            {
                // Descendants("ID") finds ID elements at any depth, and only their text is used;
                // attributes such as Checked are not read. Example: XML holding
                // <ID>20</ID><ID>31</ID> yields [20, 31]. Malformed XML makes XDocument.Parse
                // throw, and a non-integer ID makes int.Parse throw.
                XDocument xdoc = XDocument.Parse(this.IDOperationTypeXml);
                this.LoadProperty<int[]>(IDOperationTypeListProperty, 
                    (from p in xdoc.Descendants("ID") select int.Parse(p.Value)).ToArray());
            }
            else
            {
                // A null or empty XML string gives an empty array, so the list is never null after
                // Fetch.
                this.LoadProperty<int[]>(IDOperationTypeListProperty, new int[]{ });
            }

            // Marks the entry as loaded from storage rather than new.
            this.MarkOld();
        }
        #region Helpers

        #endregion
        #endregion

        #endregion
    }
}
