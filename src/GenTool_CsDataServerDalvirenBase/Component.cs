using System.Diagnostics;

namespace GenTool_CsDataServerDalvirenBase
{
  /// <summary>
  /// The part of the program that reports an error; its value is the id of the traced event.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible( false )]
  internal enum ErrorSource
  {
    CSAPI = 1,
  }

  /// <summary>
  /// The trace source of this component. Errors that are caught and not passed on, such as those
  /// of event handlers, are reported to its listeners.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible( false )]
  internal static class Component
  {
    internal static readonly TraceSource Tracer = new TraceSource( "GenTool_CsDataServerDalvirenBase", SourceLevels.Warning );
  }
}
