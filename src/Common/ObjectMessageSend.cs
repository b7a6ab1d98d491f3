namespace VELVITO.Library.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Extensions;
    using AvalancheX.Transport.Client;

    using VELVITO.Library.B2B;
    using VELVITO.Library.Core;

    /// <summary>
    /// Sends a message from the object specified by IDObject of the type specified by IDObjectType, and isn't a templated object if IDProject and IDTemplate
    /// are set to NULL. With this information then IDEMailMessage configuration is retrieved.
    /// </summary>
    [Serializable]
    public sealed class ObjectMessageSend : ObjectMessageSendBase<ObjectMessageSend>
    {
        /// <summary>
        /// Identifier of customer contact.
        /// </summary>
        private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
        /// <summary>
        /// Identifier of object to be sent.
        /// </summary>
        private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        /// <summary>
        /// Identifier of owner company.
        /// </summary>
        private static readonly IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany);

        /// <summary>
        /// Identifier of customer contact.
        /// </summary>
        public int IDCustomer
        {
            get { return ReadProperty(IDCustomerProperty); }
        }
        /// <summary>
        /// Identifier of object to be sent.
        /// </summary>
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
        }
        /// <summary>
        /// Identifier of owner company.
        /// </summary>
        public int IDOwnerCompany
        {
            get { return ReadProperty(IDOwnerCompanyProperty); }
        }

        /// <summary>
        /// Initializes instance from given parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public override void Init(ParameterMap parameters)
        {
            base.Init(parameters);

            // Int32.MinValue marks an identifier that was not supplied; Execute sends it as an
            // empty string instead of a number.
            LoadProperty(IDCustomerProperty, parameters.GetValue<string, object, int>("IDCustomer", Int32.MinValue));
            LoadProperty(IDObjectProperty, parameters.GetValue<string, object, int>("IDObject", Int32.MinValue));
            LoadProperty(IDOwnerCompanyProperty, parameters.GetValue<string, object, int>("IDOwnerCompany", Int32.MinValue));
        }

        /// <summary>
        /// Creates a new instance of <see cref="ObjectMessageSend"/>.
        /// </summary>
        /// <param name="idObjectType">Identifier of object type.</param>
        /// <param name="idProject">Identifier of project.</param>
        /// <param name="isSystem">Logical value that indicates whether request is for system level.</param>
        /// <param name="code">String representing identifier code.</param>
        /// <param name="idLanguage">Identifier of language.</param>
        public static ObjectMessageSend New(int idObjectType, int idProject, bool isSystem, string code, int idLanguage)
        {
            return New(new Criteria(idObjectType, idProject, isSystem, code, idLanguage));
        }
        static ObjectMessageSend New(Criteria criteria)
        {
            // On the server the instance is built and created directly, without a trip through the
            // data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new ObjectMessageSend();
                result.Create(criteria);
                return result;
            }
            return DataPortal.Create<ObjectMessageSend>(criteria);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ObjectMessageSend"/> asynchronously.
        /// </summary>
        /// <param name="idObjectType">Identifier of object type.</param>
        /// <param name="idProject">Identifier of project.</param>
        /// <param name="isSystem">Logical value that indicates whether request is for system level.</param>
        /// <param name="code">String representing identifier code.</param>
        /// <param name="idLanguage">Identifier of language.</param>
        public static Task<ObjectMessageSend> NewAsync(int idObjectType, int idProject, bool isSystem, string code, int idLanguage)
        {
            return NewAsync(new Criteria(idObjectType, idProject, isSystem, code, idLanguage));
        }
        static Task<ObjectMessageSend> NewAsync(Criteria criteria)
        {
            // Server-side creation runs on a thread-pool task so the asynchronous overload does
            // not block the caller.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var result = new ObjectMessageSend();
                    result.Create(criteria);
                    return result;
                });
            return DataPortal.CreateAsync<ObjectMessageSend>(criteria);
        }

        ObjectMessageSend()
        {
        }

        /// <summary>
        /// Needed so the framework can deserialize instances sent between client and server.
        /// </summary>
        ObjectMessageSend(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Executes the logic to send an e-mail or SMS.
        /// </summary>
        protected override void Execute()
        {
            var b2capi = GetB2CAPIContactClient();

            var reqPostCustomerMessage = new BRATEREX.B2C.Contracts.Contact.CustomerMessageRequest
            {
                TyreServiceID = IDOwnerCompany == int.MinValue ? string.Empty : IDOwnerCompany.ToString(),
                B2BID = IDObject == int.MinValue ? string.Empty : IDObject.ToString(),
                B2BPartnerCode = this.B2BPartnerCode,
                MessageDescription = GetMessageDescription(),
                CustomerBasic = GetCustomerBasic(),
                EmailMessage = GetEmailMessage(),
                SMSMessage = GetSmsMessage()
            };

            // Blocks the calling thread until the service answers; a failed request surfaces here
            // as an AggregateException, before any partner identifier is stored.
            var idB2Bs = b2capi.PostCustomerMessageAsync(reqPostCustomerMessage).Result;
            // Each returned item links a local object (B2BID, parsed as an integer) to the
            // service's contact ID under the key "B2C.IDCONTACT"; a B2BID that is not a plain
            // integer makes Int32.Parse throw and nothing is stored.
            var partners =
                idB2Bs.Select(i => Tuple.Create(Int32.Parse(i.B2BID), "B2C.IDCONTACT", i.ID)).ToList();
            // Stored only after a successful post, so the next GetCustomerBasic call finds the
            // service ID and sends it back as CustomerBasic.ID.
            ObjectB2BPartnerIDInsertUpdate.Execute(partners);

            // Cleared only when the send and the partner insert both completed; an exception above
            // leaves the attachment XML as it was.
            this.LoadProperty(EMailAttachmentXmlProperty, String.Empty);
        }

        BRATEREX.B2C.Contracts.Contact.CustomerBasic GetCustomerBasic()
        {
            // Looks up the service contact ID stored earlier for this customer. No stored value,
            // or one that is not plain digits (NumberStyles.None rejects signs, spaces and
            // separators), gives null, e.g. "123" gives 123 but " 123" or "-5" give null.
            Int32? idB2C = Int32.TryParse(ObjectB2BPartnerIDCollection.Get(
                new List<Tuple<string, string>>(1)
                {
                    new Tuple<string, string>("B2C.IDCONTACT", this.IDCustomer.ToString(CultureInfo.InvariantCulture))
                },
                ObjectB2BPartnerIDSelectMode.OBJECTID,
                false,
                true).FirstOrDefault(i => i.IDObject == this.IDCustomer)?.Value ?? string.Empty, NumberStyles.None, CultureInfo.InvariantCulture, out Int32 idB2CValue) 
                ? (Int32?)idB2CValue : (Int32?)null;
            // Only the exact, case-sensitive values "COMPANY" and "SUBCOMPANY" take the company
            // branch; any other value, including null, is treated as a person.
            string contactType = ContactTypeCommand.Execute(this.IDCustomer);
            if (String.Equals(contactType, "COMPANY") || String.Equals(contactType, "SUBCOMPANY"))
            {
                // Name is sent both as Name and CompanyName; the first and last name fields stay
                // unset for companies.
                var info = ContactCompanyInfo.Get(this.IDCustomer);
                return new BRATEREX.B2C.Contracts.Contact.CustomerBasic
                {
                    ID = idB2C,
                    Name = info.Name,
                    B2BID = this.IDCustomer.ToString(),
                    B2BPartnerCode = this.B2BPartnerCode,
                    CompanyName = info.Name,
                    NumID = info.NumID,
                    CountryCode = GetContainerDial("CountryX").GetEntry("ID", info.IDCountry)?.Code ?? String.Empty,
                    Email = info.Email,
                    Phone = info.Phone
                };
            }
            else
            {
                // A person needs two reads: name, country, e-mail and phone come from ContactInfo,
                // first and last name from ContactPerson.
                var contactInfo = ContactInfo.Get(this.IDCustomer);
                var person = ContactPerson.Get(this.IDCustomer);
                return new BRATEREX.B2C.Contracts.Contact.CustomerBasic
                {
                    ID = idB2C,
                    Name = contactInfo.Name,
                    B2BID = this.IDCustomer.ToString(),
                    B2BPartnerCode = this.B2BPartnerCode,
                    FirstName = person.FirstName,
                    LastName = person.LastName,
                    CountryCode = GetContainerDial("CountryX").GetEntry("ID", contactInfo.IDCountry)?.Code ?? String.Empty,
                    Email = contactInfo.Email,
                    Phone = contactInfo.Phone
                };
            }
        }

        /// <summary>
        /// A new client is built on every send, so configuration changes to the key or base URL
        /// apply to the next message.
        /// </summary>
        BRATEREX.B2C.API.ContactClient GetB2CAPIContactClient()
        {
            //include base URL
            return new BRATEREX.B2C.API.ContactClient()
            {
                APIKey = ApplicationContext.ConfigurationManager.GetValue<string>("VECTONB2CAPIKey"),
                BaseUrl = ApplicationContext.ConfigurationManager.GetValue<string>("VECTONB2CAPIBaseUrl")
            };
        }

    }
}
