using System.Diagnostics;

namespace Drarotro.Xer
{
  /// <summary>
  /// Byte-level line ending for XER output, written as raw bytes so the carriage return and line
  /// feed never depend on the text encoding.
  /// </summary>
  internal static class XerOutput
  {
    /// <summary>
    /// The DOS end of line characters; carriage return and new line ("\r\n"). In an F# string literal this would be "\r\n" or @"\r\n".
    /// No-one else should use these
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly byte[] CrLf;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int InitializationState;

    static XerOutput()
    {
      // Two bytes: 13 is carriage return, 10 is line feed.
      XerOutput.CrLf = new byte[]
      {
        13,
        10
      };
    }
  }
}
