namespace VELVITO.Library.Core
{
	using System;
	using System.Linq;
	using System.Xml.Linq;
	using System.Collections.Generic;

	using AvalancheX;
	using AvalancheX.Tools;
	using AvalancheX.Data;
	using AvalancheX.Security;
	using AvalancheX.Business;
	using AvalancheX.Transport.Client;
	using AvalancheX.Business.FieldManager;

	using BRATEREX.Library.Properties;


    /// <summary>
    /// Represents a dial-entry base class for <see cref="ContactBranchNetEntry">objects</see>.
    /// </summary>
    /// <remarks /> 
    /// <related type="Article" href="">How to retrieve dial-entry objects for <em>ContactBranchNetEntry</em></related>  
    [Serializable]
    public class ContactBranchNetEntry : DialEntryBase<ContactBranchNetEntry>
    {
        #region Business Methods
        /// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<bool> IsDefaultProperty = RegisterProperty<bool>(p => p.IsDefault);

        /// <summary>
        /// Is default
        /// </summary>
        /// <remarks />		
        public bool IsDefault
        {
            get { return ReadProperty(IsDefaultProperty); }
        }

		/// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<string> SalesOrganizationCodeProperty = RegisterProperty<string>(p => p.SalesOrganizationCode, BRATEREX.Library.Properties.Resources.ContactNet_SalesOrganizationCode);

        /// <summary>
        /// SalesOrganizationCode
        /// </summary>
        /// <remarks />
        public string SalesOrganizationCode
        {
            get { return ReadProperty(SalesOrganizationCodeProperty); }
        }

		/// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<string> DistributionChannelCodeProperty = RegisterProperty<string>(p => p.DistributionChannelCode, BRATEREX.Library.Properties.Resources.ContactNet_DistributionChannelCode);

        /// <summary>
        /// DistributionChannelCode
        /// </summary>
        /// <remarks />
        public string DistributionChannelCode
        {
            get { return ReadProperty(DistributionChannelCodeProperty); }
        }

		/// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<Int32> IDWebShopProperty = RegisterProperty<Int32>(p => p.IDWebShop, BRATEREX.Library.Properties.Resources.ContactNet_IDWebShop);

        /// <summary>
        /// Gets the IDWebShop
        /// </summary>
        /// <remarks />
        public Int32 IDWebShop
        {
            get { return ReadProperty(IDWebShopProperty); }
        }

        /// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<Int32> IDPositionBranchProperty = RegisterProperty<Int32>(p => p.IDPositionBranch);

        /// <summary>
        /// IDPositionBranch
        /// </summary>
        /// <remarks />
        public Int32 IDPositionBranch
        {
            get { return ReadProperty(IDPositionBranchProperty); }
        }




        /// <summary>
        /// Filled on first read from IDBranchListXml and then cached; it is not rebuilt if the XML
        /// changes later.
        /// </summary>
        private List<Int32> _idBranchList;
		/// <summary>
        /// Gets the branch identifiers read from <see cref="IDBranchListXml"/>.
        /// </summary>
        /// <remarks />
        public List<Int32> IDBranchList
        {
            get 
            {
                if (_idBranchList == null)
                {
                    // Reads every ID element at any depth. Null or empty XML gives an empty list.
                    // Malformed XML or a non-integer ID throws each time the property is read,
                    // because nothing is cached then.
                    if (!string.IsNullOrEmpty(IDBranchListXml))
                        _idBranchList = XDocument.Parse(IDBranchListXml).Descendants("ID").Select(p => int.Parse(p.Value)).ToList();
                    else
                        _idBranchList = new List<Int32>();
                }
                return _idBranchList;
            }
        }

		/// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<string> IDBranchListXmlProperty = RegisterProperty<string>(p => p.IDBranchListXml);

        /// <summary>
        /// IDBranchListXml
        /// </summary>
        /// <remarks />
        public String IDBranchListXml
        {
            get { return ReadProperty(IDBranchListXmlProperty); }
        }

		/// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<Int32> IDBranchSupportProperty = RegisterProperty<Int32>(p => p.IDBranchSupport);

        /// <summary>
        /// IDBranchSupport
        /// </summary>
        /// <remarks />
        public Int32 IDBranchSupport
        {
            get { return ReadProperty(IDBranchSupportProperty); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates a new <em>ContactBranchNetEntry</em> object.
        /// </summary>
        /// <returns>The new <em>ContactBranchNetEntry</em> object.</returns>
        /// <remarks />
        internal static ContactBranchNetEntry New()
        {
            // Builds a blank entry; it is not added to any list here.
            return new ContactBranchNetEntry();
        }

        /// <summary>
        /// Gets a <em>ContactBranchNetEntry</em> object from the list.
        /// </summary>
        /// <param name="map">The data-map returned from the database</param>
        /// <returns>The <em>ContactBranchNetEntry</em> object.</returns>
        /// <remarks />
        internal static ContactBranchNetEntry Get(DataMap map)
        {
			// Entry values come from the data map through the base constructor.
			return new ContactBranchNetEntry(map);
        }
 
        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of <see cref="ContactBranchNetEntry"/> from being created externally.
        /// </summary>
        /// <remarks />
        ContactBranchNetEntry()
            : base()
        {
			// Empty on purpose.	
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactBranchNetEntry"/> class using the provided data map.
        /// </summary>
        /// <param name="map">The <see cref="AvalancheX.Data.DataMap">data-map</see> returned from the database.</param>
        /// <remarks />
        ContactBranchNetEntry(DataMap map)
            : base(map)
        {
			// Empty on purpose.	
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactBranchNetEntry"/> class. 
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> object which holds the serialized data for the object.</param>
        /// <param name="context">The <see cref="StreamingContext"/> object which describes the context of the serialized stream.</param>
        /// <remarks />
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2245:DoNotAssignStaticFromInstanceMembers", MessageId = "AvalancheX.Business.ManagedObjectBase`1.RegisterProperty<AvalancheX.Business.FieldManager.ISerializableFieldInfo>(System.Linq.Expressions.Expression`1<System.Func`2<!0,System.Object>>)")]
        ContactBranchNetEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Empty on purpose.
        }
        #endregion
    }
}
