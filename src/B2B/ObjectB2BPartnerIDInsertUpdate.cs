/*
 * Saves partner IDs for objects by turning a list of (object ID, type code, value) triples into
 * one XML document and passing it to a single stored procedure call. The single-item Execute wraps
 * its arguments in a one-element list and reuses the list overload. The XML is built in the
 * constructor, so the command carries only that string. When already on the server, the private
 * Execute runs directly, outside the transaction scope that DataPortalExecute opens; otherwise the
 * data portal runs DataPortalExecute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.B2B
{
	/// <summary>
	/// Povel k uložení ID objektu v partnerské evidenci (insert/update).
	/// </summary>
	[Serializable]
	public sealed class ObjectB2BPartnerIDInsertUpdate : CommandBase<ObjectB2BPartnerIDInsertUpdate>
	{
		public static void Execute(int idObject, string b2bPartnerIDTypeCode, string value)
		{
			// Tuple order is object ID, type code, value; the constructor writes these as the
			// IDObject, Code and Value elements.
			ObjectB2BPartnerIDInsertUpdate.Execute(new List<Tuple<int, string, string>>() {  new Tuple<int, string, string>( idObject, b2bPartnerIDTypeCode, value ) });
		}

		public static void Execute(List<Tuple<int, string, string>> objectB2BPartnerObjectIDs)
		{
			var cmd = new ObjectB2BPartnerIDInsertUpdate(objectB2BPartnerObjectIDs);

			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				cmd.Execute();
			}
			else
			{
				cmd = DataPortal.Execute<ObjectB2BPartnerIDInsertUpdate>(cmd);
			}
		}

		#region BLs	

		#region PostExecute

		/// <summary>
		/// Vrací nový XML k uložení ve tvaru ObjectB2BPartnerIDList/ObjectB2BPartnerID[IDObject, Code, Value].
		/// </summary>
		public string ObjectB2BPartnerIDsXml
		{
			get => ReadProperty(ObjectB2BPartnerIDsXmlProperty);
			private set => LoadProperty(ObjectB2BPartnerIDsXmlProperty, value);
		}
		private static readonly IPropertyInfo<string> ObjectB2BPartnerIDsXmlProperty = RegisterProperty<string>(p => p.ObjectB2BPartnerIDsXml);

		private ObjectB2BPartnerIDInsertUpdate(List<Tuple<int, string, string>> objectB2BPartnerObjectIDs)
		{
			// A null list throws, but an empty list is accepted and yields a root element with no
			// children.
			if (objectB2BPartnerObjectIDs == null)
			{
				throw new ArgumentNullException(nameof(objectB2BPartnerObjectIDs));
			}

			var xml = new XDocument(new XElement("ObjectB2BPartnerIDList"));

			xml.Root.Add(
				objectB2BPartnerObjectIDs.Select(objectB2BPartnerObjectID => 
					new XElement("ObjectB2BPartnerID",
							new XElement("IDObject", objectB2BPartnerObjectID.Item1),
							new XElement("Code", objectB2BPartnerObjectID.Item2),
							new XElement("Value", objectB2BPartnerObjectID.Item3))));

			// This text is the only state Execute passes to the stored procedure.
			ObjectB2BPartnerIDsXml = xml.ToString();
		}
		#endregion

		#region PostExecuteHook

		private ObjectB2BPartnerIDInsertUpdate()
		{
			/* require use of factory methods */
		}

		private ObjectB2BPartnerIDInsertUpdate(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region Execute

		private void Execute()
		{
			IPersister persister = ServiceProvider.GetService<IPersister>();
			// All triples go in one call as one parameter, so the list is saved in a single round
			// trip.
			persister.Execute("pObjectB2BPartnerIDXml_IU", new DataMap(1) { { "ObjectB2BPartnerIDsXml", ObjectB2BPartnerIDsXml } });
		}
		#endregion

		#region DataPortal_Execute

		/// <summary>
		/// Executes command.
		/// </summary>
		protected override void DataPortalExecute()
		{
			using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Execute();
				// Complete is reached only if Execute returned without throwing.
				scope.Complete();
			}
		}
		#endregion
		#endregion

		#endregion
	}
}
