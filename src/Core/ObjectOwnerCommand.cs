/*
 * Looks up the type, table, owner company and owner branch recorded for one object ID and returns
 * them as a tuple. A static entry point creates a command holding only IDObject and runs it either
 * in-process or through the data portal. It then reads the four results from the command. The
 * lookup calls "pObject_Owner_S" through the IPersister service and copies the first returned row
 * into the command's properties.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectOwnerCommand : CommandBase<ObjectOwnerCommand>
    {
        private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
            private set { LoadProperty(IDObjectProperty, value); }
        }

        private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
            private set { LoadProperty(IDObjectTypeProperty, value); }
        }

        private static IPropertyInfo<int> IDObjectTableProperty = RegisterProperty<int>(p => p.IDObjectTable);
        public int IDObjectTable
        {
            get { return ReadProperty(IDObjectTableProperty); }
            private set { LoadProperty(IDObjectTableProperty, value); }
        }

        private static IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany);
        public int IDOwnerCompany
        {
            get { return ReadProperty(IDOwnerCompanyProperty); }
            private set { LoadProperty(IDOwnerCompanyProperty, value); }
        }

        private static IPropertyInfo<int> IDOwnerBranchProperty = RegisterProperty<int>(p => p.IDOwnerBranch);
        public int IDOwnerBranch
        {
            get { return ReadProperty(IDOwnerBranchProperty); }
            private set { LoadProperty(IDOwnerBranchProperty, value); }
        }

        /// <summary>
        /// On the client the lookup runs directly on cmd. Elsewhere DataPortal.Execute returns the
        /// executed command and the results are read from that returned instance, which is why cmd
        /// is reassigned.
        /// </summary>
        public static (int idObjectType, int idObjectTable, int idOwnerCompany, int idOwnerBranch) Execute(int idObject)
        {
            var cmd = new ObjectOwnerCommand(idObject);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                cmd.Execute();
            }
            else
            {
                cmd = DataPortal.Execute(cmd);
            }
            return (cmd.IDObjectType, cmd.IDObjectTable, cmd.IDOwnerCompany, cmd.IDOwnerBranch);
        }

        /// <summary>
        /// Always goes through the data portal, with no execution-location check.
        /// </summary>
        public static async Task<(int idObjectType, int idObjectTable, int idOwnerCompany, int idOwnerBranch)> ExecuteAsync(int idObject)
        {
            var cmd = new ObjectOwnerCommand(idObject);
            cmd = await DataPortal.ExecuteAsync(cmd);
            return (cmd.IDObjectType, cmd.IDObjectTable, cmd.IDOwnerCompany, cmd.IDOwnerBranch);
        }

        private ObjectOwnerCommand(int idObject)
        {
            IDObject = idObject;
        }

        private ObjectOwnerCommand(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only the first row is used and any further rows are ignored. When no row comes back, the
        /// four result properties are never loaded, so the caller gets whatever they held, and no
        /// error is raised.
        /// </summary>
        private void Execute()
        {
            var persister = ServiceProvider.GetService<IPersister>();
            var map = persister.Fetch("pObject_Owner_S", new DataMapping[]{
                (DataMapping)(nameof(IDObjectType), typeof(int)),
                (DataMapping)(nameof(IDObjectTable), typeof(int)),
                (DataMapping)(nameof(IDOwnerCompany), typeof(int)),
                (DataMapping)(nameof(IDOwnerBranch), typeof(int))
            }, new DataMap
            {
                [nameof(IDObject)] = IDObject
            }).FirstOrDefault();
            if (map != null)
            {
                // Each cast expects the named column to hold an int. The keys match the names
                // declared in the mapping passed to Fetch.
                IDObjectType = (int)map["IDObjectType"];
                IDObjectTable = (int)map["IDObjectTable"];
                IDOwnerCompany = (int)map["IDOwnerCompany"];
                IDOwnerBranch = (int)map["IDOwnerBranch"];
            }
        }

        /// <summary>
        /// Called on the executing side of the data portal; it runs the same lookup as the client
        /// path.
        /// </summary>
        protected override void DataPortalExecute()
        {
            Execute();
        }
    }
}
