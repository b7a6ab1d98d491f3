/*
 * Holds one read-only search result for a partner, built from a single DataMap. Get calls the
 * private constructor, which runs Fetch to take the values from the map through FetchValues and
 * then calls MarkOld. The role list arrives as a bracketed string and is turned into an int array
 * when loaded. FullAddress is composed from the street, house number, ZIP and city fields each
 * time it is read.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// All public properties have getters only, so after loading, an instance cannot be changed
    /// through its public members.
    /// </summary>
    [Serializable]
    public sealed class PartnerHint : BusinessBase<PartnerHint>
    {
        #region Properties
        private static readonly IPropertyInfo<int> IDPartnerProperty =
            RegisterProperty<int>(_ => _.IDPartner);
        public int IDPartner => ReadProperty(IDPartnerProperty);

        private static readonly IPropertyInfo<int> IDOwnerProperty =
            RegisterProperty<int>(_ => _.IDOwner);
        public int IDOwner => ReadProperty(IDOwnerProperty);

        private static readonly IPropertyInfo<int> IDContactProperty =
            RegisterProperty<int>(_ => _.IDContact);
        public int IDContact => ReadProperty(IDContactProperty);

        private static readonly IPropertyInfo<int> IDObjectTypeProperty =
            RegisterProperty<int>(_ => _.IDObjectType);
        public int IDObjectType => ReadProperty(IDObjectTypeProperty);

        /// <summary>
        /// ConvertSource strips every leading and trailing '[' and ']', so "[3,7]" reaches
        /// ListConverter&lt;int&gt; as "3,7". ConvertTarget throws NotSupportedException, so the
        /// value can only be read in and never written back through this converter.
        /// </summary>
        private class IDRoleListConverter : DataConverterBase<IDRoleListConverter, string, int[]>
        {
            public override int[] ConvertSource(string source)
                => ListConverter<int>.Instance.ConvertSource(source.Trim('[', ']'));

            public override string ConvertTarget(int[] target)
                => throw new NotSupportedException();
        }

        /// <summary>
        /// The converter is attached through the Fetch metadata, which ties it to loading values
        /// rather than to any other direction.
        /// </summary>
        private static readonly IPropertyInfo<int[]> IDRoleListProperty =
            RegisterProperty<int[]>(_ => _.IDRoleList,
                new PropertyMetadata.Fetch { Converter = IDRoleListConverter.Instance });
        public int[] IDRoleList => ReadProperty(IDRoleListProperty);

        private static readonly IPropertyInfo<string> ContactNameProperty =
            RegisterProperty<string>(_ => _.ContactName, Resources.Contact_Name);
        public string ContactName => ReadProperty(ContactNameProperty);

        private static readonly IPropertyInfo<string> NumIDProperty =
            RegisterProperty<string>(_ => _.NumID, Resources.ContactCompany_NumID);
        public string NumID => ReadProperty(NumIDProperty);

        private static readonly IPropertyInfo<string> EANProperty =
            RegisterProperty<string>(_ => _.EAN);
        public string EAN => ReadProperty(EANProperty);

        private static readonly IPropertyInfo<string> StreetProperty =
            RegisterProperty<string>(_ => _.Street);
        public string Street => ReadProperty(StreetProperty);

        private static readonly IPropertyInfo<string> HouseNumProperty =
            RegisterProperty<string>(_ => _.HouseNum);
        public string HouseNum => ReadProperty(HouseNumProperty);

        private static readonly IPropertyInfo<string> CityProperty =
            RegisterProperty<string>(_ => _.City);
        public string City => ReadProperty(CityProperty);

        private static readonly IPropertyInfo<string> ZIPProperty =
            RegisterProperty<string>(_ => _.ZIP);
        public string ZIP => ReadProperty(ZIPProperty);

        private static readonly IPropertyInfo<string> FullAddressProperty =
            RegisterProperty<string>(_ => _.FullAddress, Resources.PartnerHint_FullAddress);

        /// <summary>
        /// Joins street with house number and ZIP with city by spaces, drops any group that came
        /// out empty, then joins the groups with a comma. Street "Main", HouseNum "5", ZIP "12345",
        /// City "Town" gives "Main 5, 12345 Town". With no street or house number the result is
        /// just "12345 Town", and with every part blank it is an empty string. The value is
        /// computed here rather than read from FullAddressProperty.
        /// </summary>
        public string FullAddress => string.Join(", ", RemoveEmptyStrings(
            string.Join(" ", RemoveEmptyStrings(Street, HouseNum)),
            string.Join(" ", RemoveEmptyStrings(ZIP, City))));
        #endregion

        #region Misc
        /// <summary>
        /// Drops null, empty and whitespace-only entries, so string.Join never leaves doubled or
        /// dangling separators.
        /// </summary>
        private string[] RemoveEmptyStrings(params string[] values)
            => values.Where(i => !string.IsNullOrWhiteSpace(i)).ToArray();

        internal static PartnerHint Get(DataMap map)
            => new PartnerHint(map);
        #endregion

        #region Constructors
        private PartnerHint(DataMap map)
        {
            Fetch(map);
        }

        private PartnerHint()
        { /* require use of factory method */ }

        /// <summary>
        /// Used when an instance is deserialized; the base constructor restores the state.
        /// </summary>
        private PartnerHint(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion

        #region Data Access
        /// <summary>
        /// Values are loaded first and MarkOld is called last, so the object is marked only once it
        /// holds the fetched data.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
        #endregion
    }
}
