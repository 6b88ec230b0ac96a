/*
 * Defines the two serializable exception types the provider raises. WmiProviderException can carry
 * an HRESULT in Exception.HResult and exposes it internally as ErrorCode, and QueryParseException
 * is raised when a WQL query or its where clause cannot be parsed; both keep the usual constructor
 * set, including the protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Wmi
{
    [Serializable()]
    public class WmiProviderException : Exception
    {
        #region Constructors

        public WmiProviderException() { }

        public WmiProviderException(string message) : base(message) { }

        public WmiProviderException(string message, int errorCode)
            : base(message)
        {
            this.HResult = errorCode;
        }

        /// <summary>
        /// Chains to the message-and-code constructor with a null message, so Exception supplies
        /// its default text, and HResult ends up as errorCode.
        /// </summary>
        public WmiProviderException(int errorCode)
                    : this(null, errorCode)
        {
            this.HResult = errorCode;
        }



        public WmiProviderException(string message, Exception innerException) : base(message, innerException) { }

        protected WmiProviderException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Properties

        internal int ErrorCode
        {
            get { return this.HResult; }
        }

        #endregion

    }

    [Serializable()]
    public class QueryParseException : Exception
    {
        #region Constructors

        public QueryParseException() { }

        public QueryParseException(string message) : base(message) { }

        public QueryParseException(string message, Exception innerException) : base(message, innerException) { }

        protected QueryParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }

}
