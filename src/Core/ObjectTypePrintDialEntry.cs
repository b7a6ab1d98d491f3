/*
 * Holds one print template entry of the print dial: the object type, the user, a global default
 * flag, and owner-specific settings stored as XML in OwnerData. That XML is parsed lazily into a
 * dictionary keyed by owner id. IsOwnerDefault, GetPrintParams, IsDefaultOrOwnerDefault and
 * GetOrder all read from that dictionary. ObjectTypePrintDial.GetEntry uses the last two to filter
 * and rank entries.
 */
using System;
using AvalancheX.Tools;
using AvalancheX.Data;
using System.Collections.Generic;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using XmlConvert = System.Xml.XmlConvert;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectTypePrintDialEntry : DialEntryBase<ObjectTypePrintDialEntry>
    {
        #region Properties

        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        private static IPropertyInfo<int> IDUserProperty = RegisterProperty<int>(p => p.IDUser);
        public int IDUser
        {
            get { return ReadProperty(IDUserProperty); }
        }

        private static IPropertyInfo<bool> IsDefaultProperty = RegisterProperty<bool>(p => p.IsDefault);
        public bool IsDefault
        {
            get { return ReadProperty(IsDefaultProperty); }
        }

        private static IPropertyInfo<string> OwnerDataProperty = RegisterProperty<string>(p => p.OwnerData);
        public string OwnerData
        {
            get { return ReadProperty(OwnerDataProperty); }
        }

        /// <summary>
        /// Not serialized, so a deserialized entry starts with null here and parses OwnerData again
        /// on first use.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, Tuple<bool, string, int>> _ownerDataParsed = null;
        private Dictionary<int, Tuple<bool, string, int>> OwnerDataParsed
        {
            get
            {
                if (_ownerDataParsed == null)
                {
                    if (!string.IsNullOrEmpty(OwnerData))
                    {
                        // Each R element describes one owner. IDOwner is the key, and the tuple
                        // holds IsDefault, PrinterTypeCode (empty when absent) and CopyCount
                        // (int.MinValue when absent). Example: an element with IDOwner="7",
                        // IsDefault="true" and no other attributes maps 7 to (true, "",
                        // int.MinValue). A missing IDOwner or IsDefault attribute throws
                        // NullReferenceException. Two R elements with the same IDOwner make
                        // ToDictionary throw ArgumentException.
                        _ownerDataParsed = XDocument.Parse(OwnerData).Descendants("R").ToDictionary(
                            p => XmlConvert.ToInt32(p.Attribute("IDOwner").Value),
                            l => new Tuple<bool, string, int>(XmlConvert.ToBoolean(l.Attribute("IsDefault").Value),
                                l.Attribute("PrinterTypeCode")?.Value ?? string.Empty,
                                l.Attribute("CopyCount") != null ? XmlConvert.ToInt32(l.Attribute("CopyCount").Value) : int.MinValue));
                    }
                    else
                        _ownerDataParsed = new Dictionary<int, Tuple<bool, string, int>>();
                }
                return _ownerDataParsed;
            }
        }

        public bool IsOwnerDefault(int idOwner)
        {
            // An owner absent from the data is never an owner default, regardless of the global
            // flag.
            return OwnerDataParsed.ContainsKey(idOwner) && OwnerDataParsed[idOwner].Item1;
        }

        public (string printerTypeCode, int copyCount) GetPrintParams(int idOwner)
        {
            // Owners without settings get an empty printer type code and int.MinValue copies, the
            // same values used for absent attributes.
            return OwnerDataParsed.ContainsKey(idOwner) ? (OwnerDataParsed[idOwner].Item2, OwnerDataParsed[idOwner].Item3) : (string.Empty, int.MinValue);
        }

        public bool IsDefaultOrOwnerDefault(int idOwner)
        {
            return IsDefault || IsOwnerDefault(idOwner);
        }

        /// <summary>
        /// priority definition, the smaller is returned, the higher is priority
        /// </summary>
        public int GetOrder(int idOwner)
        {
            // Worked values: an entry that is the default for owner 7 returns 0 for owner 7, even
            // when IsDefault is also true. For owner 8 the same entry returns 1 if IsDefault is
            // true and 2 otherwise.
            if (IsOwnerDefault(idOwner))
                return 0;
            if (IsDefault)
                return 1;
            return 2;
        }

        #endregion

        #region Factory

        public static ObjectTypePrintDialEntry New()
        {
            return new ObjectTypePrintDialEntry();
        }

        public static ObjectTypePrintDialEntry Get(DataMap map)
        {
            return new ObjectTypePrintDialEntry(map);
        }

        #endregion

        #region Construction
        private ObjectTypePrintDialEntry()
            : base()
        { }

        private ObjectTypePrintDialEntry(DataMap map)
            : base(map)
        {}

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectTypePrintDialEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        { }

        #endregion
    }
}
