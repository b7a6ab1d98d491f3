/*
 * Runs a named stored procedure that closes a document and returns the version number the
 * procedure reports back. ExecuteAsync fills the command's properties and then either calls
 * Execute directly on the server or sends the command through the data portal, where
 * DataPortalExecute runs the same Execute. Execute builds the parameter map from the document ID,
 * the current user, an input/output Version and any additional parameters. After the call it reads
 * Version back from the map.
 */
namespace VELVITO.Library.Doc
{
	using AvalancheX;
	using AvalancheX.Business;
	using AvalancheX.Data;
	using AvalancheX.Security;
	using AvalancheX.Services;
	using AvalancheX.Transport.Client;
	using System;
	using System.Linq;
	using System.Threading.Tasks;

	[Serializable]
	public sealed class DocClose : CommandBase<DocClose>
	{
		#region Properties

		private static AvalancheX.Business.FieldManager.IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>( p => p.IDDoc );
		public Int32 IDDoc
		{
			get
			{
				return ReadProperty(IDDocProperty);
			}
			private set
			{
				LoadProperty(IDDocProperty, value);
			}
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<Int32> VersionProperty = RegisterProperty<Int32>( p => p.Version );
		public Int32 Version
		{
			get
			{
				return ReadProperty(VersionProperty);
			}
			private set
			{
				LoadProperty(VersionProperty, value);
			}
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<String> CloseProcedureNameProperty = RegisterProperty<String>( p => p.CloseProcedureName );
		public String CloseProcedureName
		{
			get
			{
				return ReadProperty(CloseProcedureNameProperty);
			}
			private set
			{
				LoadProperty(CloseProcedureNameProperty, value);
			}
		}

		/// <summary>
		/// May be null, in which case only the three fixed parameters are sent.
		/// </summary>
		private static AvalancheX.Business.FieldManager.IPropertyInfo<ParameterMap> AdditionalParametersProperty = RegisterProperty<ParameterMap>( p => p.AdditionalParameters );
		public ParameterMap AdditionalParameters
		{
			get
			{
				return ReadProperty(AdditionalParametersProperty);
			}
			private set
			{
				LoadProperty(AdditionalParametersProperty, value);
			}
		}

		#endregion

		#region Methods

		#region Public Commands

		public static async Task<Int32> ExecuteAsync(Int32 idDoc, Int32 version, String closeProcedureName, ParameterMap additionalParameters = null)
		{
			var cmd = new DocClose { IDDoc = idDoc, Version = version, CloseProcedureName = closeProcedureName, AdditionalParameters = additionalParameters };
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
				cmd.Execute();
			else
				cmd = await AvalancheX.Transport.Client.DataPortal.ExecuteAsync( cmd );
			return cmd.Version;
		}
		#endregion
	
		#endregion
		
		#region Constructors
		
		private DocClose() { } //prevent direct creation
		
		private DocClose(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#endregion

		#region Server side methods
		
		void Execute()
		{
			var persister = ServiceProvider.GetService<IPersister>();
			// Capacity is 3 plus the number of additional parameters. Version is mapped as an
			// Int32 output; its input value is the stored version when that field has a value,
			// otherwise null.
			var map = new DataMap( 3 + ( AdditionalParameters == null ? 0 : AdditionalParameters.Count ) ) { { "IDDoc", IDDoc }, { "IDUser", ApplicationContext.User.Identity.IDUser }, { new DataMapping( "Version", (OutputMapping)typeof(Int32) ), FieldManager.FieldHasValue( VersionProperty ) ? (Object)Version : null } };
			if (AdditionalParameters != null)
				foreach ( var param in AdditionalParameters )
					map.Add( param.Key, param.Value );
			
			persister.Execute( CloseProcedureName, map);
			// The procedure's Version output is cast to Int32; this is the value ExecuteAsync
			// returns.
			this.Version = (Int32)map["Version"];
		}
		
		protected override void DataPortalExecute()
		{
			Execute();
		}	

		#endregion
	}
}
