/*
 * Runs a server-side command that resets one flag on an object and then updates the object's
 * record, returning the version that the update reports. ExecuteAsync fills the command with the
 * object ID, flag and current version and sends it through the data portal. DataPortalExecute
 * opens a transaction scope and calls Execute, which resets the flag before it updates the object.
 * UpdateObject reads Version back from the parameter map, so the command that comes back carries
 * the new version.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

using BRATEREX.Library.Properties;

namespace VELVITO.Library.Core
{
	/// <summary>Command aktualizace příznaku objektu a současné aktualizace definice objektu</summary>
	[Serializable]
	public sealed class ObjectFlagUpdate : CommandBase<ObjectFlagUpdate>
	{
		#region Private Members

		/// <summary>
		/// These registered properties hold all of the command's state as it crosses the data
		/// portal. Their setters are private, so only the object initializer in ExecuteAsync fills
		/// them.
		/// </summary>
		private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
		private static IPropertyInfo<int> FlagProperty = RegisterProperty<int>(p => p.Flag);
		private static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version);

		#endregion Private Members

		#region Properties

		/// <summary>Returns <see cref="VELVITO.Library.Core.Object.IDObject"/>.</summary>
		/// <value>Stored in <see cref="IDObjectProperty"/>.</value>
		public int IDObject
		{
			get { return ReadProperty(IDObjectProperty); }
			private set { LoadProperty(IDObjectProperty, value); }
		}

		/// <summary>Returns <see cref="VELVITO.Library.Core.Object.Flags"/>.</summary>
		/// <value>Stored in <see cref="FlagProperty"/>.</value>
		public int Flag
		{
			get { return ReadProperty(FlagProperty); }
			private set { LoadProperty(FlagProperty, value); }
		}

		/// <summary>Returns <see cref="VELVITO.Library.Core.Object.Version"/>.</summary>
		/// <value>Stored in <see cref="VersionProperty"/>.</value>
		public int Version
		{
			get { return ReadProperty(VersionProperty); }
			private set { LoadProperty(VersionProperty, value); }
		}

		#endregion Properties

		#region Factory Methods

		/// <summary>Spustí nastavení příznaku objektu a aktualizaci verze objektu</summary>
		/// <returns>Nová verze objektu</returns>
		public static async Task<int> ExecuteAsync(int idObject, int flag, int version)
		{
			// The result is the Version of the command the portal returns. After UpdateObject it
			// holds the value read from the map, not the value that was passed in.
			return (await DataPortal.ExecuteAsync<ObjectFlagUpdate>(new ObjectFlagUpdate { IDObject = idObject, Flag = flag, Version = version })).Version;
		}

		private ObjectFlagUpdate()
		{
		}

		private ObjectFlagUpdate(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion Factory Methods

		#region Data Access Portal

		private void ResetObjectFlag()
		{
			IPersister persister = ServiceProvider.GetService <IPersister>();
			var map = new DataMap
				          {
					          { $"IDObject", IDObject }, 
					          { $"Flag", Flag }
				          };
			persister.Execute("pObjectFlag_Reset", map);
		}

		private void UpdateObject()
		{
			IPersister persister = ServiceProvider.GetService <IPersister>();
			var map = new DataMap
				          {
					          { $"IDObject", IDObject }, 
					          { $"IDUser", ApplicationContext.User.Identity.IDUser }, 
					          { ("Version", typeof(int)), Version }
				          };
			persister.Execute("pObject_U", map);
			// After pObject_U has run, the Version entry holds the version this command returns.
			// The cast assumes the entry is an int.
			Version = (int)map["Version"];
		}

		private void Execute()
		{
			// The flag reset runs first and the object update second. Both run inside the one
			// transaction scope opened in DataPortalExecute.
			this.ResetObjectFlag();
			this.UpdateObject();
		}

		protected override void DataPortalExecute()
		{
			using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Execute();
				// If Execute throws, Complete is skipped and the scope is disposed without being
				// completed.
				transaction.Complete();
			}
		}

		#endregion Data Access Portal
	}
}
