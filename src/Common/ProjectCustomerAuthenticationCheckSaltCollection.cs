/*
 * Loads every stored login row for one project and login, and picks the one whose hash matches a
 * typed password. Get wraps the arguments in a Criteria and fills the list directly on the server
 * or through the DataPortal elsewhere. Fetch stores the project, login and typed password in
 * fields, then turns each row of the stored procedure into a
 * ProjectCustomerAuthenticationCheckSalt. The typed password stays in this list, where each item
 * reads it when it hashes. OnGetState and OnSetState carry it and the other fields through
 * serialization, and GetAuthenticated then checks the loaded items.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
	/// <summary>
	///   Reprezentuje dátový zoznam entít kontroly hesla s použitím saltu.
	/// </summary>
	/// <remarks>
	///   Zoznam sa načíta z databázy podľa kritérií:
	///  1) ID projektu,
	///  2) login.
	///  Zadané heslo sa uchováva v zozname a slúži na overenie jednotlivých položiek.
	/// </remarks>
	[Serializable]
	public sealed class ProjectCustomerAuthenticationCheckSaltCollection : BusinessListBase<ProjectCustomerAuthenticationCheckSaltCollection, ProjectCustomerAuthenticationCheckSalt>
	{
		public int IDProject
		{
			get { return _idProject; }
		}

		public string Login
		{
			get { return _login; }
		}

		public string Password
		{
			get { return _password; }
		}

		/// <summary>
		/// int.MinValue and the empty strings below stand for values not yet loaded by Fetch.
		/// </summary>
		private int _idProject = int.MinValue;

		private string _login = string.Empty;

		private string _password = string.Empty;

		//! dynamic point

		public ProjectCustomerAuthenticationCheckSalt GetAuthenticated()
		{
			// Where is lazy, so Count and First each test the items again; the hash is cached per
			// item, so repeat tests cost only string comparisons.
			var filteredCollection = this.Where(a => a.IsPasswordEqual());
			// No match, or more than one, gives null; for example, two rows for the same login
			// that both match the typed password count as a failure.
			if (filteredCollection.Count() != 1)
			{
				return null;
			}
			return filteredCollection.First();
		}

		//! server side

		internal static ProjectCustomerAuthenticationCheckSaltCollection Get(int idProject, string login, string password)
		{
			return Get(new Criteria(idProject, login, password));
		}

		private static ProjectCustomerAuthenticationCheckSaltCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				ProjectCustomerAuthenticationCheckSaltCollection collection = new ProjectCustomerAuthenticationCheckSaltCollection();
				collection.Fetch(criteria);
				return collection;
			}
			else
			{
				return DataPortal.Fetch<ProjectCustomerAuthenticationCheckSaltCollection>(criteria);
			}
		}

		private ProjectCustomerAuthenticationCheckSaltCollection()
		{
		}

		private ProjectCustomerAuthenticationCheckSaltCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);

			info.AddValue("_idProject", _idProject);
			info.AddValue("_login", _login);
			info.AddValue("_password", _password);
		}

		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);

			// Each field is restored only when its name was written, so state without it keeps the
			// value from the field initializer.
			SerializationInfoExtensions.NameSet nameSet = info.GetNameSet();
			if (nameSet.Contains("_idProject"))
			{
				_idProject = info.GetValue<int>("_idProject");
			}
			if (nameSet.Contains("_login"))
			{
				_login = info.GetValue<string>("_login");
			}
			if (nameSet.Contains("_password"))
			{
				_password = info.GetValue<string>("_password");
			}
		}

		private void Fetch(Criteria criteria)
		{
			// The password is stored before the rows arrive so the items can hash against it, but
			// only IDProject and Login are passed to the procedure.
			_idProject = criteria.IDProject;
			_login = criteria.Login;
			_password = criteria.Password;

			DataMap map = new DataMap
			{
				{ "IDProject", _idProject },
				{ "Login", _login },
			};

			Fetch("pProjectCustomerAuthenticationCheckSalt_S", map, ProjectCustomerAuthenticationCheckSalt.Get, -1);
		}

		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		//! server side - public with restricted access

		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
			public int IDProject
			{
				get { return ReadProperty<int>(IDProjectProperty); }
				private set { LoadProperty<int>(IDProjectProperty, value); }
			}

			private static readonly IPropertyInfo<string> LoginProperty = RegisterProperty<string>(p => p.Login);
			public string Login
			{
				get { return ReadProperty<string>(LoginProperty); }
				private set { LoadProperty<string>(LoginProperty, value); }
			}

			private static readonly IPropertyInfo<string> PasswordProperty = RegisterProperty<string>(p => p.Password);
			public string Password
			{
				get { return ReadProperty<string>(PasswordProperty); }
				private set { LoadProperty<string>(PasswordProperty, value); }
			}

			/// <summary>
			/// Criteria carries the typed password together with project and login through the
			/// DataPortal, so the server-side Fetch can keep it in the list.
			/// </summary>
			public Criteria(int idProject, string login, string password)
			{
				IDProject = idProject;
				Login = login;
				Password = password;
			}

			private Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
		}
	}
}
