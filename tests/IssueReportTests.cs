/*
 * Runs TCCWorkflow on TestHost.Tcc(), whose project has issue lines queued in work orders WO1 and
 * WO2, and checks what reaches the issues folder under host.Folder. Uploaded issues land as "work
 * order: text [photo]" lines in a file named after the site, photos are copied beside it, and the
 * issue lines leave the work order documents. TestHost.Tcc("NOPE") gives a host whose logon fails,
 * so the workflow is cancelled at the panel.
 */
using System.IO;
using Brimeto.SCS900.TccCE;
using Xunit;

public class IssueReportTests
{
    [Fact]
    public void TheSyncUploadsTheOpenWorkOrdersIssuesFirstThenTheOthersOnce()
    {
        using (TestHost host = TestHost.Tcc())
        {
            string output = host.Run(args => new TCCWorkflow(args), "ok\n");

            // WO1's two issues come before WO2's and each is written once; the wait message shows
            // WO2's issue as 1 of 1.
            Assert.Equal(new[] { "WO1: Crack at P1 [crack.jpg]", "WO1: Kerb missing", "WO2: Pothole at P7" },
                File.ReadAllLines(Path.Combine(host.Folder, "issues", "North.txt")));
            Assert.Equal("photo", File.ReadAllText(Path.Combine(host.Folder, "issues", "crack.jpg")));
            Assert.DoesNotContain("issue ", File.ReadAllText(Path.Combine(host.Project, "North", "Work Orders", "WO1", "WO1")));
            Assert.DoesNotContain("issue ", File.ReadAllText(Path.Combine(host.Project, "North", "Work Orders", "WO2", "WO2")));
            Assert.Contains("wait: Wait_UploadingIssuesForWorkOrderFormat(WO2, 1, 1)", output);
            Assert.Contains("issue reports sent: 3", output);
        }
    }

    [Fact]
    public void AFailedLogonUploadsTheIssuesFromThePanelsPreCommand()
    {
        using (TestHost host = TestHost.Tcc("NOPE"))
        {
            host.Run(args => new TCCWorkflow(args), "cancel\n");

            Assert.Equal(3, File.ReadAllLines(Path.Combine(host.Folder, "issues", "North.txt")).Length);
        }
    }

    [Fact]
    public void AWorkOrderWithNothingQueuedIsLeftAlone()
    {
        using (TestHost host = TestHost.Tcc("NOPE"))
        {
            string document = host.Write("Data/Project/North/Work Orders/WO2/WO2", "point P7\n");
            // An old write time shows whether the upload rewrote the document.
            File.SetLastWriteTimeUtc(document, new System.DateTime(2020, 1, 1));

            host.Run(args => new TCCWorkflow(args), "cancel\n");

            Assert.Equal(new System.DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(document));
            Assert.DoesNotContain("WO2", File.ReadAllText(Path.Combine(host.Folder, "issues", "North.txt")));
        }
    }

    [Fact]
    public void AMissingPhotoIsReported()
    {
        using (TestHost host = TestHost.Tcc("NOPE"))
        {
            host.Write("Data/Project/North/Work Orders/WO2/WO2", "issue Pothole | hole.jpg\n");

            string output = host.Run(args => new TCCWorkflow(args), "cancel\n");

            Assert.Contains("error: Err_NoPhotoFound", output);
            // The issue is still uploaded with its photo name even though the photo is missing.
            Assert.Contains("WO2: Pothole [hole.jpg]", File.ReadAllText(Path.Combine(host.Folder, "issues", "North.txt")));
        }
    }

    [Theory]
    [InlineData(false, "error: Err_NoNetworkAvailable")]
    [InlineData(true, "error: Err_UnexpectedWebErrorFormat(")]
    public void AnIssueServerErrorShowsItsMessageAndTheSyncResultStands(bool serverThere, string message)
    {
        using (TestHost host = TestHost.Tcc())
        {
            string issues = Path.Combine(host.Folder, "issues");
            // Directory.Delete without recursion only succeeds on an empty folder. With the folder
            // gone the logon check fails; a directory named like the site's issue file makes
            // writing that file fail instead. In either case the sync's own result and finish
            // still show.
            Directory.Delete(issues);
            if (serverThere)
                Directory.CreateDirectory(Path.Combine(issues, "North.txt"));

            string output = host.Run(args => new TCCWorkflow(args), "ok\n");

            Assert.Contains(message, output);
            Assert.Contains("info: Msg_SynchonizationCompleted", output);
            Assert.Contains("ended: finished", output);
        }
    }
}
