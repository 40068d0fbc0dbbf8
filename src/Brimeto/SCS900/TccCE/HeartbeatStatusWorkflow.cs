using System;




using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;


namespace Brimeto.SCS900.TccCE
{
    public class HeartbeatStatusWorkflow : SingleTaskWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Task_Heartbeat; }
        }

        /// <summary>
        /// Ignore the right function key
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Again ignored. </param>
        protected override void OnRightfunctionKey(Object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Initialize workflow 
        /// </summary>
        /// <param name="args"></param>
        public HeartbeatStatusWorkflow(IWorkflowArgs args) : base(args, new HeartbeatStatusTask(args))
        {
        }
    }
}
