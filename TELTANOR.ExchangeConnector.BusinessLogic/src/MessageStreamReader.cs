using System ;
using System.IO ;
using System.Text ;
using TELTANOR.Components ;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// Chooses the text encoding from the first three bytes: UTF-8 if a UTF-8 BOM is present,
    /// otherwise ISO-8859-1.
    /// </summary>
    public class MessageStreamReader : IDisposable
    {
        private readonly StreamReader streamReader ;

        public MessageStreamReader( Stream stream )
        {
            var fileStream = stream as FileStream ;
            FileName = fileStream?.Name ;
            Encoding encoding ;
            
            // Sniffing needs a seekable stream so the position can be rewound afterwards. Streams
            // shorter than 3 bytes or not seekable go straight to UTF-8.
            if ( stream != null && stream.CanRead && stream.CanSeek && stream.Length >=3 )
            {
                var utf8BomPreamble = Encoding.UTF8.GetPreamble() ;
                var data = new byte[3] ;
                // A single Read can return fewer than 3 bytes. In that case the check runs on a
                // partly zero-filled array.
                stream.Read( data , 0 , 3 ) ;
                
                if ( data.ContainsSequence( utf8BomPreamble ) )
                {
                    encoding = Encoding.UTF8 ;
                }
                else
                {
                    //There's no BOM marker, so the only way we know what the file uses, is by using ISO encoding. Although this is not fool-proof, it's unlikely we'll get a file that has no BOM marker, and is not encoded using ISO.
                    encoding = EncodingHelper.IsoEncoding ;
                }

                //reset the position of the stream to the start of the stream
                stream.Position = 0 ;
            }
            else
            {
                //assume UTF8
                encoding = Encoding.UTF8 ;
            }

            // The reader owns the stream, so disposing this object also closes the stream that was
            // passed in.
            streamReader = new StreamReader( stream , encoding ) ;
        }

        public string FileName { get ; }

        public bool EndOfStream => streamReader.EndOfStream ;

        public Encoding CurrentEncoding => streamReader.CurrentEncoding;

        public int Read( char[] buffer , int index , int count )
        {
            return streamReader.Read( buffer , index , count ) ;
        }

        public string ReadToEnd()
        {
            return streamReader.ReadToEnd() ;
        }

        public void Dispose()
        {
            streamReader?.Dispose() ;
        }
    }
}
