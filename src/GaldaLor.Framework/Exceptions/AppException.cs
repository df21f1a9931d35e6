using System;
using GaldaLor.Framework.Exceptions.Types;

namespace GaldaLor.Framework.Exceptions
{
    /// <summary>
    /// An application error tagged with its kind.
    /// </summary>
    public class AppException : Exception
    {
        public ExceptionTypes ExceptionType { get; private set; }

        public AppException(ExceptionTypes type, string message) : base(message)
        {
            ExceptionType = type;
        }
    }
}
