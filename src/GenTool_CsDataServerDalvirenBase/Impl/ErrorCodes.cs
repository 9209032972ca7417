namespace GenTool_CsDataServerDalvirenBase.Impl
{
  /// <summary>
  /// Error codes of the data server exceptions. Every code is distinct from the codes of
  /// <see cref="ServerError"/>, and fits in the low word of an HRESULT.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible( false )]
  public enum DataServerExceptionHResultBase : ulong
  {
    Generic = 0x0200,
    MetaClass = 0x0201,
  }

  /// <summary>
  /// Error codes of the failures of a server operation.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible( false )]
  public enum ServerError : ulong
  {
    CurrentOperationAborted = 0x0300,
    XmlValidation = 0x0301,
  }

  [System.Runtime.InteropServices.ComVisible( false )]
  internal static class Hresult
  {
    private const uint SeverityError = 0x80000000;
    private const uint FacilityItf = 0x00040000;

    /// <summary>
    /// Returns the failure HRESULT of the interface facility whose low word is the code, e.g. code
    /// 0x0201 gives 0x80040201.
    /// </summary>
    internal static int Create( ulong code )
    {
      return unchecked( (int)(SeverityError | FacilityItf | (uint)(code & 0xFFFF)) );
    }
  }
}
