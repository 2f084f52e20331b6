/*
 * Serializable POP3 error type built on ApplicationException, with the usual message,
 * inner-exception and deserialization constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace   TELTANOR.ExchangeConnector.BusinessLogic
{
    [Serializable]
    public class Pop3Exception : ApplicationException {
        #region Fields (1) 

        private int _count;

        #endregion Fields 

        #region Constructors (4) 

        public Pop3Exception() {
        }

        public Pop3Exception(string message) : base(message) {
        }

        public Pop3Exception(string message, Exception innerException) : base(message, innerException) {
        }

        protected Pop3Exception(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// A number carried with the exception that only code in the same assembly can set or read;
        /// no constructor assigns it, so it stays 0 unless set.
        /// </summary>
        internal int Count {
            get { return _count; }
            set { _count = value; }
        }

        #endregion Properties 
    }
}
