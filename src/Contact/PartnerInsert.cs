using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library;
using VELVITO.Library.Contact;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Services;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Contact
{
	/// <summary>
	/// Command for Adding new Partner
	/// </summary>
	[Serializable]
	public sealed class PartnerInsert : CommandBase<PartnerInsert>
	{
		/// <summary>
		/// IDPartner
		/// </summary>
		private static readonly IPropertyInfo<int> IDPartnerProperty
			= RegisterProperty<int>(p => p.IDPartner);

		/// <summary>
		/// IDOwner
		/// </summary>
		private static readonly IPropertyInfo<int> IDOwnerProperty
			= RegisterProperty<int>(p => p.IDOwner);

		/// <summary>
		/// IDContact
		/// </summary>
		private static readonly IPropertyInfo<int> IDContactProperty
			= RegisterProperty<int>(p => p.IDContact);

		/// <summary>
		/// IDObjectType
		/// </summary>
		private static readonly IPropertyInfo<int> IDObjectTypeProperty
			= RegisterProperty<int>(p => p.IDObjectType);

		/// <summary>
		/// IDUser
		/// </summary>
		private static readonly IPropertyInfo<int> IDUserProperty
			= RegisterProperty<int>(p => p.IDUser);

		/// <summary>
		/// Selected
		/// </summary>
		private static readonly IPropertyInfo<bool> SelectedProperty
			= RegisterProperty<bool>(p => p.Selected);

		/// <summary>
		/// IDCurrency
		/// </summary>
		private static readonly IPropertyInfo<int> IDCurrencyProperty
			= RegisterProperty<int>(p => p.IDCurrency);

		/// <summary>
		/// IDPaymentType
		/// </summary>
		private static readonly IPropertyInfo<int> IDPaymentTypeProperty
			= RegisterProperty<int>(p => p.IDPaymentType);

		/// <summary>
		/// IDPayType
		/// </summary>
		private static readonly IPropertyInfo<int> IDPayTypeProperty
			= RegisterProperty<int>(p => p.IDPayType);

		/// <summary>
		/// Unique identifier of PartnerInsert
		/// </summary>
		public int IDPartner { get => ReadProperty(IDPartnerProperty); private set => LoadProperty(IDPartnerProperty, value); }

		/// <summary>
		/// Owner identity
		/// </summary>
		public int IDOwner { get => ReadProperty(IDOwnerProperty); private set => LoadProperty(IDOwnerProperty, value); }

		/// <summary>
		/// Contact identity
		/// </summary>
		public int IDContact { get => ReadProperty(IDContactProperty); private set => LoadProperty(IDContactProperty, value); }

		/// <summary>
		/// Object type identity
		/// </summary>
		public int IDObjectType { get => ReadProperty(IDObjectTypeProperty); private set => LoadProperty(IDObjectTypeProperty, value); }

		/// <summary>
		/// User identity
		/// </summary>
		public int IDUser { get => ReadProperty(IDUserProperty); private set => LoadProperty(IDUserProperty, value); }

		/// <summary>
		/// Partner is selected or not
		/// </summary>
		public bool Selected { get => ReadProperty(SelectedProperty); private set => LoadProperty(SelectedProperty, value); }

		/// <summary>
		/// Currency identity
		/// </summary>
		public int IDCurrency { get => ReadProperty(IDCurrencyProperty); private set => LoadProperty(IDCurrencyProperty, value); }

		/// <summary>
		/// Payment type identity
		/// </summary>
		public int IDPaymentType { get => ReadProperty(IDPaymentTypeProperty); private set => LoadProperty(IDPaymentTypeProperty, value); }

		/// <summary>
		/// Pay type identity
		/// </summary>
		public int IDPayType { get => ReadProperty(IDPayTypeProperty); private set => LoadProperty(IDPayTypeProperty, value); }

		/// <summary>
		/// Created IDPartner
		/// </summary>
		/// <param name="idOwner">Owner identity</param>
		/// <param name="idContact">Contact identity</param>
		/// <param name="idObjectType">Object type identity</param>
		/// <param name="idUser">User identity</param>
		/// <param name="idCurrency">IDCurrency</param>
		/// <param name="idPaymentType">IDPaymentType</param>
		/// <param name="idPayType">IDPayType</param>
		/// <returns></returns>
		public static int Execute(
			int idOwner,
			int idContact,
			int idObjectType,
			int idUser,
			int idCurrency,
			int idPaymentType,
			int idPayType)
		{
			// The command carries all inputs, so it can be serialized and run on either side of
			// the data portal.
			PartnerInsert cmd = new PartnerInsert(
				idOwner,
				idContact,
				idObjectType,
				idUser,
				idCurrency,
				idPaymentType,
				idPayType);

			// On the client the command runs in-process, and this instance gets the new IDPartner
			// directly.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				// Local execuction in client
				cmd.Execute();
			}
			else
			{
				// Execute remotly
				cmd = DataPortal.Execute(cmd);
			}

			// Outside the client, cmd has been replaced by the instance the data portal returned.
			// Without that reassignment, IDPartner would still hold the int default of 0.
			return cmd.IDPartner;
		}

		/// <summary>
		/// Execute Async
		/// </summary>
		/// <param name="idOwner">Owner identity</param>
		/// <param name="idContact">Contact identity</param>
		/// <param name="idObjectType">Object type identity</param>
		/// <param name="idUser">User identity</param>
		/// <param name="idCurrency">IDCurrency</param>
		/// <param name="idPaymentType">IDPaymentType</param>
		/// <param name="idPayType">IDPayType</param>
		/// <returns></returns>
		public static async Task<int> ExecuteAsync(
			int idOwner,
			int idContact,
			int idObjectType,
			int idUser,
			int idCurrency,
			int idPaymentType,
			int idPayType)
		{
			PartnerInsert cmd = new PartnerInsert(
				idOwner,
				idContact,
				idObjectType,
				idUser,
				idCurrency,
				idPaymentType,
				idPayType);

			// Same split as in Execute. The remote result must also be reassigned here, or the
			// returned ID is lost.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				// Local execuction in client
				cmd.Execute();
			}
			else
			{
				// Execute remotly
				cmd = await DataPortal.ExecuteAsync(cmd);
			}

			// The new ID is read from whichever instance ran last, local or returned by the
			// portal.
			return cmd.IDPartner;
		}

		/// <summary>
		/// Private
		/// </summary>
		/// <param name="idOwner">Owner identity</param>
		/// <param name="idContact">Contact identity</param>
		/// <param name="idObjectType">Object type identity</param>
		/// <param name="idUser">User identity</param>
		/// <param name="idCurrency">IDCurrency</param>
		/// <param name="idPaymentType">IDPaymentType</param>
		/// <param name="idPayType">IDPayType</param>
		private PartnerInsert(
			int idOwner,
			int idContact,
			int idObjectType,
			int idUser,
			int idCurrency,
			int idPaymentType,
			int idPayType)
		{
			IDOwner = idOwner;
			IDContact = idContact;
			IDObjectType = idObjectType;
			IDUser = idUser;
			// A newly inserted partner is always stored as selected. There is no parameter to
			// change this.
			Selected = true;
			IDCurrency = idCurrency;
			IDPaymentType = idPaymentType;
			IDPayType = idPayType;
		}

		/// <summary>
		/// Private
		/// </summary>
		private PartnerInsert()
		{
			/* Require use of factory method */
		}

		/// <summary>
		/// Private
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		private PartnerInsert(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			/* Used during serialization, don't remove */
		}

		/// <summary>
		/// Local Execute
		/// </summary>
		private void Execute()
		{
			// The persister is resolved on every execution, from the service provider on the side
			// where the command runs.
			IPersister persister = ServiceProvider.GetService<IPersister>();

			// IDPartner is declared as an int output with no input value. The persister fills it
			// in during execution.
			DataMap dataMap = new DataMap
			{
				{ ("IDPartner", typeof(int)), null },
				{ "IDOwner", IDOwner },
				{ "IDContact", IDContact },
				{ "IDObjectType", IDObjectType },
				{ "IDUser", IDUser },
				{ "Selected", Selected },
			};

			// The partner row must be written first, because the business conditions below need
			// the IDPartner that this call produces.
			persister.Execute("pPartner_IUD", dataMap);
			// The value is read back into the command so the caller can return it. If the
			// persister leaves it null, this cast throws.
			IDPartner = (int)dataMap["IDPartner"];

			// int.MinValue for the currency means no business conditions are stored. The payment
			// type IDs are then dropped as well, even if they are set.
			if (IDCurrency != int.MinValue)
			{
				dataMap = new DataMap
				{
					{ "IDPartner", IDPartner },
					{ "IDObjectType", IDObjectType },
					{ "IDCurrency", IDCurrency },
					{ "IDPaymentType", IDPaymentType },
					{ "IDPayType", IDPayType },
				};

				persister.Execute("pPartnerBizCond_IU", dataMap);
			}
		}

		/// <summary>
		/// Overrides Execute
		/// </summary>
		protected override void DataPortalExecute()
		{
			// The data portal calls this on the side where the command runs. It shares the same
			// steps as local execution.
			Execute();
		}
	}
}
