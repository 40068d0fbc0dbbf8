/*
 * Runs TCCSettingsWorkflow against seeded host.ini lines and checks what the settings panel shows
 * and saves. Rows 3 to 6 take the device name, organization, password and workgroup, and row 2
 * shows the device_id; a refused value cancels the run and saves nothing.
 */
using System.IO;
using Brimeto.SCS900.TccCE;
using Xunit;

public class TccSettingsTests
{
    [Fact]
    public void GoodValuesAreSavedAndShownLockedAtTheNextStart()
    {
        using (TestHost host = new TestHost("device_id=DEV-0042"))
        {
            string output = host.Run(args => new TCCSettingsWorkflow(args), "3 Rover1\n4 ACME\n5 secret\n6 Crew A\nok\n");

            Assert.Contains("[2] DEV-0042", output);
            Assert.Contains("ended: finished", output);
            Assert.Contains("organization=ACME", host.Ini);
            Assert.Contains("password=secret", host.Ini);
            Assert.Contains("device_name=Rover1", host.Ini);
            Assert.Contains("workgroup=Crew A", host.Ini);

            // On the second run the device name is locked, so typing "Other" on row 3 leaves
            // device_name unchanged, and the password prints masked.
            output = host.Run(args => new TCCSettingsWorkflow(args), "3 Other\nok\n");
            Assert.Contains("Lbl_DeviceName: Rover1 (locked)", output);
            Assert.Contains("Lbl_Password: ******", output);
            Assert.Contains("device_name=Rover1", host.Ini);
        }
    }

    [Theory]
    [InlineData("", "ACME", "secret", "Msg_DeviceNameCannotBeBlank")]
    [InlineData("Rover1.", "ACME", "secret", "Msg_DeviceNameCannotEndWithPreiod")]
    [InlineData("Rover1", "", "secret", "Msg_OrganizationNameCanotBeBlank")]
    [InlineData("Rover1", "ACME", "", "Msg_PasswordCannotBeBlank")]
    public void ABadValueIsRefusedAndThePanelStays(string device, string organization, string password, string message)
    {
        using (TestHost host = new TestHost("device_id=DEV-0042"))
        {
            string output = host.Run(args => new TCCSettingsWorkflow(args),
                "3 " + device + "\n4 " + organization + "\n5 " + password + "\nok\n");

            // Each case breaks one rule (blank device name, trailing period, blank organization or
            // blank password) while the other values are good.
            Assert.Contains("error: " + message, output);
            Assert.Contains("ended: cancelled", output);
            Assert.DoesNotContain("organization=", host.Ini);
        }
    }

    [Theory]
    [InlineData("Crew B", false)]
    [InlineData("crew a", true)]
    public void TheSyncRecordIsRemovedOnlyWhenTheWorkgroupChanges(string workgroup, bool kept)
    {
        using (TestHost host = new TestHost("device_name=Rover1", "organization=ACME", "password=secret", "workgroup=Crew A"))
        {
            string record = host.Write("Data/Project/TccSyncRecord.txt", "a folder\n");

            // The record is removed for "Crew B" but kept for "crew a", so the comparison with the
            // saved "Crew A" ignores case.
            host.Run(args => new TCCSettingsWorkflow(args), "6 " + workgroup + "\nok\n");

            Assert.Equal(kept, File.Exists(record));
        }
    }
}
