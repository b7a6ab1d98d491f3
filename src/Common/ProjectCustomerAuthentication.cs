/*
 * Holds one login for a customer within a project, together with the stored password value, its
 * salt and the id of the hash algorithm used. Setting Password, or creating an item from a plain
 * password, runs PasswordHash. PasswordHash reads the project's entry from the ProjectX dial to
 * pick the algorithm and to decide whether the password is hashed at all, and the setter then
 * stores the hash, salt and algorithm id together. Items are built through New or Get, which route
 * to Create or Fetch, and the owning collection writes or removes them through Update and
 * DeleteSelf.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Validation;
using AvalancheX.Data;
using AvalancheX.Services;
using System.Security.Cryptography;
using System.Linq;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ProjectCustomerAuthentication : BusinessBase<ProjectCustomerAuthentication>
  {

        #region Properties

        /// <summary>
        /// Has only a getter; Create or Fetch loads the value. The Password setter and
        /// SetPasswordHash use it to find the project entry, so it must be loaded before either
        /// runs.
        /// </summary>
        private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		public int IDProject
		{
			get {return ReadProperty<int>(IDProjectProperty); }
		}

		private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
		public int IDCustomer
		{
			get {return ReadProperty<int>(IDCustomerProperty); }
			// The internal setter lets the owning collection move every item to a new customer
			// when the collection's own IDCustomer changes.
			internal set {SetProperty(IDCustomerProperty,value);}
		}

        private static readonly IPropertyInfo<string> LoginProperty = RegisterProperty<string>(p => p.Login, BRATEREX.Library.Properties.Resources.ProjectCustomerAuthentication_Login);
        public string Login
        {
            get { return ReadProperty(LoginProperty); }
            set { SetProperty(LoginProperty, value); }
        }

        private static readonly IPropertyInfo<string> PasswordProperty = RegisterProperty<string>(p => p.Password, BRATEREX.Library.Properties.Resources.Project_PasswordHash);
        /// <summary>
        /// Reading returns the stored value. When the project hashes passwords, that value is the
        /// hash, not the text given to the setter.
        /// </summary>
        public string Password
        {
            get { return ReadProperty(PasswordProperty); }
            // Each assignment draws a new random salt through PasswordHash and sets hash,
            // algorithm id and salt one after another, so the three stay consistent with each
            // other.
            set
            {
                (int idHashAlgo, string passwordHash, string salt) = PasswordHash(IDProject, value);

                SetProperty(PasswordProperty, passwordHash);
                SetProperty(IDHashAlgoProperty, idHashAlgo);
                SetProperty(SaltProperty, salt);
            }
        }

        private static readonly IPropertyInfo<int> IDHashAlgoProperty = RegisterProperty<int>(p => p.IDHashAlgo, BRATEREX.Library.Properties.Resources.Project_IDHashAlgo);
        /// <summary>
        /// Has no setter; the Password setter and SetPasswordHash write it through its property
        /// info.
        /// </summary>
        public int IDHashAlgo
        {
            get => ReadProperty(IDHashAlgoProperty);
        }


        public string HashAlgoCode
        {
            get
            {
                // Int32.MinValue marks an unset algorithm id; in that case the code is the empty
                // string and no dial lookup happens.
                if (IDHashAlgo != Int32.MinValue)
                {
                    var hashAlgoDial = ToolSupport.GetDial("HashAlgoX");

                    return hashAlgoDial.GetEntry(nameof(HashAlgoEntry.ID), IDHashAlgo).Code;
                }
                return string.Empty;
            }
        }


        private static readonly IPropertyInfo<string> SaltProperty = RegisterProperty<string>(p => p.Salt);
        public string Salt
        {
            get { return ReadProperty(SaltProperty); }
            set { SetProperty(SaltProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact
        {
            get => ReadProperty(IDContactProperty);
            set => SetProperty(IDContactProperty, value);
        }

        /// <summary>
        /// Only algorithm id 40 gets a salt: 32 random non-zero bytes, which become a 64-character
        /// uppercase hex string. For any other id the byte array has length zero, so the result is
        /// empty.
        /// </summary>
        private static string GenerateSalt(int idHashAlgo)
        {
            int saltSize = 0;
            if (idHashAlgo == 40)
            {
                saltSize = 32;
            }
            byte[] saltBytes = new byte[saltSize];
            using var rngCsp = new RNGCryptoServiceProvider();

            rngCsp.GetNonZeroBytes(saltBytes);
            return ConvertByteArrayToHexString(saltBytes);
        }

        private static string ConvertByteArrayToHexString(byte[] bytes)
        {
            // BitConverter.ToString gives pairs like "0A-FF"; removing the dashes leaves "0AFF",
            // two uppercase hex digits per byte.
            return BitConverter.ToString(bytes).Replace("-", String.Empty);
        }

        /// <summary>
        /// Returns the algorithm id, the stored password value and the salt. The algorithm comes
        /// from the argument, else from the project entry, and Int32.MinValue or id 10 is then
        /// replaced by 40. Example: a project with IDHashAlgo 10 and hashing on gives id 40, the
        /// hash from HashAlgoX entry 40 and a 64-character salt. With the project's PasswordHash
        /// flag off, the password comes back unchanged while a salt is still generated.
        /// </summary>
        public static (int, string, string) PasswordHash(int idProject, string password, int idHashAlgo = Int32.MinValue)
        {
            // Enumerable.First throws InvalidOperationException if the dial holds no entry with
            // this project id.
            var projectEntry = ((ProjectDial)ToolSupport.GetDial("ProjectX")).First(p => p.ID == idProject);

            if (idHashAlgo == Int32.MinValue)
            {
                idHashAlgo = projectEntry.IDHashAlgo;
            }

            if ((idHashAlgo == Int32.MinValue) || (idHashAlgo == 10))
            {
                idHashAlgo = 40;
            }
            // The salt is made only after the algorithm id is settled, because its size depends on
            // that id.
            string salt = ProjectCustomerAuthentication.GenerateSalt(idHashAlgo);

            string passwordHash = projectEntry.PasswordHash
                ? ((HashAlgo)ToolSupport.GetDial("HashAlgoX"))
                    .First(p => p.ID == idHashAlgo)
                    .GetHash(password, salt)
                : password;

            return (idHashAlgo, passwordHash, salt);
        }

        /// <summary>
        /// Follows the same steps as PasswordHash, but loads both dials with GetDialAsync and finds
        /// entries by ID through GetEntry instead of First.
        /// </summary>
        public async static Task<(int, string, string)> PasswordHashAsync(int idProject, string password, int idHashAlgo = Int32.MinValue)
        {
            var projectEntry = ((ProjectDial)await ToolSupport.GetDialAsync("ProjectX"))
                .GetEntry(nameof(ProjectEntry.ID), idProject);

            if (idHashAlgo == Int32.MinValue)
            {
                idHashAlgo = projectEntry.IDHashAlgo;
            }

            if ((idHashAlgo == Int32.MinValue) || (idHashAlgo == 10))
            {
                idHashAlgo = 40;
            }

            string salt = ProjectCustomerAuthentication.GenerateSalt(idHashAlgo);

            string passwordHash = projectEntry.PasswordHash
                ? ((HashAlgo)await ToolSupport.GetDialAsync("HashAlgoX"))
                    .GetEntry(nameof(HashAlgoEntry.ID), idHashAlgo)
                    .GetHash(password, salt)
                : password;

            return (idHashAlgo, passwordHash, salt);
        }

        /// <summary>
        /// Stores a hash that was already computed, without hashing again; used by Create for
        /// hash-based criteria and by AddOrUpdateWithSalt. The project lookup relies on IDProject
        /// already being loaded.
        /// </summary>
        internal void SetPasswordHash(string passwordHash, string salt, int idHashAlgo)
        {
            LoadProperty(IDHashAlgoProperty, idHashAlgo);
            var projectEntry = ((ProjectDial)ToolSupport.GetDial("ProjectX")).First(p => p.ID == IDProject);
            // When the project hashes passwords, the hash is uppercased and a null hash stays null
            // through ?.; a plain password is kept as given.
            LoadProperty(PasswordProperty, projectEntry.PasswordHash ? passwordHash?.ToUpper() : passwordHash);
            LoadProperty(SaltProperty, salt);
        }

        #endregion
        #region Business Rules

        /// <summary>
        /// Login and Password are required and capped at 50 and 255 characters, Salt at 255.
        /// Password here is the stored value, so the 255 limit applies to the hash, and a
        /// 64-character salt fits.
        /// </summary>
        protected override void AddBusinessRules()
    {
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDProjectProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDCustomerProperty);
            ValidationRules.AddRule(CommonRules.StringRequired, LoginProperty, 1);
            ValidationRules.AddRule(CommonRules.StringRequired, PasswordProperty, 1);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(LoginProperty, 50), 2);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PasswordProperty, 255), 2);
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(SaltProperty, 255));
        }

    #endregion

    #region Factory Methods

    /// <summary>
    /// Builds an item from a plain password, which Create hashes through the Password setter.
    /// </summary>
    internal static ProjectCustomerAuthentication New(int idProject, int idCustomer, string login, string password)
    {
      ProjectCustomerAuthentication item = new ProjectCustomerAuthentication();
            item.Create(new Criteria(idProject,idCustomer,login,password));
      return item;
    }

        /// <summary>
        /// Builds an item from a precomputed hash, salt and algorithm id, which Create loads
        /// through SetPasswordHash.
        /// </summary>
        internal static ProjectCustomerAuthentication New(int idProject, int idCustomer, string login, string passwordHash, string salt, int idHashAlgo)
        {
            ProjectCustomerAuthentication item = new ProjectCustomerAuthentication();
            item.Create(new Criteria(idProject, idCustomer, login, passwordHash, salt, idHashAlgo));
            return item;
        }

        /// <summary>
        /// Serves as the per-row factory when the collection fetches; each DataMap becomes one
        /// item.
        /// </summary>
        internal static ProjectCustomerAuthentication Get(DataMap map)
    {
      return new ProjectCustomerAuthentication(map);
    }

            #endregion

            #region Constructor

            private ProjectCustomerAuthentication(DataMap map)
    {
      Fetch(map);
    }

    private ProjectCustomerAuthentication()
    {
      /* require use of factory method - see above */
    }

    private ProjectCustomerAuthentication(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }

    #endregion

    #region Criteria

    /// <summary>
    /// Carries either a plain password or a hash with salt and algorithm id; Create tells them
    /// apart by whether Password is null or empty.
    /// </summary>
    [Serializable]
        sealed class Criteria : CriteriaBase<Criteria>
    {

      #region Properties

      private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
			public int IDProject
      {
				get {return ReadProperty(IDProjectProperty); }
				private set {LoadProperty(IDProjectProperty, value); }
			}
			private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
			public int IDCustomer
      {
				get {return ReadProperty(IDCustomerProperty); }
				private set {LoadProperty(IDCustomerProperty, value); }
			}
			private static readonly IPropertyInfo<string> LoginProperty = RegisterProperty<string>(p => p.Login);
			public string Login
      {
				get {return ReadProperty(LoginProperty); }
				private set {LoadProperty(LoginProperty, value); }
			}
			private static readonly IPropertyInfo<string> PasswordProperty = RegisterProperty<string>(p => p.Password);
			public string Password
      {
				get {return ReadProperty(PasswordProperty); }
				private set {LoadProperty(PasswordProperty, value); }
			}

			private static readonly IPropertyInfo<string> PasswordHashProperty = RegisterProperty<string>(p => p.PasswordHash);
			public string PasswordHash
			{
				get {return ReadProperty(PasswordHashProperty); }
				private set {LoadProperty(PasswordHashProperty, value); }
			}

			private static readonly IPropertyInfo<string> SaltProperty = RegisterProperty<string>(p => p.Salt);
			public string Salt
			{
				get {return ReadProperty(SaltProperty); }
				private set {LoadProperty(SaltProperty, value); }
			}

			private static readonly IPropertyInfo<int> IDHashAlgoProperty = RegisterProperty<int>(p => p.IDHashAlgo);
			public int IDHashAlgo
			{
				get {return ReadProperty(IDHashAlgoProperty); }
				private set {LoadProperty(IDHashAlgoProperty, value); }
			}

            #endregion

            #region Constructor

            public Criteria(int idProject, int idCustomer, string login, string password)
			{
				IDProject = idProject;
				IDCustomer = idCustomer;
				Login = login;
				Password = password;
			}

			public Criteria(int idProject, int idCustomer, string login, string passwordHash, string salt, int idHashAlgo)
			{
				IDProject = idProject;
				IDCustomer = idCustomer;
				Login = login;
				PasswordHash = passwordHash;
				Salt = salt;
				IDHashAlgo = idHashAlgo;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}

      #endregion

    }

    #endregion

    #region Data Access

    /// <summary>
    /// IDProject is loaded before the password branch because both branches look up the project
    /// entry by it. Rules are checked once at the end, after all values are in place.
    /// </summary>
    private void Create(Criteria criteria)
    {
			LoadProperty(IDProjectProperty, criteria.IDProject);
			LoadProperty(IDCustomerProperty, criteria.IDCustomer);
			LoadProperty(LoginProperty, criteria.Login);

			if (!String.IsNullOrEmpty(criteria.Password))
			{
				this.Password = criteria.Password;
			}
			else
			{
				SetPasswordHash(criteria.PasswordHash, criteria.Salt, criteria.IDHashAlgo);
			}

			ValidationRules.CheckRules();
    }

    private void Fetch(DataMap map)
    {
            FetchValues(map);
            // MarkOld marks the fetched item as stored rather than new.
            MarkOld();
    }

  internal void Update()
  {
    // Writes only when the item itself changed; an item that is dirty but not self-dirty goes
    // straight to MarkOld.
    if (IsDirty)
    {
            if (IsSelfDirty)
            {
                const string procedureName = "pProjectCustomerAuthentication_IU";

                Update(procedureName);
            }

            MarkOld();
    }
  }

	internal void DeleteSelf()
	{
			// Only an item that is dirty and was stored before is deleted in the database, keyed
			// by project, customer and login. A never-stored item needs no call. MarkNew then
			// marks the item as no longer stored.
			if (this.IsDirty &&
					!this.IsNew)
			{
				var persister = ServiceProvider.GetService<IPersister>();
				var dataMap = new DataMap()
				{
					{ "IDProject", IDProject },
					{ "IDCustomer", IDCustomer },
					{ "Login", Login }
				};

				persister.Execute("pProjectCustomerAuthentication_D", dataMap);

			MarkNew();
		}
	}
    #endregion
  }
}
