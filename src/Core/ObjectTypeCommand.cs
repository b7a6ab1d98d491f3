/*
 * Looks up the object type id of a single object. ExecuteAsync always sends the command through
 * DataPortal, which runs the private Execute via DataPortalExecute. That method queries the type
 * procedure with the object id and stores the result in IDObjectType, which is returned to the
 * caller.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Services;
using System.Threading.Tasks;
using AvalancheX.Business.FieldManager;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// get object type according to ObjectType property of specified object
    /// </summary>
    [Serializable]
    public sealed class ObjectTypeCommand : CommandBase<ObjectTypeCommand>
    {
        #region Property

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

        #endregion

        #region Factory methods

        public static async Task<int> ExecuteAsync(int idObject)
        {
            // Unlike the other commands here, there is no in-process branch on Client; every call
            // goes through the portal.
            var cmd = await DataPortal.ExecuteAsync(new ObjectTypeCommand(idObject));
            return cmd.IDObjectType;
        }

        #endregion
        
        #region Construction

        private ObjectTypeCommand(int idObject)
        {
            IDObject = idObject;
        }

#pragma warning disable IDE0051 // Remove unused private members
        private ObjectTypeCommand(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning restore IDE0051 // Remove unused private members
            : base(info, context)
        { }

        #endregion

        #region Data Access

        private void Execute()
        {
            var p = ServiceProvider.GetService<IPersister>();
            // Requests a single int column, IDObjectType, with the object id as the only
            // parameter.
            var ret = p.Fetch("pObjectType_S", new[] { new DataMapping("IDObjectType", typeof(int)) },
                new DataMap(1) {
                        {"IDObject", IDObject}
                    });
            // Only the first row is used. With no rows the result is int.MinValue, so callers get
            // int.MinValue rather than an exception for an unknown object.
            IDObjectType = (ret.Length > 0) ? (int)ret[0]["IDObjectType"] : int.MinValue;
        }

        protected override void DataPortalExecute()
        {
            Execute();
        }

        #endregion
    }

}
