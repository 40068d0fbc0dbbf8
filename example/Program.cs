// The host's part: loads the data folder's settings, creates the workflow its argument names
// with the host's args, and runs it, reading the user's actions from standard input.
using System;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Host;
using Brimeto.SCS900.TccCE;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length != 2 || (args[1] != "tcc" && args[1] != "settings" && args[1] != "heartbeat"))
        {
            Console.Error.WriteLine("usage: Example.exe <data folder> tcc|settings|heartbeat");
            return 2;
        }
        HostSettings.Load(args[0]);
        BaseWorkflowArgs workflowArgs = new BaseWorkflowArgs();
        PanelWorkflow workflow = args[1] == "tcc" ? new TCCWorkflow(workflowArgs)
            : args[1] == "settings" ? new TCCSettingsWorkflow(workflowArgs)
            : (PanelWorkflow)new HeartbeatStatusWorkflow(workflowArgs);
        return new WorkflowRunner(new HostApplication(), Console.In, Console.Out).Run(workflow) ? 0 : 1;
    }
}
