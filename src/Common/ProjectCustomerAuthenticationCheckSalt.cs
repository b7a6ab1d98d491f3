/*
 * Holds one stored login row for a customer and decides whether a typed password matches it. Its
 * values have no setters in this class and come from the row passed to Get, loaded by FetchValues.
 * SaltedPassword is computed lazily on first read by hashing the parent collection's Password with
 * this row's IDHashAlgo and Salt, then cached. IsPasswordEqual compares that hash with the stored
 * Password, so the item only works while it sits in a
 * ProjectCustomerAuthenticationCheckSaltCollection.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;

namespace VELVITO.Library.Common
{
	/// <summary>
	///   Reprezentuje jednu entitu kontroly hesla s použitím saltu.
	/// </summary>
	/// <remarks>
	///   Konštruktorom objektu je DataMap, ktorá reprezentuje jeden riadok uložený v databáze, a z ktorého sa následne vyberajú hodnoty.
	/// </remarks>
	[Serializable]
	public sealed class ProjectCustomerAuthenticationCheckSalt : BusinessBase<ProjectCustomerAuthenticationCheckSalt>
	{
		private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		public int IDProject
		{
			get { return ReadProperty<int>(IDProjectProperty); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get { return ReadProperty<int>(IDCustomerProperty); }
		}

		private static readonly IPropertyInfo<int> IDHashAlgoProperty = RegisterProperty<int>(p => p.IDHashAlgo);
		public int IDHashAlgo
		{
			get { return ReadProperty<int>(IDHashAlgoProperty); }
		}

		private static readonly IPropertyInfo<string> LoginProperty = RegisterProperty<string>(p => p.Login);
		public string Login
		{
			get { return ReadProperty<string>(LoginProperty); }
		}

		private static readonly IPropertyInfo<string> PasswordProperty = RegisterProperty<string>(p => p.Password);
		public string Password
		{
			get { return ReadProperty<string>(PasswordProperty); }
		}

		private static readonly IPropertyInfo<string> SaltProperty = RegisterProperty<string>(p => p.Salt);
		public string Salt
		{
			get { return ReadProperty<string>(SaltProperty); }
		}

		private static readonly IPropertyInfo<string> SaltedPasswordProperty = RegisterProperty<string>(p => p.SaltedPassword, new PropertyMetadata.Fetch(false));
		public string SaltedPassword
		{
			get
			{
				// Hashing runs once per item: after the first read the field has a value, and
				// later reads return the cached hash.
				if (!FieldManager.FieldHasValue(SaltedPasswordProperty))
				{
					LoadProperty(SaltedPasswordProperty, GetSaltedPassword());
				}
				return ReadProperty<string>(SaltedPasswordProperty);
			}
		}

		//! static point

		public static string GetSaltedPassword(int idHashAlgo, string password, string salt)
		{
			HashAlgo hashAlgo = (HashAlgo)ToolSupport.GetDial("HashAlgoX");
			// First throws InvalidOperationException when no hash algorithm entry has this ID.
			HashAlgoEntry hashAlgoEntry = hashAlgo.First(p => p.ID == idHashAlgo);

			return hashAlgoEntry.GetHash(password, salt);
		}

		//! dynamic point

		private string GetSaltedPassword()
		{
			// Precondition: Parent must be the owning collection, because the typed password is
			// kept there and not in the row.
			ProjectCustomerAuthenticationCheckSaltCollection parent = (ProjectCustomerAuthenticationCheckSaltCollection)Parent;
			return GetSaltedPassword(IDHashAlgo, parent.Password, Salt);
		}

		internal bool IsPasswordEqual()
		{
			// Stored and computed hashes are compared ignoring letter case, so a hash written in
			// upper case matches the same hash in lower case.
			return Password.Equals(SaltedPassword, StringComparison.InvariantCultureIgnoreCase);
		}

		protected override void AddBusinessRules()
		{
		}

		//! server side

		internal static ProjectCustomerAuthenticationCheckSalt Get(DataMap map)
		{
			return new ProjectCustomerAuthenticationCheckSalt(map);
		}

		private ProjectCustomerAuthenticationCheckSalt(DataMap map)
		{
			Fetch(map);
		}

		private ProjectCustomerAuthenticationCheckSalt()
		{
		}

		private ProjectCustomerAuthenticationCheckSalt(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		private void Fetch(DataMap map)
		{
			FetchValues(map);
			// Marks the item as loaded from storage rather than new.
			MarkOld();
		}
	}
}
