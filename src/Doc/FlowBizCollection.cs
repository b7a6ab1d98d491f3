/*
 * Keeps a list of business flows under a parent document and reports each change to the document
 * service. Inserts are passed on through FlowInserted, and removals trigger BizDocReCalc with a
 * flag saying whether the removed flow was a debt flow. Row numbers for new flows come from the
 * parent document. RemoveFlowCompletely raises a flag for the length of one Remove call, which
 * switches the CompletelyRemoveChild mode read by the base class.
 */
namespace VELVITO.Library.Doc
{
    using AvalancheX;
    using AvalancheX.Services;
    using System;
    using System.Runtime.Serialization;
    using BRATEREX.Library.Properties;

    [Serializable]
    public abstract class FlowBizCollection<T, C> : FlowCollection<T, C>
        where T : FlowBizCollection<T, C>
        where C : FlowBiz<C>
    {
        [NonSerialized]
        private bool _completelyRemoveChild;

        protected override bool CompletelyRemoveChild
        {
            get { return _completelyRemoveChild; }
        }

        public IDocBiz Parent
        {
            get { return base.Parent as IDocBiz; }
        }

        public override int GetNewRowNumber()
        {
            return Parent.GetNewRowNumber();
        }

        protected override void InsertItem(int index, C item)
        {
            base.InsertItem(index, item);
            IDocBiz parent = this.Parent;
            if (this.Parent != null)
            {
                ServiceProvider.GetService<IDocBizService>().FlowInserted(parent, item);
            }

        }

        protected override void RemoveItem(int index)
        {
            // The object type must be read before base.RemoveItem, because after removal the index
            // no longer refers to the removed flow.
            bool isDebtFlow = this[index].IDObjectType == (int)FlowObjectType.FlowForDebt;
            base.RemoveItem(index);
            IDocBiz parent = this.Parent;
            if (this.Parent != null)
            {
                ServiceProvider.GetService<IDocBizService>().BizDocReCalc(parent, isDebtFlow, false, false);
            }

        }

        protected internal void RemoveFlowCompletely(C flow)
        {
            try
            {
                // The finally block resets the flag even if Remove throws, so later ordinary
                // removals never run in the complete-removal mode.
                _completelyRemoveChild = true;
                this.Remove(flow);
            }
            finally
            {
                _completelyRemoveChild = false;
            }
        }

        protected FlowBizCollection() { }

        protected FlowBizCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
