using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
	///<summary>
	///   Reprezentuje operáciu (príkaz), ktorý vykoná kontrolu ID (ID zákazníka v rámci konkrétneho projektu) na základe hodnoty e-mailu.
	///</summary>
	[Serializable]
	public sealed class ProjectCustomerAuthenticationEmailCheck : CommandBase<ProjectCustomerAuthenticationEmailCheck>
	{
		private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		public int IDProject
		{
			get { return ReadProperty<int>(IDProjectProperty); }
			private set { LoadProperty<int>(IDProjectProperty, value); }
		}

		private static readonly IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email);
		public string Email
		{
			get { return ReadProperty<string>(EmailProperty); }
			private set { LoadProperty<string>(EmailProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty<int>(IDCustomerProperty); }
			private set { LoadProperty<int>(IDCustomerProperty, value); }
		}

		//! static point

		/// <summary>
		///   Metóda vykoná kontrolu ID (ID zákazníka v rámci konkrétneho projektu) na základe hodnoty e-mailu.
		///</summary>
		///<param name="idProject">ID projektu v kontexte, v ktorom sa registruje zákazník.</param>
		///<param name="email">E-mail zákazníka.</param>
		public static int Execute(int idProject, string email)
		{
			ProjectCustomerAuthenticationEmailCheck cmd = new ProjectCustomerAuthenticationEmailCheck(idProject, email);
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				cmd.Execute();
			}
			else
			{
				// The data portal returns a new instance, so cmd is reassigned before IDCustomer
				// is read.
				cmd = DataPortal.Execute(cmd);
			}
			return cmd.IDCustomer;
		}

		/// <summary>
		///   Metóda vykoná kontrolu ID (ID zákazníka v rámci konkrétneho projektu) na základe hodnoty e-mailu asynchrónne.
		///</summary>
		///<param name="idProject">ID projektu v kontexte, v ktorom sa registruje zákazník.</param>
		///<param name="email">E-mail zákazníka.</param>
		public static async Task<int> ExecuteAsync(int idProject, string email)
		{
			ProjectCustomerAuthenticationEmailCheck cmd = new ProjectCustomerAuthenticationEmailCheck(idProject, email);
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// Task.Run keeps the blocking database call off the calling thread.
				await System.Threading.Tasks.Task.Run(cmd.Execute);
			}
			else
			{
				cmd = await DataPortal.ExecuteAsync(cmd);
			}
			return cmd.IDCustomer;
		}

		//! server side

		/// <summary>
		///   Konštruktor.
		/// </summary>
		/// <param name="idProject">ID projektu v kontexte, v ktorom sa registruje zákazník.</param>
		/// <param name="email">E-mail zákazníka.</param>
		private ProjectCustomerAuthenticationEmailCheck(int idProject, string email)
		{
			IDProject = idProject;
			Email = email;
		}

		private ProjectCustomerAuthenticationEmailCheck(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		private void Execute()
		{
			IPersister persister = ServiceProvider.GetService<IPersister>();

			// IDCustomer is the only column read back from each row.
			DataMapping[] output = new DataMapping[]
			{
				("IDCustomer", typeof(int)),
			};

			DataMap map = new DataMap
			{
				{ "IDProject", IDProject },
				{ "Email", Email },
			};

			DataMap[] result = persister.Fetch("pProjectCustomer_Authentication_Email_Check", output, map, -1);
			// int.MinValue means no customer owns the e-mail in this project. When several rows
			// come back, only the first is used. The cast throws if that column holds a database
			// null.
			IDCustomer = result.Length > 0 ? (int)result[0]["IDCustomer"] : int.MinValue;
		}

		protected override void DataPortalExecute()
		{
			Execute();
		}
	}
}
