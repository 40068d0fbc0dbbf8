using System;
using System.IO;

namespace Brimeto.SCS900.TccCE
{
  public class TCCConflict
  {
    /// <summary>
    /// Gets the date/time the file on the TCC was last modified.
    /// </summary>
    public DateTime TCCModified { get; private set; }
    /// <summary>
    /// Gets the date/time the file on the TCC was created.
    /// </summary>
    public DateTime TCCCreated { get; private set; }
    /// <summary>
    /// Gets the path where the conflicting file is located on the TCC.
    /// </summary>
    public string TCCPath { get; private set; }
    /// <summary>
    /// Gets the local file where the conflict was detected.
    /// </summary>
    public FileInfo LocalFile { get; private set; }

    public TCCConflict(DateTime modified, DateTime created, string tccPath, FileInfo localFile)
    {
      TCCModified = modified;
      TCCCreated = created;
      TCCPath = tccPath;
      LocalFile = localFile;
    }
  }
}
