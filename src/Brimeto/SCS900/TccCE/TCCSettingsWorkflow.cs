/*
 * Presents the TCC settings as a panel workflow built from one settings task, which the
 * constructor registers as both the first and the last task, under the TCC settings menu title.
 */
using Brimeto.SCS900.Driver.GPS;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Common;
using Brimeto.SCS900.Framework;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TCC2.Api;
using Brimeto.SCS900.Testing.API;

namespace Brimeto.SCS900.TccCE
{
    public class TCCSettingsWorkflow : GPSBasePanelWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Menu_TCCSettings;
            }
        }

        public TCCSettingsWorkflow(IWorkflowArgs args)
            : base(args)
		{
            TccSettingsTask settings = new TccSettingsTask(Args);

            AddInitialTask(settings);

            SetFinalTask(settings);
        }
    }
}
