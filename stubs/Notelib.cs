// Stand-in for the host's Notelib library: display strings, a manual-reset event, extents, settings base.
using System.Globalization;
using System.Threading;

namespace Brimeto.Notelib
{
    /// <summary>A display string; ToString gives its text.</summary>
    public class NLSmartString
    {
        private readonly string text;

        public NLSmartString(string text)
        {
            this.text = text ?? string.Empty;
        }

        public static readonly NLSmartString Empty = new NLSmartString(string.Empty);

        public static NLSmartString FromFixedText(string text)
        {
            return new NLSmartString(text);
        }

        public static NLSmartString From(int value)
        {
            return new NLSmartString(value.ToString(CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class NLManualResetEvent
    {
        private readonly ManualResetEvent handle;

        public NLManualResetEvent(bool initialState)
        {
            handle = new ManualResetEvent(initialState);
        }

        public bool Set() { return handle.Set(); }

        public bool Reset() { return handle.Reset(); }

        public bool WaitOne() { return handle.WaitOne(); }
    }

    public class NLExtents
    {
    }
}

namespace Brimeto.Notelib.Utils
{
    public abstract class NLSettings
    {
        public abstract string FilePath { get; }
    }
}
