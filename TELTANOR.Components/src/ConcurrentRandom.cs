using System;

namespace TELTANOR.Components {
    /// <summary>
    /// Represents a pseudo-random number generator that's thread safe.
    /// </summary>
    public class ConcurrentRandom {
        [NonSerialized]
        private readonly object syncRoot = new object();
        /// <summary>
        /// The default constructor seeds from the clock on .NET Framework, so instances created
        /// close together can repeat sequences. Share one instance.
        /// </summary>
        private readonly Random random = new Random();

        /// <summary>
        /// Returns a nonnegative random number.
        /// </summary>
        /// <returns>A 32-bit signed integer greater than or equal to zero and less than 
        /// <see cref="Int32.MaxValue"/>.</returns>
        public int Next() {
            // System.Random is not thread-safe. Concurrent calls can corrupt its state, after
            // which it may return only zeros.
            lock (syncRoot) {
                return random.Next();
            }
        }
        
        /// <summary>
        /// Fills the elements of a specified array of bytes with random numbers.
        /// </summary>
        /// <param name="buffer">An array of bytes to contain random numbers.</param>
        public void NextBytes(byte[] buffer) {
            lock (syncRoot) {
                random.NextBytes(buffer);
            }
        }
    }
}
