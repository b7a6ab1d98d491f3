/*
 * Builds a list of setting parameters from an XML string rather than from a database query. Get
 * wraps the string in the private Criteria. It then either fills the list in-process on Client or
 * calls DataPortal.Fetch, whose DataPortalFetch ends in the same private Fetch. The class is also
 * marked RunLocal for fetch. Fetch walks the XML with a forward-only reader and adds one
 * SettingParam for each Param element.
 */
using System;
using System.IO;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System.Xml;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// NOT LOCALIZABLE
    /// </summary>
    [Serializable]
    [RunLocal(DataPortalOperation.Fetch)]
    public sealed class SettingParamCollection : BusinessListBase<SettingParamCollection, SettingParam>
    {
        #region Criteria

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// Carries the raw XML text so it can travel with a portal fetch request.
            /// </summary>
            private static IPropertyInfo<string> SettingParamsProperty = RegisterProperty<string>(p => p.SettingParams);

            public string SettingParams
            {
                get { return ReadProperty(SettingParamsProperty); }
                private set { LoadProperty(SettingParamsProperty, value); }
            }

            public Criteria(string settingParams)
            {
                SettingParams = settingParams;
            }

#pragma warning disable IDE0051 // Remove unused private members
            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
                : base(info, context)
            {
            }
        }

        #endregion

        public static SettingParamCollection Get(string settingParams)
        {
            return Get(new Criteria(settingParams));
        }

        private static SettingParamCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                SettingParamCollection list = new SettingParamCollection();
                list.Fetch(criteria);
                return list;
            }
            return DataPortal.Fetch<SettingParamCollection>(criteria);
        }

        #region Construction

        private SettingParamCollection()
        {
        }

#pragma warning disable IDE0051 // Remove unused private members
        private SettingParamCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        {
        }

        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            // Null, empty or whitespace-only text gives an empty list, and no reader is created.
            if (!string.IsNullOrWhiteSpace(criteria.SettingParams))
            {
                using (var input = new StringReader(criteria.SettingParams))
                {
                    using (XmlReader xml = XmlReader.Create(input))
                    {
                        // Each pass moves to the next Param element after the current position;
                        // the loop ends when there are no more.
                        while (xml.ReadToFollowing("Param"))
                        {
                            // Inside a Param, IDSettingParamType must be present and contain an
                            // integer; otherwise the read below throws.
                            xml.ReadToDescendant("IDSettingParamType");
                            int idSettingParamType = xml.ReadElementContentAsInt();
                            // Reads whatever element comes right after IDSettingParamType, so the
                            // value element must follow it directly. Example:
                            // <Param><IDSettingParamType>3</IDSettingParamType><Value>abc</Value></Param>
                            // adds SettingParam.Get(3, "abc").
                            string value = xml.ReadElementContentAsString();
                            Add(Core.SettingParam.Get(idSettingParamType, value));
                        }
                    }
                }
            }
        }

        protected override void DataPortalFetch(object criteria)
        {
            // Any criteria type other than this class's Criteria throws InvalidCastException.
            Fetch((Criteria)criteria);
        }

        #endregion
    }
}
