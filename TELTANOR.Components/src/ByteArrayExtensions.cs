using System;
using System.Collections;
using System.Collections.Generic;

namespace TELTANOR.Components {
    /// <summary>
    /// Extension methods for working with arrays of <see cref="System.Byte"/>.
    /// </summary>
    public static class ByteArrayExtensions {
        /// <summary>
        /// Checks whether the byte array <paramref name="buffer"/> contains the byte <paramref name="sequence"/>.
        /// </summary>
        /// <param name="buffer">The buffer to check.</param>
        /// <param name="sequence">The sequence to check.</param>
        /// <returns><b>True</b> if <paramref name="buffer"/> contains <paramref name="sequence"/>, <b>false</b> 
        /// otherwise.
        /// </returns>
        public static bool ContainsSequence(this byte[] buffer, byte[] sequence) {
            // An empty sequence yields false, not true.
            if ((buffer == null) || (sequence == null) || (buffer.Length == 0) || (sequence.Length == 0) || 
                sequence.Length > buffer.Length) {
                return false;
            }

            for (int bufferIndex = 0; bufferIndex < buffer.Length; bufferIndex++) {
                // Start positions with fewer than sequence.Length bytes left are skipped. For
                // example, with a buffer of 5 and a sequence of 3, only indexes 0 to 2 are tried.
                if (sequence.Length > buffer.Length - bufferIndex) {
                    continue;
                }

                bool subBufferEqualToSequence = true;

                // There is no early exit on a mismatch, so every start position costs the full
                // sequence length.
                for (int sequenceIndex = 0; sequenceIndex < sequence.Length; sequenceIndex++) {
                    if (buffer[bufferIndex + sequenceIndex] != sequence[sequenceIndex]) {
                        subBufferEqualToSequence = false;
                    }
                }

                if (subBufferEqualToSequence) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares two buffers.
        /// </summary>
        /// <param name="buffer1">The first buffer to compare.</param>
        /// <param name="buffer2">The second buffer to compare.</param>
        /// <returns>A signed number indicating the relative values of <paramref name="buffer1"/> and 
        /// <paramref name="buffer2"/>.
        /// Less than zero, then <paramref name="buffer1"/> precedes <paramref name="buffer2"/> in the sort order.
        /// Zero, then buffers occur in the same position in the sort order.
        /// Greater than zero, then <paramref name="buffer1"/> follows <paramref name="buffer2"/> in the sort order.
        /// </returns>
        public static int Compare(this byte[] buffer1, byte[] buffer2) {
            // Null sorts before any array, including an empty one.
            if (buffer1 == null && buffer2 == null) {
                return 0;
            }
            if (buffer1 == null) {
                return -1;
            }
            if (buffer2 == null) {
                return 1;
            }

            // A shorter array always sorts first, whatever its contents. For example, {9} precedes
            // {0, 0}.
            if (buffer1.Length != buffer2.Length) {
                return buffer1.Length.CompareTo(buffer2.Length);
            }

            // With equal lengths, the first differing byte decides the order.
            return ((IStructuralComparable) buffer1).CompareTo(buffer2, Comparer<byte>.Default);
        }
    }
}
