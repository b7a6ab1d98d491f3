using System;
using System.Xml;
using XmlConvert = System.Xml.XmlConvert;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Serialization;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Components;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Das Bindeglied zwischen einem Customer und einem Project.
    /// Ein Customer kann in mehreren Projekten aktiv sein und ist in jedem Projekt
    /// bloss ein anderer.
    /// </summary>
    [Serializable]
    public sealed class ProjectCustomer : BusinessBase<ProjectCustomer>
    {
        #region Property Definitions

        // IDProject
        private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
        /// <summary>
        /// Read-only to callers; set only by Create from the criteria or by FetchValues from the
        /// loaded row.
        /// </summary>
        public int IDProject
        {
            get { return ReadProperty(IDProjectProperty); }
        }

        // IDCustomer
        private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
        /// <summary>
        /// The internal setter lets ProjectCustomerCollection.IDCustomer push a new customer id
        /// down to every link it holds.
        /// </summary>
        public int IDCustomer
        {
            get { return ReadProperty(IDCustomerProperty); }
            internal set { SetProperty(IDCustomerProperty, value); }
        }

        // Email
        private static readonly IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email);
        public string Email
        {
            get { return ReadProperty(EmailProperty); }
            set { SetProperty(EmailProperty, value); }
        }

        // AuthenticationCollection
        private static readonly IPropertyInfo<ProjectCustomerAuthenticationCollection> AuthenticationCollectionProperty = RegisterProperty<ProjectCustomerAuthenticationCollection>(p => p.AuthenticationCollection);
        /// <summary>
        /// Never null after Create or Fetch; IsReadOnly, FillData and Update all dereference it
        /// without a check.
        /// </summary>
        public ProjectCustomerAuthenticationCollection AuthenticationCollection
        {
            get { return ReadProperty(AuthenticationCollectionProperty); }
        }
        #endregion // Property Definitions

        #region Custom Properties
        /// <summary>
        /// Gibt den Code des Projects zurück.
        /// </summary>
        public string ProjectName
        {
            get
            {
                // int.MinValue marks a project id that was never set, so no dial lookup is tried
                // and an empty code comes back.
                if (IDProject != int.MinValue)
                    return ToolSupport.GetDial("ProjectX").GetEntry("ID", IDProject).Code;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Diese Methode filled den Customer mit Daten.
        /// </summary>
        public void FillData(IProjectCustomerData projectCustomerData)
        {
            // Runs through the same first-fill rule as the XML overload.
            FillData(projectCustomerData.GetEmail(), projectCustomerData.GetPassword(), projectCustomerData.GetSourceType(), projectCustomerData.GetSourceTypeValue());
        }
        /// <summary>
        /// Diese Methode filled den Customer mit Daten.
        /// </summary>
        public void FillData(XmlNode customerUpdateRequest, XmlNamespaceManager namespaces)
        {
            // Missing or empty elements stay empty strings, which the private FillData treats as
            // "not supplied".
            string email = string.Empty;
            string password = string.Empty;
            string sourceType = string.Empty;
            string sourceTypeValue = string.Empty;

            if (customerUpdateRequest["Email"] != null && !string.IsNullOrEmpty(customerUpdateRequest["Email"].InnerText))
                email = customerUpdateRequest["Email"].InnerText;
            if (customerUpdateRequest["Password"] != null && !string.IsNullOrEmpty(customerUpdateRequest["Password"].InnerText))
                password = customerUpdateRequest["Password"].InnerText;
            if (customerUpdateRequest["SourceType"] != null && !string.IsNullOrEmpty(customerUpdateRequest["SourceType"].InnerText))
            {
                sourceType = customerUpdateRequest["SourceType"].InnerText;
                // The Value attribute is read only when a non-empty SourceType element is present;
                // otherwise sourceTypeValue stays empty.
                if (customerUpdateRequest["SourceType"].HasAttribute("Value"))
                    sourceTypeValue = customerUpdateRequest["SourceType"].Attributes["Value"].InnerText;
            }

            FillData(email, password, sourceType, sourceTypeValue);

        }
        /// <summary>
        /// Diese Methode filled den Customer mit Daten.
        /// </summary>
        private void FillData(string email, string password, string sourceType, string sourceTypeValue)
        {
            // Only the first non-empty e-mail is taken; a link that already has an e-mail keeps it
            // and gets no new credential from this call. sourceType and sourceTypeValue are
            // accepted but not stored.
            if (string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(email))
            {
                // Email is set before AddNew so the new credential uses the same login as the
                // stored e-mail.
                Email = email;
                // Without a password only the e-mail is set and no credential is added.
                if (!string.IsNullOrEmpty(password))
                    AuthenticationCollection.AddNew(Email, password);
            }
        }
        /// <summary>
        /// Diese Methode filled das ProjectCustomer mit Daten.
        /// </summary>
        public void FillDataFromXml(XmlNode projectCustomerData, XmlNamespaceManager namespaces)
        {
            // Tracks whether at least one Authentication node was found, even one that added
            // nothing; only then may the e-mail below be taken.
            bool hasAuthenticationData = false;
            // The query starts with ".//", so it matches only Authentication nodes below
            // projectCustomerData. With a namespace manager, the "x"
            // prefix must be mapped in it.
            foreach (XmlNode authenticationData in projectCustomerData.SelectNodes(namespaces == null ? ".//Authentication" : ".//x:Authentication" , namespaces))
            {
                hasAuthenticationData = true;
                // A plain password takes precedence; the hash branch is used only when Login is
                // present but Password is missing or empty.
                if (authenticationData["Login"] != null && !string.IsNullOrEmpty(authenticationData["Login"].InnerText) && authenticationData["Password"] != null && !string.IsNullOrEmpty(authenticationData["Password"].InnerText))
                    AuthenticationCollection.AddOrUpdate(authenticationData["Login"].InnerText, authenticationData["Password"].InnerText);
                else if(authenticationData["Login"] != null && !string.IsNullOrEmpty(authenticationData["Login"].InnerText) && authenticationData["PwdHash"] != null && !string.IsNullOrEmpty(authenticationData["PwdHash"].InnerText) && authenticationData["IDHashAlgo"] != null && !string.IsNullOrEmpty(authenticationData["IDHashAlgo"].InnerText))
                {
                    // Salt is optional and passed on as an empty string when absent, while PwdHash
                    // and IDHashAlgo are both required.
                    string pwdSalt = string.Empty;
                    if (authenticationData["PwdSalt"] != null && !string.IsNullOrEmpty(authenticationData["PwdSalt"].InnerText))
                        pwdSalt = authenticationData["PwdSalt"].InnerText;
                    // XmlConvert.ToInt32 throws FormatException or OverflowException on a
                    // non-integer IDHashAlgo, aborting the fill partway through.
                    AuthenticationCollection.AddOrUpdateWithSalt(authenticationData["Login"].InnerText, authenticationData["PwdHash"].InnerText, pwdSalt, XmlConvert.ToInt32(authenticationData["IDHashAlgo"].InnerText));

                }
            }
            // With no Authentication nodes, a registered customer with a non-empty yCID still
            // counts as authenticated. XmlConvert.ToBoolean accepts only "true", "false", "1" or
            // "0" and throws on anything else.
            if (!hasAuthenticationData && projectCustomerData["yCID"] != null && !string.IsNullOrEmpty(projectCustomerData["yCID"].InnerText) && projectCustomerData["IsRegistered"] != null && !string.IsNullOrEmpty(projectCustomerData["IsRegistered"].InnerText) && XmlConvert.ToBoolean(projectCustomerData["IsRegistered"].InnerText))
                hasAuthenticationData = true;


            // The e-mail is taken only for an authenticated customer, and only when none is set
            // yet.
            if (string.IsNullOrEmpty(Email) && hasAuthenticationData && projectCustomerData["Email"] != null && !string.IsNullOrEmpty(projectCustomerData["Email"].InnerText))
                Email = projectCustomerData["Email"].InnerText;
        }

        public override bool IsReadOnly
        {
          get
          {
            return base.IsReadOnly;
          }
          // The read-only state is passed on to the credential collection so the credentials are
          // locked or unlocked together with the link.
          set
          {
            base.IsReadOnly = value;
            AuthenticationCollection.IsReadOnly = value;
          }
        }

        #endregion // Custom Properties

        #region Constructors
        /// <summary>
        /// Legt ein neues ProjecCustomer anhand des IDProject und IDCustomer an.
        /// </summary>
        /// <param name="idProject">Das IDProject des Projects.</param>
        ///<param name="idCustomer">Das IDCustomer des Customers.</param>
        /// <returns>Ein neues ProjecCustomer.</returns>
        internal static ProjectCustomer New(int idProject, int idCustomer)
        {
            // Goes through Create directly, not the data portal, so the new link is built in the
            // caller's process.
            ProjectCustomer project = new ProjectCustomer();
            project.Create(new Criteria(idProject, idCustomer));
            return project;
        }
        /// <summary>
        /// Gibt ein ProjecCustomer zurück.
        /// </summary>
        /// <param name="map">Das entsprechende DataMap.</param>
        /// <returns>Ein ProjecCustomer.</returns>
        internal static ProjectCustomer Get(DataMap map)
        {
            return new ProjectCustomer(map);
        }
        #endregion // Constructors

        #region Business Rules
        protected override void AddBusinessRules()
        {
        }
        #endregion // Business Rules

        #region Database Calls
        /// <summary>
        /// Füllt das Objekt mit Werten aus der Datenbank.
        /// </summary>
        /// <param name="map">Das entsprechende DataMap.</param>
        private ProjectCustomer(DataMap map)
        {
            Fetch(map);
        }
        /// <summary>
        /// Erzeugt ein neues Objekt.
        /// </summary>
        private ProjectCustomer() { /* Suppress creation from outside */ }

        /// <summary>
        /// Serialisierungskonstruktor für ein Objekt.
        /// </summary>
        private ProjectCustomer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Erstellt ein neues Objekt.
        /// </summary>
        /// <param name="criteria">Criteria mit dem IDProject und dem IDCustomer.</param>
        private void Create(Criteria criteria)
        {
            // LoadProperty is used instead of SetProperty, so the ids are set without marking the
            // new object dirty.
            LoadProperty(IDProjectProperty, criteria.IDProject);
            LoadProperty(IDCustomerProperty, criteria.IDCustomer);
            // The credential collection is created with the same ids as the link.
            LoadProperty(AuthenticationCollectionProperty, ProjectCustomerAuthenticationCollection.New(IDProject, IDCustomer));
            ValidationRules.CheckRules();
        }
        /// <summary>
        /// Füllt das ProjectCustomer aus dem DataMap und ladet dessen Authentifizierungen.
        /// </summary>
        /// <param name="map">Das entsprechende DataMap.</param>
        private void Fetch(DataMap map)
        {
            // The ids must be loaded first, because the credential lookup below keys on them.
            FetchValues(map);
            LoadProperty(AuthenticationCollectionProperty, ProjectCustomerAuthenticationCollection.Get(IDProject, IDCustomer));

            // Marks the loaded object as matching the database, so a later Update saves nothing
            // unless it is changed.
            MarkOld();
        }
        /// <summary>
        /// Updatet Daten der DB mittels einer Projektcustomer Stored Procedure.
        /// </summary>
        internal void Update()
        {
            // With nothing changed on the link or its credentials, both stored procedures are
            // skipped.
            if (!IsDirty)
                return;

            // Veränderungen des Objektes werden nur Bearbeitet wenn die SelfDirty ist.
            if (IsSelfDirty)
            {
                // Ruft die StoredProcedure pProjectCustomer_IU auf.
                Update("pProjectCustomer_IU");
            }

            // Updatet die Collection ProjectCustomerAuthentication.
            AuthenticationCollection.IDCustomer = ReadProperty(IDCustomerProperty);
            // The customer id is copied in first because the collection's IDCustomer setter may
            // have changed it since load; credentials would otherwise be saved under the old id.
            AuthenticationCollection.Update();


            // MarkOld identifiziert das Objekt als "Alt" mit den identischen Werten wie die DB.
            MarkOld();
        }
        /// <summary>
        /// Löscht ein ProjecCustomer aus der DB.
        /// </summary>
        internal void DeleteSelf()
        {
            // Nur veränderte, bereits bestehende Objekte werden gelöscht.
            if (!IsDirty || IsNew) return;

            // Legt ein neues DataMap Objekt an.
            IPersister db = ServiceProvider.GetService<IPersister>();
            // The delete is keyed on the pair of ids, so both must match the stored row.
            DataMap map = new DataMap
            {
                {"IDProject" , IDProject},
                {"IDCustomer" , IDCustomer}
            };

            // Löscht alle Elemente der ProjectCustomerAuthenticationCollection.
            AuthenticationCollection.Clear();
            // The credentials are cleared and saved before pProjectCustomer_D runs, so no
            // credential row is left pointing at a deleted link.
            AuthenticationCollection.Update();

            // Ruft die Stored Procedure pProjectCustomer_D auf, um das ProjecCustomer zu löschen.
            db.Execute("pProjectCustomer_D", map);

            // MarkNew identifiziert das Objekt als "Neu".
            MarkNew();
        }
        #endregion // Database Calls

        

        #region Criteria
        /// <summary>
        /// Criteria für ein ProjecCustomer.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Property Definitions
            // IDProject
            private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            public int IDProject
            {
                get { return ReadProperty(IDProjectProperty); }
                private set { LoadProperty(IDProjectProperty, value); }
            }

            // IDCustomer
            private static readonly IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
            public int IDCustomer
            {
                get { return ReadProperty(IDCustomerProperty); }
                private set { LoadProperty(IDCustomerProperty, value); }
            }
            #endregion // Property Definitions

            #region Constructors
            public Criteria(int idProject, int idCustomer)
            {
                IDProject = idProject;
                IDCustomer = idCustomer;
            }

            /// <summary>
            /// Serialisierungskonstruktor für ein Criteria.
            /// </summary>
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
            #endregion // Constructors
        }
        #endregion // Criteria
    }
}
