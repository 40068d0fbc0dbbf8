/*
 * Sets the creation, last-access and last-write times of an existing file through kernel32 calls.
 * SetFileTimes validates the name and converts each DateTime to a FILETIME count. It then opens
 * the file for generic write through OpenFileHandle, a thin cast wrapper over CreateFile, calls
 * SetFileTime on that handle and closes it. The enums hold Win32 flag and disposition values so
 * they can be cast straight to the uint parameters of CreateFile.
 */
using System;
using System.Runtime.InteropServices;

internal class FileTimeUpdater
{
    /// <summary>
    /// Matches INVALID_HANDLE_VALUE, which CreateFile returns when it cannot open the file.
    /// </summary>
    public const int InvalidHandle = -1;

    [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    internal static extern int CreateFile(string fileName, uint desiredAccess, uint shareMode, int securityAttributes, uint creationDisposition, uint flagsAndAttributes, int templateFile);

    [DllImport("kernel32.dll", EntryPoint="SetFileTime", SetLastError=true)]
    internal static extern bool SetFileTime(IntPtr handle, byte[] creationTime, byte[] lastAccessTime, byte[] lastWriteTime);

    [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
    public static extern bool CloseHandle(IntPtr handle);

    [CLSCompliant(false), Flags]
    public enum FileAccessFlags : uint
    {
        /// <summary>
        /// The generic access rights sit in the top four bits of the access mask; for example,
        /// GenericWrite is bit 30.
        /// </summary>
        GenericRead = 2147483648U,
        GenericWrite = 1073741824U,
        GenericExecute = 536870912U,
        GenericAll = 268435456U,
    }

    /// <summary>
    /// Values are implicitly 0 to 4, so ShareRead, ShareWrite and ShareReadWrite line up with the
    /// Win32 read and write share bits, and ShareDelete (4) grants delete sharing alone.
    /// </summary>
    public enum FileShareMode
    {
        Exclusive,
        ShareRead,
        ShareWrite,
        ShareReadWrite,
        ShareDelete
    }

    public enum CreationDisposition
    {
        CreateNew = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5,
        CreateOrTruncate = 6
    }

    [CLSCompliant(false)]
    public static IntPtr OpenFileHandle(string fileName, FileAccessFlags access, FileShareMode share, CreationDisposition disposition, int flags)
    {
        // Passing 0 for security attributes and template file means default security and no
        // template.
        IntPtr handle = new IntPtr(CreateFile(fileName, (uint)access, (uint)share, 0, (uint)disposition, (uint)flags, 0));
        return handle;
    }

    public static bool SetFileTimes(string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
    {
        // Rejects null, names over 260 characters and blank names such as "   ", which trims to
        // length 0, before any native call is made.
        if (fileName == null || fileName.Length > 260 || fileName.Trim().Length == 0)
        {
            return false;
        }

        // ToFileTime turns local time into UTC 100-nanosecond ticks since 1601; dates before that
        // throw ArgumentOutOfRangeException instead of returning false.
        Int64Parts creation = new Int64Parts(creationTime.ToFileTime());
        Int64Parts lastAccess = new Int64Parts(lastAccessTime.ToFileTime());
        Int64Parts lastWrite = new Int64Parts(lastWriteTime.ToFileTime());
        // OpenExisting makes the open fail rather than create a missing file.
        IntPtr handle = OpenFileHandle(fileName, FileAccessFlags.GenericWrite, FileShareMode.ShareWrite, CreationDisposition.OpenExisting, 0);
        if (handle.ToInt32() == InvalidHandle || handle == IntPtr.Zero)
        {
            Marshal.GetLastWin32Error();
            return false;
        }

        bool result = SetFileTime(handle, creation, lastAccess, lastWrite);
        // The handle is closed whatever SetFileTime returned, and only SetFileTime's result
        // reaches the caller.
        CloseHandle(handle);
        return result;
    }
}
