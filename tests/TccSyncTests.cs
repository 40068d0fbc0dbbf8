/*
 * Drives TCCWorkflow through TestHost.Tcc(), whose project has sites North and South, with work
 * orders, design Road A and notes.txt under North, and whose server is a folder reached through
 * host.Server. A sync copies data under Rover1 on the server, while archived deleted data goes
 * under Rover1Projects. Many tests run the workflow twice: the first run only prints the lists,
 * and Number reads an item's number from that output to type into the second run's script. Items
 * and Number parse the printed panel lines, and ConflictWorkflow lets the conflict task run on its
 * own.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Host;
using Brimeto.SCS900.TccCE;
using Xunit;

public class TccSyncTests
{
    [Fact]
    public void ASiteSyncUploadsTheSiteToTheServerFolder()
    {
        using (TestHost host = TestHost.Tcc())
        {
            string output = host.Run(args => new TCCWorkflow(args), "ok\n");

            Assert.Contains("info: Msg_SynchonizationCompleted", output);
            Assert.Contains("ended: finished", output);
            // The whole North site is uploaded: loose files, designs and work orders.
            Assert.Equal("site notes", File.ReadAllText(host.Server("Rover1/North/notes.txt")));
            Assert.Equal("alignment", File.ReadAllText(host.Server("Rover1/North/Designs/Road A/road.aln")));
            Assert.True(File.Exists(host.Server("Rover1/North/Work Orders/WO2/WO2")));
        }
    }

    [Fact]
    public void TheSiteListMergesLocalAndServerNamesWithoutDuplicates()
    {
        using (TestHost host = TestHost.Tcc())
        {
            // "north" differs from the local North only in case and is listed once; East exists
            // only on the server. The star marks the selected site.
            Directory.CreateDirectory(host.Server("Rover1/north"));
            Directory.CreateDirectory(host.Server("Rover1/East"));

            string output = host.Run(args => new TCCWorkflow(args), "cancel\n");

            Assert.Equal(new[] { "East", "North", "South" }, Items(output, "Lbl_Site").OrderBy(s => s));
            Assert.Contains("*" + Number(output, "North") + " North", output);
        }
    }

    [Fact]
    public void ChoosingAnotherSiteListsItsWorkOrdersAndDesigns()
    {
        using (TestHost host = TestHost.Tcc())
        {
            // South gets a work order of its own, and its design Pad already comes with
            // TestHost.Tcc().
            host.Write("Data/Project/South/Work Orders/S1/S1", "point Q1\n");

            string listed = host.Run(args => new TCCWorkflow(args), "cancel\n");

            // Row 2 picks South; "1 2" and then "1 3" switch the sync kind to work orders and then
            // to designs so that each list prints, and Items reads the last one printed for its
            // label.
            string output = host.Run(args => new TCCWorkflow(args), "2 " + Number(listed, "South") + "\n1 2\n1 3\ncancel\n");

            Assert.Equal(new[] { "S1" }, Items(output, "Lbl_Workorder"));
            Assert.Equal(new[] { "Pad" }, Items(output, "Lbl_DesignName"));
        }
    }

    [Theory]
    [InlineData("2", "WO2", "Rover1/North/Work Orders/WO2/WO2")]
    [InlineData("3", "Road A", "Rover1/North/Designs/Road A/road.aln")]
    public void AWorkOrderOrDesignSyncUploadsOnlyThatFolder(string kind, string name, string uploaded)
    {
        using (TestHost host = TestHost.Tcc())
        {
            // A second design makes the choice on row 4 a real one, while row 3 picks the work
            // order.
            host.Write("Data/Project/North/Designs/Road B/road.ttm", "surface");
            string listed = host.Run(args => new TCCWorkflow(args), "1 " + kind + "\ncancel\n");

            string output = host.Run(args => new TCCWorkflow(args), "1 " + kind + "\n" + (kind == "2" ? "3 " : "4 ") + Number(listed, name) + "\nok\n");

            Assert.Contains("ended: finished", output);
            Assert.True(File.Exists(host.Server(uploaded)));
            Assert.False(File.Exists(host.Server("Rover1/North/notes.txt")));
            // Apart from AllSites.cfg, exactly one file reaches the server.
            Assert.Equal(1, Directory.GetFiles(host.Server("Rover1"), "*", SearchOption.AllDirectories).Count(f => !f.EndsWith("AllSites.cfg")));
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheDeletedDataReviewArchivesCheckedWorkOrdersAndKeepsUncheckedOnes(bool archive)
    {
        using (TestHost host = TestHost.Tcc())
        {
            string wo3 = Path.Combine(host.Project, "North", "Work Orders", "WO3");
            host.Write("Data/Project/North/Work Orders/WO3/WO3", "point Q3\n");
            // The sync record lists WO3, so after the sync the review offers it as deleted; it
            // starts checked, and "4 1" unchecks it.
            host.Write("Data/Project/TccSyncRecord.txt", wo3 + "\n");
            string listed = host.Run(args => new TCCWorkflow(args), "1 2\ncancel\n");

            string output = host.Run(args => new TCCWorkflow(args), "1 2\n3 " + Number(listed, "WO3") + "\nok\n" + (archive ? "" : "4 1\n") + "ok\n");

            Assert.Contains("Lbl_WODeleted", output);
            Assert.Contains("ended: finished", output);
            // A checked work order leaves the project and is copied under Rover1Projects, while an
            // unchecked one stays in the project.
            Assert.Equal(!archive, Directory.Exists(wo3));
            Assert.Equal(archive, Directory.Exists(host.Server("Rover1Projects/North/WO3")));
        }
    }

    [Theory]
    [InlineData("ok\n4 1\nok\ncancel\nok\nok\n", "WO3", "WO1")]
    [InlineData("ok\nok\ncancel\n4 2\nok\n", "WO1", "WO3")]
    public void ValidatingTheReviewAgainAfterTheCloseQuestionIsCancelledArchivesWhatIsCheckedThen(string input, string kept, string archived)
    {
        using (TestHost host = TestHost.Tcc())
        {
            string workOrders = Path.Combine(host.Project, "North", "Work Orders");
            host.Write("Data/Project/North/Work Orders/WO3/WO3", "point Q3\n");
            host.Write("Data/Project/TccSyncRecord.txt", Path.Combine(workOrders, "WO3") + "\n" + Path.Combine(workOrders, "WO1") + "\n");

            // In the first script, row 4 item 1 is unchecked before the first validation; in the
            // second, item 2 is unchecked only after the close question is cancelled. Either way,
            // what is archived follows the checks at the final validation.
            string output = host.Run(args => new TCCWorkflow(args), input);

            Assert.Contains("ended: finished", output);
            Assert.True(Directory.Exists(Path.Combine(workOrders, kept)));
            Assert.False(Directory.Exists(Path.Combine(workOrders, archived)));
            Assert.True(File.Exists(host.Server("Rover1Projects/North/" + archived + "/" + archived)));
        }
    }

    [Fact]
    public void ADeletedFileIsArchivedWhenTheTempArchiveFolderIsLeftFromAnEarlierRun()
    {
        using (TestHost host = TestHost.Tcc())
        {
            host.Write("Data/Project/TccSyncRecord.txt", Path.Combine(host.Project, "North", "notes.txt") + "\n");
            // A folder named like the site already sits in the temp folder, as an earlier run
            // could leave it.
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "North"));

            string output = host.Run(args => new TCCWorkflow(args), "ok\nok\n");

            Assert.Contains("Lbl_FileDeleted", output);
            Assert.Equal("site notes", File.ReadAllText(host.Server("Rover1Projects/North/notes.txt")));
            Assert.False(File.Exists(Path.Combine(host.Project, "North", "notes.txt")));
        }
    }

    [Fact]
    public void AWorkOrderSyncWithNoWorkOrderToChooseIsRefused()
    {
        using (TestHost host = TestHost.Tcc())
        {
            string listed = host.Run(args => new TCCWorkflow(args), "cancel\n");

            // South has no work order, so pressing ok on a work order sync must show an error
            // naming the field, not an exception, and the workflow ends cancelled.
            string output = host.Run(args => new TCCWorkflow(args), "2 " + Number(listed, "South") + "\n1 2\nok\ncancel\n");

            Assert.Contains("error: Lbl_Workorder", output);
            Assert.DoesNotContain("exception", output);
            Assert.Contains("ended: cancelled", output);
        }
    }

    [Fact]
    public void TheConflictPanelRecordsEachFilesChoice()
    {
        using (TestHost host = TestHost.Tcc())
        {
            // HostSettings is loaded and the archiver built outside host.Run; CurrentTcc is
            // static, and the asserts read the panel's choices back from its Conflicts.
            HostSettings.Load(host.Folder);
            TccSyncTask.CurrentTcc = new TccArchiver(new HostApplication(), null);
            TCCConflict first = Conflict(host, "a.ctb"), second = Conflict(host, "b.txt");
            TccSyncTask.CurrentTcc.Conflicts.Add(first, true);
            TccSyncTask.CurrentTcc.Conflicts.Add(second, true);

            // Both files start true, which prints as Download; "7 2" picks Upload on row 7, and
            // the asserts show this is the second file's choice, which turns it false.
            string output = host.Run(args => new ConflictWorkflow(args), "7 2\nok\n");

            Assert.Contains("(o) 1 Lbl_Download  ( ) 2 Lbl_Upload", output);
            Assert.True(TccSyncTask.CurrentTcc.Conflicts[first]);
            Assert.False(TccSyncTask.CurrentTcc.Conflicts[second]);
        }
    }

    [Fact]
    public void AFailedLogonShowsItsErrorAndListsNoSite()
    {
        using (TestHost host = TestHost.Tcc("NOPE"))
        {
            string output = host.Run(args => new TCCWorkflow(args), "cancel\n");

            Assert.Contains("error: Info_CouldNotLogOnToTCC", output);
            Assert.Empty(Items(output, "Lbl_Site"));
            // A failed logon also creates nothing under Rover1 on the server.
            Assert.False(Directory.Exists(host.Server("Rover1")));
        }
    }

    [Fact]
    public void AnUnreachableServerEndsTheWorkflowAtTheInternetCheck()
    {
        using (TestHost host = TestHost.Tcc())
        {
            // With the server folder removed, the workflow fails at the internet check before any
            // task panel prints.
            Directory.Delete(Path.Combine(host.Folder, "server"), true);

            string output = host.Run(args => new TCCWorkflow(args), "ok\n");

            Assert.Contains("error: Err_FailedToConnectToInternet", output);
            Assert.Contains("ended: failed", output);
            Assert.DoesNotContain("task:", output);
        }
    }

    private static TCCConflict Conflict(TestHost host, string name)
    {
        FileInfo file = new FileInfo(host.Write("Data/Project/North/" + name, name));
        return new TCCConflict(DateTime.UtcNow, DateTime.UtcNow, "Rover1/North/" + name, file);
    }

    /// <summary>The items of the last printed list labelled <paramref name="label"/>.</summary>
    private static string[] Items(string output, string label)
    {
        // A list prints as "[n] label: *1 North  2 South", with a star on the selection; the last
        // such line is taken, and splitting on each optional star and number gives North and South
        // once the empty first piece is dropped. With no such line, an empty array comes back.
        Match line = Regex.Matches(output, @"\] " + label + ": (.*)").Cast<Match>().LastOrDefault();
        if (line == null)
            return new string[0];
        return Regex.Split(line.Groups[1].Value.Trim(), @"\s*\*?\d+ ").Where(s => s.Length > 0).ToArray();
    }

    /// <summary>The item number of <paramref name="name"/> in a printed list.</summary>
    private static string Number(string output, string name)
    {
        // The name must be followed by two spaces or the line end, so only whole items match, and
        // a starred number still gives its digits; a name that was not printed gives an empty
        // string.
        return Regex.Match(output, @"(\d+) " + Regex.Escape(name) + @"(\s\s|\r?\n)").Groups[1].Value;
    }

    /// <summary>
    /// Makes ConflictResolutionTask the only task of a workflow, so host.Run can show it alone.
    /// </summary>
    private class ConflictWorkflow : SingleTaskWorkflow
    {
        public ConflictWorkflow(IWorkflowArgs args) : base(args, new ConflictResolutionTask(args))
        {
        }
    }
}
