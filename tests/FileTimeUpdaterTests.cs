/*
 * Checks FileTimeUpdater.SetFileTimes on a fresh temp file and on a path that does not exist; the
 * attribute below applies to the whole assembly, so every test class here runs one at a time.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FileTimeUpdaterTests
{
    [Fact]
    public void SetFileTimesSetsTheWriteTime()
    {
        string path = Path.GetTempFileName();
        DateTime written = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);

        Assert.True(FileTimeUpdater.SetFileTimes(path, written.AddDays(-1), written, written));

        Assert.Equal(written, File.GetLastWriteTimeUtc(path));
        File.Delete(path);
    }

    [Fact]
    public void SetFileTimesRefusesAMissingFile()
    {
        Assert.False(FileTimeUpdater.SetFileTimes(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), DateTime.Now, DateTime.Now, DateTime.Now));
    }
}
