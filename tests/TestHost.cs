using System;
using System.IO;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Host;

/// <summary>A data folder with its host.ini, and a workflow run over it as the example runs one.</summary>
internal sealed class TestHost : IDisposable
{
    public TestHost(params string[] iniLines)
    {
        Folder = Path.Combine(Path.GetTempPath(), "tcc-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Project);
        File.WriteAllLines(Path.Combine(Folder, "host.ini"), iniLines);
    }

    public string Folder { get; private set; }

    public string Project { get { return Path.Combine(Folder, "Data", "Project"); } }

    public string Ini { get { return File.ReadAllText(Path.Combine(Folder, "host.ini")); } }

    /// <summary>Writes a file below the data folder, making its folders.</summary>
    public string Write(string relativePath, string text)
    {
        string path = Path.Combine(Folder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    public string Run(Func<IWorkflowArgs, PanelWorkflow> create, string input)
    {
        HostSettings.Load(Folder);
        StringWriter output = new StringWriter();
        new WorkflowRunner(new HostApplication(), new StringReader(input), output).Run(create(new BaseWorkflowArgs()));
        return output.ToString();
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }

    /// <summary>A host for the TCC workflow: site North (work orders WO1 open, WO2; designs) and site South,
    /// the TCC server folder &lt;data&gt;/server with organization ACME and file space Main, the issue server &lt;data&gt;/issues.</summary>
    public static TestHost Tcc(string organization = "ACME")
    {
        TestHost host = new TestHost();
        File.WriteAllLines(Path.Combine(host.Folder, "host.ini"), new[]
        {
            "organization=" + organization, "password=secret", "device_name=Rover1", "file_space=Main",
            "tcc_server=" + Path.Combine(host.Folder, "server"), "issue_server=" + Path.Combine(host.Folder, "issues"),
            "site=North", "work_order=WO1",
        });
        Directory.CreateDirectory(Path.Combine(host.Folder, "server", "ACME", "Main"));
        Directory.CreateDirectory(Path.Combine(host.Folder, "issues"));
        host.Write("Data/Project/North/notes.txt", "site notes");
        host.Write("Data/Project/North/Designs/Road A/road.aln", "alignment");
        host.Write("Data/Project/North/Work Orders/WO1/WO1", "point P1\nissue Crack at P1 | crack.jpg\nissue Kerb missing\n");
        host.Write("Data/Project/North/Work Orders/WO1/Media/crack.jpg", "photo");
        host.Write("Data/Project/North/Work Orders/WO2/WO2", "point P7\nissue Pothole at P7\n");
        host.Write("Data/Project/South/Designs/Pad/pad.dxf", "pad");
        return host;
    }

    /// <summary>The server's copy of a file-space path of organization ACME, file space Main.</summary>
    public string Server(string path)
    {
        return Path.Combine(Folder, "server", "ACME", "Main", path);
    }
}
