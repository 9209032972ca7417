/*
 * Base exception for the data server. Every constructor sets HResult from ErrorCode. ErrorCode is
 * virtual, and a virtual call made in a base constructor runs the most-derived override, so a
 * subclass that overrides ErrorCode gets its own code in HResult.
 */
using System;
using System.Runtime.InteropServices;

namespace GenTool_CsDataServerDalvirenBase.Impl
{
    [Serializable, ComVisible(false)]
    public class DataServerException : System.Exception
    {
		#region Constructors

		public DataServerException()
            : base()
        {
			HResult = Hresult.Create(ErrorCode);
        }

		public DataServerException(string message)
            : base(message)
        {
			HResult = Hresult.Create(ErrorCode);
        }

		public DataServerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
			HResult = Hresult.Create(ErrorCode);
        }

		public DataServerException(string message, System.Exception innerException)
            : base(message, innerException)
        {
			HResult = Hresult.Create(ErrorCode);
        }

		#endregion

		/// <summary>
		/// Returns the generic code. Overrides return a more specific value, which the base
		/// constructors above pick up when they set HResult.
		/// </summary>
		public virtual ulong ErrorCode
		{
            get {
                return (ulong)DataServerExceptionHResultBase.Generic;
			}
		}
    }
}
