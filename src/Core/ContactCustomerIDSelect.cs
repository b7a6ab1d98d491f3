/*
 * Command that looks up a customer contact's ID from a country ID and a NumID string, using the
 * stored procedure pContactCustomer_ID_S. Execute and ExecuteAsync build a command with the two
 * inputs, run it in place on the server or send it through DataPortal, and return the IDContact
 * the procedure wrote back.
 */
using System;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Security;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;
using AvalancheX.Validation;

namespace VELVITO.Library.Core
{
	[Serializable]
    public sealed class ContactCustomerIDSelect : CommandBase<ContactCustomerIDSelect>
	{
		#region Business Properties and Methods
		private static IPropertyInfo<Int32> IDCountryProperty = RegisterProperty<Int32>(p => p.IDCountry);
		public Int32 IDCountry
		{
			get { return ReadProperty(IDCountryProperty); }
			// The setters are private and use LoadProperty, so values are set only by the factory
			// methods and by reading the procedure's result.
			private set { LoadProperty(IDCountryProperty, value); }
		}
		private static IPropertyInfo<String> NumIDProperty = RegisterProperty<String>(p => p.NumID);
		public String NumID
		{
			get { return ReadProperty(NumIDProperty); }
			private set { LoadProperty(NumIDProperty, value); }
		}
		private static IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>(p => p.IDContact);
		public Int32 IDContact
		{
			get { return ReadProperty(IDContactProperty); }
			private set { LoadProperty(IDContactProperty, value); }
		}
		#endregion
		#region Factory Methods
		public static Int32 Execute(Int32 idCountry, String numID)
		{
			var executor = new ContactCustomerIDSelect(){ IDCountry = idCountry, NumID = numID };
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				executor.Execute();
			}
			else
            {
                // Through DataPortal, the command comes back as the returned object, so the
                // variable is replaced and IDContact is read from that result.
                executor = DataPortal.Execute<ContactCustomerIDSelect>(executor);
			}
            return executor.IDContact;
		}

        public static async Task<Int32> ExecuteAsync(Int32 idCountry, String numID)
        {
            var executor = new ContactCustomerIDSelect() { IDCountry = idCountry, NumID = numID };
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                executor.Execute();
            }
            else
            {
                // The asynchronous path also replaces the command with the awaited result before
                // reading IDContact.
                executor = await DataPortal.ExecuteAsync<ContactCustomerIDSelect>(executor);
            }
            return executor.IDContact;
        }

		#endregion
		#region Constructors
		private ContactCustomerIDSelect() {/* require use of factory methods */}
		#endregion
		
		#region Serialization Constructor
        private ContactCustomerIDSelect(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
		#endregion

		#region CSLA Object Overrides
		#region Data Access
        /// <summary>
        /// IDContact is passed with its type as an entry the procedure writes back. It starts at
        /// its current value and is read back from the map after the call.
        /// </summary>
        private void Execute()
        {
			var dac = ServiceProvider.GetService<IPersister>();
            var dataMap = new DataMap()
				{
					{ "IDCountry", IDCountry },
					{ "NumID", NumID },
					{ ("IDContact", typeof(Int32)), IDContact }
				};
			dac.Execute("pContactCustomer_ID_S", dataMap);
			IDContact = (Int32)dataMap["IDContact"];
		}
		#endregion

		#region DataPortal Hooks
		/// <summary>
		/// DataPortal runs the same Execute when the command is sent from off the server.
		/// </summary>
		protected override void DataPortalExecute()
		{
			Execute();
		}
		#endregion
		#endregion
	}
}
