using System;
using System.Runtime.Serialization;
using GenTool_CsDataServerDalvirenBase.Impl;

namespace Meta.Impl
{
    [Serializable]
#if NET35
#else
    [System.Runtime.InteropServices.ComVisible(false)]
#endif
    public class MetaClassException : GenTool_CsDataServerDalvirenBase.Impl.DataServerException
    {
        public MetaClassException()
            : base()
        {
        }

        public MetaClassException(string message)
            : base(message)
        {
        }

        public MetaClassException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        protected MetaClassException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override ulong ErrorCode
        {
            get { return (ulong)DataServerExceptionHResultBase.MetaClass; }
        }
    }
}
