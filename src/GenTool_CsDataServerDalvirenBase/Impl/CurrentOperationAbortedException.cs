/*
 * Exception signalling a requested cancel. Long operations call CheckStateAndThrowException at
 * points where they may stop, and it throws only while the domain's TryToCancelCurrentOperation
 * flag is set. The exception records whether the data was left inconsistent.
 */
using System;

namespace GenTool_CsDataServerDalvirenBase.Impl
{
  [Serializable]
  [System.Runtime.InteropServices.ComVisible( false )]
  public class CurrentOperationAbortedException : DataServerException
  {
    public CurrentOperationAbortedException( bool inconsistentState )
    {
      InconsistentState = inconsistentState;
    }

    public CurrentOperationAbortedException( bool inconsistentState, string message )
      : base( message )
    {
      InconsistentState = inconsistentState;
    }

    public override ulong ErrorCode
    {
      get { return (ulong)ServerError.CurrentOperationAborted; }
    }

    public bool InconsistentState { get; private set; }

    /// <summary>
    /// The flag is not reset here, so every later check keeps throwing until something sets
    /// TryToCancelCurrentOperation back to false.
    /// </summary>
    internal static void CheckStateAndThrowException( IDomain project, bool inconsistentState )
    {
      if (project.TryToCancelCurrentOperation)
      {
        throw new CurrentOperationAbortedException( inconsistentState );
      }
    }

    internal static void CheckStateAndThrowException( IDomain project, bool inconsistentState, string message )
    {
      if (project.TryToCancelCurrentOperation)
      {
        throw new CurrentOperationAbortedException( inconsistentState, message );
      }
    }
  }
}
