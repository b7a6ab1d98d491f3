/*
 * Changes the state of one object and returns the object's version afterwards. Execute and
 * ExecuteAsync build the command from the object id, state id and version. They run it in-process
 * when the execution location is Client and send it through DataPortal otherwise. In both cases
 * the result is read from the command instance that comes back. The private Execute calls the
 * update procedure with the current user's id and then reads the version back from the parameter
 * map.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Services;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectStateUpdate : CommandBase<ObjectStateUpdate>
    {
        #region Properties

        private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
            private set { LoadProperty(IDObjectProperty, value); }
        }

        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
        public int IDState
        {
            get { return ReadProperty(IDStateProperty); }
            private set { LoadProperty(IDStateProperty, value); }
        }

        /// <summary>
        /// Holds the caller's version on the way in and the version read back from the procedure on
        /// the way out.
        /// </summary>
        private static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version);
        public int Version
        {
            get { return ReadProperty(VersionProperty); }
            private set { LoadProperty(VersionProperty, value); }
        }

        #endregion

        #region Factory methods

        public static int Execute(int idObject, int idState, int version)
        {
            var cmd = new ObjectStateUpdate(idObject, idState, version);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                cmd.Execute();
            }
            else
            {
                // The portal returns a command instance, so cmd is reassigned and Version is read
                // from the returned instance, not the one that was sent.
                cmd = DataPortal.Execute(cmd);
            }
            return cmd.Version;
        }

        public static async Task<int> ExecuteAsync(int idObject, int idState, int version)
        {
            var cmd = new ObjectStateUpdate(idObject, idState, version);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                // Task.Run keeps the blocking procedure call off the caller's thread.
                await Task.Run(cmd.Execute);
            }
            else
            {
                cmd = await DataPortal.ExecuteAsync(cmd);
            }
            return cmd.Version;
        }

        #endregion

        #region Construction

        private ObjectStateUpdate(int idObject, int idState, int version)
        {
            IDObject = idObject;
            IDState = idState;
            Version = version;
        }

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectStateUpdate(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        { }

        #endregion

        #region Data Access

        private void Execute()
        {
            var p = ServiceProvider.GetService<IPersister>();
            // The capacity of 4 matches the four parameters. Version is the only entry keyed with
            // its int type, and it is read back below. The user id comes from the identity on
            // whichever side the command runs.
            DataMap map = new DataMap(4) {
                { "IDObject", IDObject },
                { "IDState", IDState },
                { ("Version", typeof(int)), Version },
                { "IDUser", ApplicationContext.User.Identity.IDUser }
            };
            p.Execute("pObject_U", map, -1, true);
            // The cast assumes the procedure left an int under "Version"; a null or a value of
            // another type there throws.
            Version = (int)map["Version"];
        }

        protected override void DataPortalExecute()
        {
            Execute();
        }

        #endregion
    }
}
