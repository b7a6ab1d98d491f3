#region Using Directives

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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
    #region DialEntry

    /// <summary>
    /// Represents a hash algorithm entry.
    /// </summary>
    [Serializable()]
    public class HashAlgoEntry: DialEntryBase<HashAlgoEntry>
    {
        public string GetHash(string text, string salt = "")
        {
            var hash = string.Empty;
            var bytes = Encoding.UTF8.GetBytes(text);
            byte[] saltBytes = null;
            if (!string.IsNullOrEmpty(salt))
            {
                saltBytes = ConvertHexStringToByteArray(salt).Concat(bytes).ToArray();
            }

            switch (ID)
            {
                case 10: // plain text
                {
                    hash = text;
                }
                break;
                case 20: // sha256
                case 40:
                {
                    var sha256 = SHA256.Create();
                    hash = ConvertByteArrayToHexString(sha256.ComputeHash((saltBytes ?? bytes)));
                }
                break;
                default:
                    throw new NotImplementedException();
            }

            return hash;
        }

        private static string ConvertByteArrayToHexString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        /// <summary> 
        /// Converts a hex string to byte array. 
        /// </summary> 
        /// <param name="hexString">The hex string.</param> 
        /// <returns>The bytes of the hex string.</returns> 
        private static byte[] ConvertHexStringToByteArray(string hexString)
        {
            // throw exception if the number of digits is odd 
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(string.Format("The binary key cannot have an odd number of digits: {0}", hexString));
            }

            // initialize byte array 
            byte[] HexAsBytes = new byte[hexString.Length / 2];
            for (int index = 0; index < HexAsBytes.Length; index++)
            {
                // get 2 characters about the hex string 
                string byteValue = hexString.Substring(index * 2, 2);
                // convert to byte 
                HexAsBytes[index] = byte.Parse(byteValue, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }

            return HexAsBytes;
        }

        #region Constructors

        /// <summary>
        /// Creates a new blank entry.
        /// </summary>
        internal static HashAlgoEntry New()
        {
            return new HashAlgoEntry();
        }

        /// <summary>
        /// Creates a new <see cref="HashAlgoEntry" />.
        /// </summary>
        /// <param name="map">The data map.</param>
        internal static HashAlgoEntry Get(DataMap map)
        {
            return new HashAlgoEntry(map);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashAlgoEntry" /> class.
        /// </summary>
        private HashAlgoEntry()
        {
            /* Require use of factory methods */
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashAlgoEntry" /> class.
        /// </summary>
        /// <param name="map">The data map.</param>
        private HashAlgoEntry(DataMap map)
            : base(map)
        {
        }

        #endregion

        #region Serialization Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HashAlgoEntry" /> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private HashAlgoEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }

    #endregion

    #region Dial

    /// <summary>
    /// Represents the hash algorithm dial.
    /// </summary>
    [Serializable()]
    public sealed class HashAlgo: DialBase<HashAlgo, HashAlgoEntry>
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
            var entry = HashAlgoEntry.New();
            Add(entry);
            return entry;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Gets the hash algorithm dial of the given code
        /// </summary>
        /// <param name="code">The code.</param>
        public static HashAlgo Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new HashAlgo();
                dial.Fetch(new Criteria(code));
                return dial;
            }
            return DataPortal.Fetch<HashAlgo>(new Criteria(code));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashAlgo" /> class.
        /// </summary>
        private HashAlgo()
        {
            /* Require use of factory methods */
        }

        #endregion

        #region Serialization Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HashAlgo" /> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private HashAlgo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Returns a method which is used to create the child object from a data map.
        /// </summary>
        protected override Func<DataMap, HashAlgoEntry> GetGetChildMethod()
        {
            return HashAlgoEntry.Get;
        }
        #endregion
    }

    #endregion
}
