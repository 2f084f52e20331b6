/*
 * Lazily creates the ISO-8859-1 encoding and caches it for every caller, using a double-checked
 * lock so that it is fetched only once.
 */
using System;
using System.Text;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public static class EncodingHelper
    {
        [NonSerialized]
        private static readonly object syncRoot = new Object() ;

        private static Encoding isoEncoding ;

        public static Encoding IsoEncoding
        {
            get
            {
                if (isoEncoding == null)
                {
                    lock (syncRoot)
                    {
                        if (isoEncoding == null)
                        {
                            var encoding = Encoding.GetEncoding( "iso-8859-1" ) ;
                            // The barrier keeps the fully created encoding from being published to
                            // threads that read the field without taking the lock until its
                            // creation is complete.
                            System.Threading.Thread.MemoryBarrier() ;
                            isoEncoding = encoding ;
                        }
                    }
                }

                return isoEncoding ;
            }
        }
    }
}
