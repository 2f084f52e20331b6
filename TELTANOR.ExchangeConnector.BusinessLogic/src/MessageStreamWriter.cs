using System.IO;
using System.Text;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// Drops the first line and a trailing "\r\n.\r\n" from data passed to Write(string). Other
    /// Write overloads are not overridden and pass data through unchanged.
    /// </summary>
    public class MessageStreamWriter : StreamWriter
    {
        private bool hasTruncatedFirstLine;

        private const string CrLfTerminationSequence = "\r\n";

        private const string ExtendedResponseTerminationSequence = "\r\n.\r\n";

        public MessageStreamWriter(Stream stream, Encoding encoding) : base(stream, encoding)
        {
            // FileName stays null when the stream is not a FileStream.
            if (stream is FileStream fileStream)
            {
                this.FileName = fileStream.Name;
            }
        } 

        public string FileName { get; }

        public override void Write(string data)
        {
            // If the first line has been truncated occurrences of the Extended Response Termination Sequence can be considered as the end of the message.
            if (hasTruncatedFirstLine)
            {
                int terminatorPosition = data.IndexOf(ExtendedResponseTerminationSequence);
                // The terminator is removed only when it ends this chunk, together with its
                // leading CRLF. For example, "Body\r\n.\r\n" writes "Body".
                if (terminatorPosition >= 0 && terminatorPosition == data.Length - ExtendedResponseTerminationSequence.Length)
                {
                    // Do not write the Extended Response Termination Sequence unless this was the Extended Response Termination Sequence written by itself.
                    string dataToWrite = data.Substring(0, terminatorPosition);
                    base.Write(dataToWrite);
                }
                else
                {
                    base.Write(data);
                }
            }
            // Otherwise truncate the first line of the data.
            else
            {
                // A chunk without CRLF writes nothing and leaves the flag unset, so the discarded
                // first line may span several calls. For example, "+OK 9 octets\r\nFrom: a" writes
                // "From: a".
                int terminatorPosition = data.IndexOf(CrLfTerminationSequence, 0);
                if (terminatorPosition >= 0)
                {
                    this.hasTruncatedFirstLine = true;
                    string truncatedData = data.Substring(terminatorPosition + CrLfTerminationSequence.Length);

                    int truncatedTerminatorPosition = truncatedData.IndexOf(ExtendedResponseTerminationSequence);
                    if (truncatedTerminatorPosition >= 0 && truncatedTerminatorPosition == (truncatedData.Length - ExtendedResponseTerminationSequence.Length))
                    {
                        // Do not write the Extended Response Termination Sequence unless this was the Extended Response Termination Sequence written by itself.
                        string dataToWrite = truncatedData.Substring(0, truncatedTerminatorPosition);
                        base.Write(dataToWrite);
                    }
                    else
                    {
                        base.Write(truncatedData);
                    }
                }
            }
        }
    }
}
