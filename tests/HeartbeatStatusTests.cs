/*
 * Runs HeartbeatStatusWorkflow in a TestHost seeded with host.ini lines and a typed input script,
 * then checks the printed panel and the saved ini. The heartbeat line sets the status the panel
 * shows, and without it the panel reports no support; heartbeat_enabled is where the check box is
 * saved, and calibrated decides the no-calibration notice. Input lines such as "1 1" set a
 * numbered panel row, while yes, no and ok answer the question or press the button.
 */
using System;
using Brimeto.SCS900.TccCE;
using Xunit;

public class HeartbeatStatusTests
{
    [Fact]
    public void TheCheckBoxEnablesReportingAfterYes()
    {
        using (TestHost host = new TestHost("heartbeat=Disabled", "calibrated=true"))
        {
            // Ticking row 1 while the service is disabled asks for confirmation; after yes, both
            // the status and heartbeat_enabled are written, and row 3 shows the new status.
            string output = host.Run(args => new HeartbeatStatusWorkflow(args), "1 1\nyes\nok\n");

            Assert.Contains("question: Query_ConfirmEnableHBService", output);
            Assert.Contains("[x] 1 Option_EnableStatusReporting", output);
            Assert.Contains("[3] Status_HBEnabled", output);
            Assert.Contains("heartbeat=Enabled", host.Ini);
            Assert.Contains("heartbeat_enabled=true", host.Ini);
        }
    }

    [Theory]
    [InlineData("Disabled", "1 1\nno\nok\n")]
    [InlineData("Enabled", "1 1\nok\n")]
    public void NoKeepsReportingDisabledAndTheCheckBoxDisablesIt(string status, string input)
    {
        using (TestHost host = new TestHost("heartbeat=" + status, "calibrated=true"))
        {
            string output = host.Run(args => new HeartbeatStatusWorkflow(args), input);

            // Both cases must end with the box unticked, a disabled status and only a Close
            // button: declining the question leaves reporting off, and unticking an enabled
            // service turns it off without asking. Carriage returns are dropped so the tail
            // compares the same with either newline style.
            Assert.EndsWith("[ ] 1 Option_EnableStatusReporting\n  [3] Status_HBDisabled\n  buttons: ok (Btn_Close)\n>: ok\nended: finished\n", output.Replace("\r", ""));
            Assert.Contains("heartbeat=Disabled", host.Ini);
        }
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(2, true)]
    public void TheFailureLineShowsOnlyAfterMoreThanOneFailedAttempt(int failures, bool shown)
    {
        using (TestHost host = new TestHost("heartbeat=Enabled", "calibrated=true", "heartbeat_failures=" + failures,
            "heartbeat_last_error=Server down", "heartbeat_last_attempt=2026-11-30 08:05"))
        {
            string output = host.Run(args => new HeartbeatStatusWorkflow(args), "ok\n");

            // One failed attempt does not show the failure line; two show it with the last error
            // and the time of the last attempt.
            Assert.Equal(shown, output.Contains("Status_HBSyncFailureFormat(Status_HBEnabled, Server down, Value_DateTimeSeparatedFormat(11/30/2026, 08:05 AM))"));
        }
    }

    [Fact]
    public void TheLastSuccessOfTodayShowsAsToday()
    {
        string today = DateTime.Now.ToString("yyyy-MM-dd") + " 14:30";
        using (TestHost host = new TestHost("heartbeat=Enabled", "calibrated=true", "heartbeat_last_success=" + today))
        {
            string output = host.Run(args => new HeartbeatStatusWorkflow(args), "ok\n");

            // A success stamped with today's date shows Value_Today in place of the date, and
            // 14:30 prints as 02:30 PM.
            Assert.Contains("Status_HBLastSuccessFormat(Status_HBEnabled, Value_DateTimeSeparatedFormat(Value_Today, 02:30 PM))", output);
        }
    }

    [Theory]
    [InlineData("calibrated=false", "Status_HBNoPosSinceNoCalib")]
    [InlineData("calibrated=true", null)]
    public void TheNoCalibrationNoticeShowsOnlyWithoutCalibration(string calibration, string notice)
    {
        using (TestHost host = new TestHost("heartbeat=Disabled", calibration))
        {
            string output = host.Run(args => new HeartbeatStatusWorkflow(args), "ok\n");

            // Row 4 carries the notice only when calibrated is false.
            Assert.Equal(notice != null, output.Contains("[4] Status_HBNoPosSinceNoCalib"));
        }
    }

    [Fact]
    public void WithoutAHeartbeatClientReportingIsNotSupported()
    {
        using (TestHost host = new TestHost("calibrated=true"))
        {
            string output = host.Run(args => new HeartbeatStatusWorkflow(args), "ok\n");

            Assert.Contains("[2] Status_HBNotSupported", output);
            Assert.DoesNotContain("Option_EnableStatusReporting", output);
        }
    }
}
