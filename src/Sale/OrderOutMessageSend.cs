/*
 * Sends a sale order's message to an external sale API and records what that API returns. Init
 * reads the document, customer, owning company and document number from the parameter map. Execute
 * builds an OrderMessageRequest from these values, the local ticket link, the customer's data and
 * the email and SMS content, and posts it, blocking on the async call. It then stores any newly
 * issued external ticket ID on a new local ticket and records a changed external customer ID as a
 * partner mapping, so the next send reuses both. New and NewAsync create instances either in
 * process or through DataPortal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Extensions;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using BRATEREX.B2C.API;
using BRATEREX.B2C.Contracts;
using BRATEREX.B2C.Contracts.Contact;
using BRATEREX.B2C.Contracts.Sale;
using VELVITO.Library.B2B;
using VELVITO.Library.Common;
using VELVITO.Library.Core;

namespace VELVITO.Library.Sale
{
	[Serializable()]
	public sealed class OrderOutMessageSend : ObjectMessageSendBase<OrderOutMessageSend>
	{
		/// <summary>
		/// Hides the base factory so that callers get this concrete type, with the arguments
		/// wrapped in a Criteria.
		/// </summary>
		public static new OrderOutMessageSend New(int idObjectType, int idProject, bool isSystem, string code, int idLanguage)
		{
			return New(new Criteria(idObjectType, idProject, isSystem, code, idLanguage));
		}

		private static OrderOutMessageSend New(Criteria criteria)
		{
			// In local execution the object is created in process; otherwise DataPortal.Create
			// performs the creation through the portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Local)
			{
				var result = new OrderOutMessageSend();
				result.Create(criteria);
				return result;
			}
			else
			{
				return DataPortal.Create<OrderOutMessageSend>(criteria);
			}
		}

		public static new Task<OrderOutMessageSend> NewAsync(int idObjectType, int idProject, bool isSystem, string code, int idLanguage)
		{
			return NewAsync(new Criteria(idObjectType, idProject, isSystem, code, idLanguage));
		}

		private static Task<OrderOutMessageSend> NewAsync(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Local)
			{
				// Task.Run gives the local path the same task-returning shape as the remote
				// DataPortal.CreateAsync.
				return System.Threading.Tasks.Task.Run(() =>
				{
					var result = new OrderOutMessageSend();
					result.Create(criteria);
					return result;
				});
			}
			else
			{
				return DataPortal.CreateAsync<OrderOutMessageSend>(criteria);
			}
		}

		#region Business Methods

		/// <summary>
		/// These four properties are read-only and are filled only by Init, and Execute and its
		/// helpers read them.
		/// </summary>
		private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
		public int IDDoc
		{
			get { return ReadProperty(IDDocProperty); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty(IDCustomerProperty); }
		}

		private static readonly IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany);
		public int IDOwnerCompany
		{
			get { return ReadProperty(IDOwnerCompanyProperty); }
		}

		private static readonly IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber);
		public string DocNumber
		{
			get { return ReadProperty(DocNumberProperty); }
		}

		/// <summary>
		/// Missing parameters default to int.MinValue for the IDs and to an empty string for
		/// DocNumber.
		/// </summary>
		public override void Init(ParameterMap parameters)
		{
			base.Init(parameters);

			LoadProperty(IDDocProperty, parameters.GetValue("IDDoc", int.MinValue));
			LoadProperty(IDCustomerProperty, parameters.GetValue("IDCustomer", int.MinValue));
			LoadProperty(IDOwnerCompanyProperty, parameters.GetValue("IDOwnerCompany", int.MinValue));
			LoadProperty(DocNumberProperty, parameters.GetValue("DocNumber", string.Empty));
		}

		#endregion

		#region Factory Methods

		private OrderOutMessageSend() { }

		#endregion

		#region Data Access

		private OrderOutMessageSend(SerializationInfo info, StreamingContext context) : base(info, context) { }

		protected override void Execute()
		{
			#region Init

			// A new client is configured from application settings on each Execute.
			var b2cAPISaleClient = GetB2CAPISaleClient();

			// create B2C order message (IN)
			var b2cOrderMessageRequest = new OrderMessageRequest()
			{
				TicketID = GetB2CTicketOrderID(),

				B2BID = IDDoc.ToString(),
				B2BPartnerCode = B2BPartnerCode,
				MessageDescription = GetMessageDescription(),

				CustomerBasic = GetCustomerBasic(),
				EmailMessage = GetEmailMessage(),
				SMSMessage = GetSmsMessage()
			};

			// insert/update B2C order message (IN)
			var b2cOrderMessageResponse = b2cAPISaleClient.PostOrderMessageAsync(b2cOrderMessageRequest).Result;

			// update local business and b2b messaging message with B2C return messages
			if (!b2cOrderMessageRequest.TicketID.HasValue && b2cOrderMessageResponse.TicketID != int.MinValue)
			{
				// Runs only when no local ticket existed and the API issued one. The new ticket
				// uses the same fixed object-type value 30 that GetB2CTicketOrderID looks up, so
				// the next send finds this ticket and passes its external ID.
				var ticket = TicketInfo.New
				(
					30,
					IDOwnerCompany,
					IDDoc,
					string.Empty,
					DocNumber,
					string.Empty,
					IDProject
				);

				// Links the local ticket to the API's ticket ID before saving it.
				ticket.IDTicketExternal = b2cOrderMessageResponse.TicketID;
				ticket.Update();
			}

			// The request ID is null when no mapping exists yet, so the first successful send
			// stores the returned customer ID under "B2C.IDCONTACT", and GetCustomerBasic reads
			// that mapping back next time.
			if (b2cOrderMessageRequest.CustomerBasic.ID != b2cOrderMessageResponse.CustomerID)
			{
				ObjectB2BPartnerIDSingleInsertUpdate.Execute(IDCustomer, "B2C.IDCONTACT", b2cOrderMessageResponse.CustomerID.ToString());
			}

			// The attachment XML defined in the base class is reset to an empty string once the
			// send is complete.
			LoadProperty(EMailAttachmentXmlProperty, string.Empty);

			#endregion
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Returns null when no local ticket is found for the document, which the lookup signals
		/// with int.MinValue; otherwise returns that ticket's external ID, which may also be null.
		/// </summary>
		private int? GetB2CTicketOrderID()
		{
			var idTicket = TicketIDByIDObjectSelect.Execute(IDDoc, 30, IDProject);
			var ticket = idTicket != int.MinValue ? TicketInfo.Get(idTicket) : null;

			return ticket != null ? (int?) ticket.IDTicketExternal : null;
		}

		private CustomerBasic GetCustomerBasic()
		{
			#region Customer

			// Finds the first stored mapping for this customer and parses its value.
			// NumberStyles.None accepts only plain digits, so "1234" gives 1234, while "-5", " 12"
			// or a missing entry, which becomes an empty string, give null.
			var filterBy = new List<Tuple<string, string>>(1);
			filterBy.Add(Tuple.Create("B2C.IDCONTACT", IDCustomer.ToString(CultureInfo.InvariantCulture)));
			int tempB2CCustomerID;
			var b2cIDCustomer = (int.TryParse((ObjectB2BPartnerIDCollection.Get(filterBy, ObjectB2BPartnerIDSelectMode.OBJECTID).FirstOrDefault(i => (i.IDObject == IDCustomer))?.Value ?? string.Empty), NumberStyles.None, CultureInfo.InvariantCulture, out tempB2CCustomerID) ? tempB2CCustomerID : (int?) null);
			var contactType = ContactTypeCommand.Execute(IDCustomer);
			// Company-type contacts use the company record and send its name as both Name and
			// CompanyName. The country code is resolved through the "CountryX" lookup and is empty
			// when the lookup has no entry.
			if (contactType == "COMPANY" || contactType == "SUBCOMPANY")
			{
				var contactCompanyInfo = ContactCompanyInfo.Get(IDCustomer);
				return new CustomerBasic()
				{
					ID = b2cIDCustomer,
					B2BID = IDCustomer.ToString(),
					B2BPartnerCode = B2BPartnerCode,

					Name = contactCompanyInfo.Name,
					CompanyName = contactCompanyInfo.Name,
					NumID = contactCompanyInfo.NumID,
					CountryCode = GetContainerDial("CountryX").GetEntry("ID", contactCompanyInfo.IDCountry)?.Code ?? string.Empty,
					Email = contactCompanyInfo.Email,
					Phone = contactCompanyInfo.Phone
				};
			}

			// For any other contact type, the name, country, email and phone come from ContactInfo
			// and the first and last names from ContactPerson.
			var contactIntegralInfo = ContactInfo.Get(IDCustomer);
			var contactPersonInfo = ContactPerson.Get(IDCustomer);
			return new CustomerBasic()
			{
				ID = b2cIDCustomer,
				B2BID = IDCustomer.ToString(),
				B2BPartnerCode = B2BPartnerCode,

				Name = contactIntegralInfo.Name,
				FirstName = contactPersonInfo.FirstName,
				LastName = contactPersonInfo.LastName,
				CountryCode = GetContainerDial("CountryX").GetEntry("ID", contactIntegralInfo.IDCountry)?.Code ?? string.Empty,
				Email = contactIntegralInfo.Email,
				Phone = contactIntegralInfo.Phone
			};

			#endregion
		}

		/// <summary>
		/// The API key and base URL are read from configuration each time, so a settings change
		/// applies from the next send.
		/// </summary>
		private SaleClient GetB2CAPISaleClient()
		{
			return new SaleClient()
			{
				APIKey = ApplicationContext.ConfigurationManager.GetValue<string>("VECTONB2CAPIKey"),
				BaseUrl = ApplicationContext.ConfigurationManager.GetValue<string>("VECTONB2CAPIBaseUrl")
			};
		}

		#endregion
	}
}
