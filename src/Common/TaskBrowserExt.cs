using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using VELVITO.Library;
using VELVITO.Library.Common;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class TaskBrowserExt : BusinessBase<TaskBrowserExt>
    {
        private static readonly IPropertyInfo<TaskFilterExt> FilterProperty = RegisterProperty<TaskFilterExt>(p => p.Filter, new PropertyMetadata.TrackStatus(false, false, true));
        public TaskFilterExt Filter
        {
            get { return ReadProperty<TaskFilterExt>(FilterProperty); }
        }
        private static readonly IPropertyInfo<TaskLinkCollection> CollectionProperty = RegisterProperty<TaskLinkCollection>(p => p.Collection, new PropertyMetadata.TrackStatus(false, false, true));
        public TaskLinkCollection Collection
        {
            get { return ReadProperty<TaskLinkCollection>(CollectionProperty); }
            internal set { SetProperty<TaskLinkCollection>(CollectionProperty, value); }
        }

        public bool CanSearch()
        {
            return Filter.CanSearch() && !IsBusy;
        }

        public static TaskBrowserExt Get()
        {

            TaskBrowserExt browser = new TaskBrowserExt();
            browser.Fetch();

            return browser;
        }

#if !SILVERLIGHT
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskBrowserExt"/> type.
        /// </summary>
        private TaskBrowserExt() : base()
        { }
#endif

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskBrowserExt"/> type.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private TaskBrowserExt(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Data Access

        private void Fetch()
        {
            LoadProperty(FilterProperty, TaskFilterExt.Get());
            LoadProperty(CollectionProperty, TaskLinkCollection.GetEmpty());
            MarkOld();
        }

        #endregion
    }
}
