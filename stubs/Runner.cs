// Stand-in for the host's workflow host: runs a workflow's commands and task panels as text,
// reading the user's actions ("N value", "ok", "cancel", answers) from a TextReader.
using System;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Host
{
    public class WorkflowRunner
    {
        private readonly ConsoleUI ui;

        public WorkflowRunner(IApplication application, TextReader input, TextWriter output)
        {
            ui = new ConsoleUI(application, input, output);
        }

        /// <summary>Runs the workflow to its end; true when it finished through its final task.</summary>
        public bool Run(PanelWorkflow workflow)
        {
            ui.Say("workflow", workflow.WorkflowName);
            WorkflowPanelTask task = workflow.InitialTask;
            task.UI = ui;
            WorkflowCommand initial = workflow.OnCreateInitialCommand(task);
            if (initial != null && !initial.Run())
                return End("failed");

            while (true)
            {
                task.UI = ui;
                ui.Say("task", task.TaskName);
                ui.Panel = new Panel(task);
                if (task.OnCreatePanel(ui.Panel, ui))
                {
                    if (task.PreCommand != null)
                    {
                        task.PreCommand.Run();
                        if (task.PreCommandDone != null)
                            task.PreCommandDone();
                    }
                    task.OnUpdateOpenedTaskPanel();
                    bool accepted = !task.CancelRequested && TakeInput(task);
                    task.OnDestroyPanel();
                    if (!accepted)
                        return End("cancelled");
                }
                else
                {
                    ui.Say("skipped", task.TaskName);
                }

                PanelWorkflow.Link link = workflow.Links.FirstOrDefault(l => l.From == task && l.Condition());
                if (link != null)
                {
                    task = link.To;
                    continue;
                }
                if (!workflow.Finals.Any(l => l.From == task && l.Condition()))
                    return End("no next task");
                WorkflowCommand final = workflow.OnCreateFinalCommand(task);
                return End(final == null || final.Run() ? "finished" : "failed");
            }
        }

        /// <summary>Reads the user's lines until ok is accepted (true) or cancel / the end of input (false).</summary>
        private bool TakeInput(WorkflowPanelTask task)
        {
            ui.PrintPanel();
            while (true)
            {
                string line = ui.ReadLine();
                if (line == null || line == "cancel")
                    return false;
                if (line == "ok")
                {
                    if (Accept(task))
                        return true;
                }
                else if (!ui.Apply(line))
                {
                    ui.Say("not understood", "N value, ok or cancel");
                    continue;
                }
                if (task.CancelRequested)
                    return false;
                if (!ui.PanelShown)
                    ui.PrintPanel();
            }
        }

        private bool Accept(WorkflowPanelTask task)
        {
            NLSmartString error;
            try
            {
                if (!task.OnValidateData(out error))
                {
                    ui.Say("error", error);
                    return false;
                }
                task.OnAction();
            }
            catch (Exception e)
            {
                ui.Report(e);
                return false;
            }
            return task.PostCommand == null || task.PostCommand.Run();
        }

        private bool End(string how)
        {
            ui.Say("ended", how);
            return how == "finished";
        }
    }
}
