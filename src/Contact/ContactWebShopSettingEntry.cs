/*
 * Holds one row of web shop settings: contact details, document and receipt texts, image fields,
 * links and login values, all exposed as get-only properties. Every property is registered through
 * RegisterProperty and read through ReadProperty. Nothing in this class writes them, so their
 * values come from the DataMap handed to the base constructor or from deserialization. Several
 * string fields carry Base64 data, and each of these has a companion Bin property that decodes it
 * on every read. Entries are built through the internal New and Get factories, which
 * ContactWebShopSettingDial uses for new entries and for fetched rows.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Validation;
using System;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;

namespace VELVITO.Library.Contact
{
    [Serializable()]
    public sealed class ContactWebShopSettingEntry : DialEntryBase<ContactWebShopSettingEntry>
    {
        #region Properties

        /// <summary>
        /// Static registration shared by all instances; the lambda names the property under which
        /// the value is stored and read.
        /// </summary>
        private static readonly IPropertyInfo<string> LogoProperty = RegisterProperty<string>(p => p.Logo);
        /// <summary>
        /// Logo firmy v Base64
        /// </summary>
        public string Logo
        {
            get { return ReadProperty(LogoProperty); }
        }

        /// <summary>
        /// Decodes Logo from Base64 on every access and returns a new array each time. A null or
        /// empty Logo gives null. A string that is not valid Base64 makes Convert.FromBase64String
        /// throw FormatException. For example, "AQI=" decodes to the two bytes 1 and 2.
        /// </summary>
        public byte[] LogoBin
        {
            get
            {
                if (string.IsNullOrEmpty(this.Logo))
                    return null;
                return Convert.FromBase64String(this.Logo);
            }
        }



        private static readonly IPropertyInfo<string> StampProperty = RegisterProperty<string>(p => p.Stamp);
        /// <summary>
        /// Razítko firmy v Base64
        /// </summary>
        public string Stamp
        {
            get { return ReadProperty(StampProperty); }
        }

        /// <summary>
        /// Same rule as LogoBin applied to Stamp: null for a null or empty string, FormatException
        /// for invalid Base64.
        /// </summary>
        public byte[] StampBin
        {
            get
            {
                if (string.IsNullOrEmpty(this.Stamp))
                    return null;
                return Convert.FromBase64String(this.Stamp);
            }
        }

        private static readonly IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone);
        /// <summary>
        /// Telefon
        /// </summary>
        public string Phone
        {
            get { return ReadProperty(PhoneProperty); }
        }

        private static readonly IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email);
        /// <summary>
        /// E-mail
        /// </summary>
        public string Email
        {
            get { return ReadProperty(EmailProperty); }
        }

        private static readonly IPropertyInfo<string> SimpleInvoiceHeaderProperty = RegisterProperty<string>(p => p.SimpleInvoiceHeader);
        /// <summary>
        /// Hlavička pokladního dokladu
        /// </summary>
        public string SimpleInvoiceHeader
        {
            get { return ReadProperty(SimpleInvoiceHeaderProperty); }
        }

        /// <summary>
        /// Only the header is stored as Base64 and has a decoded form; SimpleInvoiceText1 and
        /// SimpleInvoiceText2 are plain strings without a Bin companion.
        /// </summary>
        public byte[] SimpleInvoiceHeaderBin
        {
            get
            {
                if (string.IsNullOrEmpty(this.SimpleInvoiceHeader))
                    return null;
                return Convert.FromBase64String(this.SimpleInvoiceHeader);
            }
        }

        private static readonly IPropertyInfo<string> SimpleInvoiceText1Property = RegisterProperty<string>(p => p.SimpleInvoiceText1);
        /// <summary>
        /// Rodný text pokladního dokladu 1
        /// </summary>
        public string SimpleInvoiceText1
        {
            get { return ReadProperty(SimpleInvoiceText1Property); }
        }

        private static readonly IPropertyInfo<string> SimpleInvoiceText2Property = RegisterProperty<string>(p => p.SimpleInvoiceText2);
        /// <summary>
        /// Rodný text pokladního dokladu 2
        /// </summary>
        public string SimpleInvoiceText2
        {
            get { return ReadProperty(SimpleInvoiceText2Property); }
        }

        private static readonly IPropertyInfo<string> DocHeaderProperty = RegisterProperty<string>(p => p.DocHeader);
        /// <summary>
        /// Hlavička úvodní strany
        /// </summary>
        public string DocHeader
        {
            get { return ReadProperty(DocHeaderProperty); }
        }

        /// <summary>
        /// Each read decodes again, so a caller that uses the bytes repeatedly can keep the
        /// returned array instead of reading the property in a loop.
        /// </summary>
        public byte[] DocHeaderBin
        {
            get
            {
                if (string.IsNullOrEmpty(this.DocHeader))
                    return null;
                return Convert.FromBase64String(this.DocHeader);
            }
        }

        private static readonly IPropertyInfo<string> DocFooterProperty = RegisterProperty<string>(p => p.DocFooter);
        /// <summary>
        /// Zápatí firmy
        /// </summary>
        public string DocFooter
        {
            get { return ReadProperty(DocFooterProperty); }
        }

        /// <summary>
        /// Decoded as in LogoBin; null when DocFooter is null or empty.
        /// </summary>
        public byte[] DocFooterBin
        {
            get
            {
                if (string.IsNullOrEmpty(this.DocFooter))
                    return null;
                return Convert.FromBase64String(this.DocFooter);
            }
        }

        private static readonly IPropertyInfo<string> DocText1Property = RegisterProperty<string>(p => p.DocText1);
        /// <summary>
        /// Rodný text 1
        /// </summary>
        public string DocText1
        {
            get { return ReadProperty(DocText1Property); }
        }

        private static readonly IPropertyInfo<string> DocText2Property = RegisterProperty<string>(p => p.DocText2);
        /// <summary>
        /// Rodný text 2
        /// </summary>
        public string DocText2
        {
            get { return ReadProperty(DocText2Property); }
        }

        private static readonly IPropertyInfo<string> TSLoginProperty = RegisterProperty<string>(p => p.TSLogin);
        /// <summary>
        /// Terminal Server Login
        /// </summary>
        public string TSLogin
        {
            get { return ReadProperty(TSLoginProperty); }
        }

        private static readonly IPropertyInfo<string> TSPasswordProperty = RegisterProperty<string>(p => p.TSPassword);
        /// <summary>
        /// Termnial Server Heslo
        /// </summary>
        public string TSPassword
        {
            get { return ReadProperty(TSPasswordProperty); }
        }

        private static readonly IPropertyInfo<string> TSGUIDProperty = RegisterProperty<string>(p => p.TSGUID);
        /// <summary>
        /// Termnial Server GUID
        /// </summary>
        public string TSGUID
        {
            get { return ReadProperty(TSGUIDProperty); }
        }

        private static readonly IPropertyInfo<string> ItemURLProperty = RegisterProperty<string>(p => p.ItemURL);
        /// <summary>
        /// URL odkaz k detailu položky ve webshopu
        /// </summary>
        public string ItemURL
        {
            get { return ReadProperty(ItemURLProperty); }
        }

        private static readonly IPropertyInfo<string> CMClientIDProperty = RegisterProperty<string>(p => p.CMClientID);
        /// <summary>
        /// ClientID for Capital Mobile
        /// </summary>
        public string CMClientID
        {
            get { return ReadProperty(CMClientIDProperty); }
        }

        private static readonly IPropertyInfo<string> MarketingLabelProperty = RegisterProperty<string>(p => p.MarketingLabel);
        /// <summary>
        /// Marketingová značka firmy
        /// </summary>
        public string MarketingLabel
        {
            get { return ReadProperty(MarketingLabelProperty); }
        }

        private static readonly IPropertyInfo<string> ItemQRURLProperty = RegisterProperty<string>(p => p.ItemQRURL);
        /// <summary>
        /// URL odkaz k QR detailu položky ve webshopu
        /// </summary>
        public string ItemQRURL
        {
            get { return ReadProperty(ItemQRURLProperty); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates an entry without a data row; ContactWebShopSettingDial.GetNewEntry calls this
        /// and adds the result to its list.
        /// </summary>
        internal static ContactWebShopSettingEntry New()
        {
            return new ContactWebShopSettingEntry();
        }

        /// <summary>
        /// Builds an entry from one data row; ContactWebShopSettingDial returns this method from
        /// GetGetChildMethod, so the base list calls it once per fetched row.
        /// </summary>
        internal static ContactWebShopSettingEntry Get(DataMap map)
        {
            return new ContactWebShopSettingEntry(map);
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Private so that entries come only from New, Get or deserialization.
        /// </summary>
        private ContactWebShopSettingEntry()
        { /* require use of factory methods */ }
        /// <summary>
        /// The row goes to the base constructor, which is where the property values must be loaded,
        /// since this class has no setters.
        /// </summary>
        private ContactWebShopSettingEntry(DataMap map)
           : base(map)
        {
        }

        private ContactWebShopSettingEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
