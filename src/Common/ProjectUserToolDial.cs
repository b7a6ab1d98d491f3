/*
 * Holds a tree of tool entries and answers whether a project may use a given controller method.
 * HasPermission picks the most specific matching entry: a method under the controller first, then
 * the controller, then the root. It then checks whether that entry's IDProjectList contains the
 * project id. Get and GetAsync fill the tree either in place on the server or through the data
 * portal, with ProjectUserToolEntry.Get as the child factory.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Linq;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ProjectUserToolDial : TreeCollectionBase<ProjectUserToolDial, ProjectUserToolEntry>
    {
        public bool HasPermission(int idProject, string controllerName, string methodName)
        {
            // The root is looked up with First on every call. A collection with no item that has
            // IDParent int.MinValue, the Root tool type and the controller root name therefore
            // throws InvalidOperationException, even when a controller or method would match.
            var root = this.First(i => i.IDParent == int.MinValue &&
                i.IDToolType == (int)ToolType.Root && i.Code == AvalancheX.Common.Base.AvalancheControllerRootName);

            // Codes are compared with ==, which is ordinal and case-sensitive. The method is
            // sought only among this controller's ChildItems.
            var controller = this.FirstOrDefault(i => i.IDToolType == (int)ToolType.Controller && i.Code == controllerName);
            var method = controller?.ChildItems?.FirstOrDefault(i => i.IDToolType == (int)ToolType.Web && i.Code == methodName);

            // Example: the controller is found but the method is not, so the controller's
            // IDProjectList decides; idProject 7 passes only if 7 is in that array.
            if (method == null)
            {
                if (controller == null)
                    return root.IDProjectList.Contains(idProject);
                else
                    return controller.IDProjectList.Contains(idProject);
            }
            else
                return method.IDProjectList.Contains(idProject);
        }


        #region Factory methods

        public static ProjectUserToolDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ProjectUserToolDial();
                obj.Fetch(new Criteria(code));
                return obj;
            }
            else
                return DataPortal.Fetch<ProjectUserToolDial>(new Criteria(code));
        }

        /// <summary>
        /// On the server, Fetch runs on a thread-pool task; elsewhere the portal's FetchAsync task
        /// is returned as it is.
        /// </summary>
        public static System.Threading.Tasks.Task<ProjectUserToolDial> GetAsync(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var obj = new ProjectUserToolDial();
                    obj.Fetch(new Criteria(code));
                    return obj;
                });
            }
            else
                return DataPortal.FetchAsync<ProjectUserToolDial>(new Criteria(code));
        }


        #endregion
        #region Data Access

        protected override Func<AvalancheX.Data.DataMap, ProjectUserToolEntry> GetGetChildMethod()
        {
            return ProjectUserToolEntry.Get;
        }

        #endregion
        #region Constructors

        private ProjectUserToolDial()
        { }

        private ProjectUserToolDial(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        #endregion
    }
}
