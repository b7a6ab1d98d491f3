using System;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.B2B
{
	/// <summary>
	/// Povel k uložení ID objektu v partnerské evidenci (insert/update/delete).
	/// </summary>
	[Serializable]
	public sealed class ObjectB2BPartnerIDSingleInsertUpdate : CommandBase<ObjectB2BPartnerIDSingleInsertUpdate>
	{
		public static void Execute(int idObject, string b2bPartnerIDTypeCode, string value)
		{
			// Unlike ObjectB2BPartnerIDInsertUpdate, the three values go to the procedure as
			// separate parameters, not as XML.
			var cmd = new ObjectB2BPartnerIDSingleInsertUpdate(idObject, b2bPartnerIDTypeCode, value);

			// if execute on server location and this is
			// not client/server mode, then run the Execute
			// method
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				cmd.Execute();
			}
			else
			// in client mode, invoke the server to
			// run the Execute method
			{
				cmd = DataPortal.Execute<ObjectB2BPartnerIDSingleInsertUpdate>(cmd);
			}
		}

		#region BLs	

		#region PostExecute

		/// <summary>
		/// ID business objektu volajícího.
		/// </summary>
		public int IDObject { get => ReadProperty<int>(IDObjectProperty); private set => LoadProperty(IDObjectProperty, value); }
		private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);

		/// <summary>
		/// Kód typu partnerovského ID.
		/// </summary>
		public string B2BPartnerIDTypeCode { get => ReadProperty<string>(B2BPartnerIDTypeCodeProperty); private set => LoadProperty(B2BPartnerIDTypeCodeProperty, value); }
		private static readonly IPropertyInfo<string> B2BPartnerIDTypeCodeProperty = RegisterProperty<string>(p => p.B2BPartnerIDTypeCode);

		/// <summary>
		/// Hodnota partnerovského ID typu B2BPartnerIDType.Code.
		/// </summary>
		public string Value { get => ReadProperty<string>(ValueProperty); private set => LoadProperty(ValueProperty, value); }
		private static readonly IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);

		private ObjectB2BPartnerIDSingleInsertUpdate(int idObject, string b2bPartnerIDTypeCode, string value)
		{
			IDObject = idObject;
			B2BPartnerIDTypeCode = b2bPartnerIDTypeCode;
			Value = value;
		}
		#endregion

		#region PostExecuteHook

		private ObjectB2BPartnerIDSingleInsertUpdate()
		{
			/* require use of factory methods */
		}

		private ObjectB2BPartnerIDSingleInsertUpdate(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region Execute

		private void Execute()
		{
			IPersister persister = ServiceProvider.GetService<IPersister>();
			// The DataMap is built with capacity 1 but filled with three entries.
			persister.Execute("pObjectB2BPartnerID_IUD", new DataMap(1) { { "IDObject", IDObject }, { "B2BPartnerIDTypeCode", B2BPartnerIDTypeCode }, { "Value", Value } });
		}
		#endregion

		#region DataPortal_Execute

		/// <summary>
		/// Executes command.
		/// </summary>
		protected override void DataPortalExecute()
		{
			// Committed only when Execute finishes; if the procedure throws, the transaction is
			// not completed.
			using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Execute();
				scope.Complete();
			}
		}
		#endregion
		#endregion

		#endregion
	}
}
