using System;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using VELVITO.Library;
using VELVITO.Library.Common;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class TaskBrowser : BusinessBase<TaskBrowser>
    {
        private static readonly IPropertyInfo<TaskFilter> FilterProperty = RegisterProperty<TaskFilter>(p => p.Filter, new PropertyMetadata.TrackStatus(false, false, true));
        public TaskFilter Filter
        {
            get { return ReadProperty<TaskFilter>(FilterProperty); }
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

        public static TaskBrowser Get()
        {

            TaskBrowser browser = new TaskBrowser();
            browser.Fetch();

            return browser;
        }


#if !SILVERLIGHT
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskBrowser"/> type.
        /// </summary>
        private TaskBrowser() : base() 
        { }
#endif

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskBrowser"/> type.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private TaskBrowser(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Data Access

        private void Fetch()
        {
            LoadProperty(FilterProperty, TaskFilter.Get());
            LoadProperty(CollectionProperty, TaskLinkCollection.GetEmpty());
            MarkOld();
        }

        #endregion
    }
}
