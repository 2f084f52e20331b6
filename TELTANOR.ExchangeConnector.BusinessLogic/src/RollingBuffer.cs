/*
 * Keeps the most recent bytes from a stream in a fixed-size array and reports whether either of
 * two UTF-8 terminator sequences appears in it. Each write is appended after Length. When the
 * array would overflow, the oldest bytes are shifted out to the left so that the newest data fits
 * at the end.
 */
using System ;
using System.Text ;
using TELTANOR.Components ;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class RollingBuffer
    {
        private readonly byte[] data ;

        private readonly int originalBufferSize ;

        private readonly byte[] singleLineTerminationSequenceBytes ;

        private readonly byte[] extendedResponseTerminationSequenceBytes ;

        public RollingBuffer( string singleLineTerminationSequence , string extendedResponseTerminationSequence , int bufferSize )
        {
            singleLineTerminationSequenceBytes = Encoding.UTF8.GetBytes( singleLineTerminationSequence ) ;
            extendedResponseTerminationSequenceBytes = Encoding.UTF8.GetBytes( extendedResponseTerminationSequence ) ;
            // The extra room equals the longer terminator. Because a write can never exceed
            // bufferSize, at least that many bytes of earlier data remain in front of each new
            // write, so a terminator split across two writes can still be found. Example:
            // bufferSize 10 with terminators of 2 and 5 bytes gives a 15-byte array.
            var extraBytes = Math.Max( singleLineTerminationSequenceBytes.Length , extendedResponseTerminationSequenceBytes.Length ) ;
            data = new byte[bufferSize + extraBytes] ;
            originalBufferSize = bufferSize ;
        }

        public byte[] Data => data ;

        public int Length { get ; private set ; }

        public bool IsEndOfLine => data.ContainsSequence( singleLineTerminationSequenceBytes ) ;

        public bool IsEndOfExtendedResponse => data.ContainsSequence( extendedResponseTerminationSequenceBytes ) ;

        public void Write( byte[] buffer , int offset , int count )
        {
            if ( count > originalBufferSize )
            {
                throw new ArgumentOutOfRangeException( nameof( count ) ) ;
            }

            //if writing the data would exceed the length of the buffer, then we need to shift the rolling buffer to the left to make room
            var writePos = Length + count ;
            // Example with the 15-byte array: Length 12 and count 6 give writePos 18 and a shift
            // of 3. Bytes 3 to 14 move to positions 0 to 11, Length drops to 9, and the new write
            // fills positions 9 to 14.
            if ( writePos > data.Length )
            {
                var shiftBy = writePos - data.Length ;
                Array.ConstrainedCopy( data , shiftBy , data , 0 , data.Length - shiftBy ) ;
                Length -= shiftBy ;
            }

            Array.ConstrainedCopy( buffer , offset , data , Length , count ) ;
            Length += count ;
        }
    }
}
