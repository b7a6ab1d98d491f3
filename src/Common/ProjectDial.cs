// System
using System;
// AvalancheX
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ProjectDial : DialBase<ProjectDial, ProjectEntry>
    {
        #region Factory methods

        /// <summary>
        /// Creates an empty ProjectEntry and adds it to this dial before returning it, so the
        /// caller receives an entry that is already a member.
        /// </summary>
        public override IDialEntry GetNewEntry()
        {
            var entry = ProjectEntry.New();
            Add(entry);
            return entry;
        }

        /// <summary>
        /// On the server the dial is filled in place by Fetch; elsewhere DataPortal.Fetch builds
        /// and returns it. Both paths use a Criteria holding the code.
        /// </summary>
        public static ProjectDial Get(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new ProjectDial();
                obj.Fetch(new Criteria(code));
                return obj;
            }
            else
                return DataPortal.Fetch<ProjectDial>(new Criteria(code));
        }

        #endregion
        #region Data Access

        /// <summary>
        /// Supplies ProjectEntry.Get as the function that turns one DataMap into an entry.
        /// </summary>
        protected override Func<AvalancheX.Data.DataMap, ProjectEntry> GetGetChildMethod()
        {
            return ProjectEntry.Get;
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Private, so dials are obtained only through Get, or through the serialization
        /// constructor below.
        /// </summary>
        private ProjectDial()
        { }

        private ProjectDial(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        #endregion
    }
}
