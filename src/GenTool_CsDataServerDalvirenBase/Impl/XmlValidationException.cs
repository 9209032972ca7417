/*
 * Exception carrying the XML validation messages, reported under the XmlValidation error code.
 */
using System;
using System.Collections.Generic;

namespace GenTool_CsDataServerDalvirenBase.Impl
{
  [Serializable]
  [System.Runtime.InteropServices.ComVisible( false )]
  public class XmlValidationException : DataServerException
  {
    private List<string> mValidationErrors;

    public XmlValidationException()
    {
      mValidationErrors = new List<string>();
    }

    /// <summary>
    /// The list is stored, not copied, so the caller's later changes show in ValidationErrors, and
    /// a null list makes ValidationErrors throw.
    /// </summary>
    public XmlValidationException(List<string> validationErrors)
    {
      mValidationErrors = validationErrors;
    }

    /// <summary>
    /// Each call wraps the stored list read-only, so callers cannot add or remove messages.
    /// </summary>
    public IList<string> ValidationErrors
    {
      get { return mValidationErrors.AsReadOnly(); }
    }

    public override ulong ErrorCode
    {
      get { return (ulong)ServerError.XmlValidation; }
    }
  }
}
