/*
 * Fetches a tool permission tree from the pToolPermDial_S stored procedure on the VECTONDB source
 * and builds its nodes with ToolPermTree.Get. Get runs Fetch directly on the server and otherwise
 * goes through the data portal with the same Criteria. That Criteria is the nested type brought in
 * by the static using of DialBase.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Tools;
using System;
using static AvalancheX.Tools.DialBase<VELVITO.Library.Test.ToolPermTreeCollection, VELVITO.Library.Test.ToolPermTree>;

namespace VELVITO.Library.Test
{
    [Serializable]
    public sealed class ToolPermTreeCollection : TreeCollectionBase<ToolPermTreeCollection, ToolPermTree>
    {

        public static ToolPermTreeCollection Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ToolPermTreeCollection itemTypeDialCollection = new();
                itemTypeDialCollection.Fetch(new Criteria(code));
                return itemTypeDialCollection;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<ToolPermTreeCollection>(new Criteria(code));
            }
        }

        #region Constructors

        private ToolPermTreeCollection()
        {
        }

        private ToolPermTreeCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
            base(info, context)
        {
        }

        #endregion Constructors

        protected override void Fetch(Criteria criteria)
        {
            // Code and Timestamp record which code was fetched and when, in local time.
            Code = criteria.Code;
            Timestamp = DateTime.Now;

            string sqlSource = "VECTONDB";
            string storedProcedure = "pToolPermDial_S";

            int commandTimeout = -1;

            DataMap parameters = new(2);
            // The parameters are fixed values; the requested code is not passed to the procedure.
            parameters.Add("IDUser", 3);
            parameters.Add("IDStock", 2);

            // The base fetch receives the source, the procedure, a timeout of -1, the parameters
            // and the child factory from GetGetChildMethod.
            base.Fetch(sqlSource, storedProcedure, commandTimeout: commandTimeout, parameters, GetGetChildMethod());
        }

        protected override Func<DataMap, ToolPermTree> GetGetChildMethod()
        {
            return ToolPermTree.Get;
        }
    }
}
