using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TELTANOR.Components {
    /// <summary>
    /// Extension methods for easier COM interop development.
    /// </summary>
    public static class ComObjectExtensions {
        /// <summary>
        /// Releases the resource if it is a COM object.
        /// </summary>
        /// <typeparam name="T">The type of the COM resource.</typeparam>
        /// <param name="resource">The resource object to release.</param>
        /// <remarks>Use this method inside a <b>try</b>, <b>finally</b> block to make sure that the resource is always
        /// released.</remarks>
        public static void SafelyReleaseComObject<T>(this T resource) where T:class {
            // Only attempt to release a COM object.
            if (resource != null && Marshal.IsComObject(resource)) {
                Marshal.ReleaseComObject(resource);
            }
        }

        /// <summary>
        /// Iterates over the COM collection, safely releasing each IEnumerator allocated object. Note this method 
        /// releases the outer <paramref name="comCollection"/> object as well; this method may not be used if the
        /// collection is referenced elsewhere.
        /// </summary>
        /// <typeparam name="T">The type of each element in the collection.</typeparam>
        /// <param name="comCollection">A COM collection (implementing the
        /// <see cref="System.Collections.IEnumerable"/> interface).</param>
        /// <returns>The results of the iteration.</returns>
        /// <remarks>If the elements must not be released after each step, use
        /// <see cref="ComObjectExtensions.GetComEnumerator{T}(System.Collections.IEnumerable,bool)"/> instead.</remarks>
        public static IEnumerable<T> GetComEnumerator<T>(this IEnumerable comCollection) where T:class {
            // The finally block runs only once iteration has started and then completes or is
            // disposed. A sequence that is never enumerated never releases comCollection.
            IEnumerator enumerator = null;

            try {
                enumerator = comCollection.GetEnumerator();

                while (enumerator.MoveNext()) {
                    T item = (T) enumerator.Current;
                    yield return item;
                    // This runs only when the consumer asks for the next element. The consumer
                    // must not use the item after advancing. Breaking out early leaves the current
                    // item unreleased.
                    item.SafelyReleaseComObject();
                }
            } finally {
                // The runtime wraps a COM enumerator in an ICustomAdapter. The wrapped COM object
                // is released explicitly so the wrapper does not keep it alive.
                object underlyingObject = (enumerator as ICustomAdapter)?.GetUnderlyingObject();
                
                underlyingObject.SafelyReleaseComObject();
                (enumerator as IDisposable)?.Dispose();
                // The collection is released last, even when GetEnumerator threw. A null
                // collection fails only on the first MoveNext, because execution is deferred.
                comCollection.SafelyReleaseComObject();
            }
        }

        /// <summary>
        /// Iterates over the COM collection, safely releasing each IEnumerator allocated object. Note this method 
        /// releases the outer <paramref name="comCollection"/> object as well; this method may not be used if the
        /// collection is referenced elsewhere.
        /// </summary>
        /// <typeparam name="T">The type of each element in the collection.</typeparam>
        /// <param name="comCollection">A COM collection (implementing the
        /// <see cref="System.Collections.IEnumerable"/> interface).</param>
        /// <param name="releaseItems">If true, each element of the collection will be released.</param>
        /// <returns>The results of the iteration.</returns>
        public static IEnumerable<T> GetComEnumerator<T>(this IEnumerable comCollection, bool releaseItems) 
            where T:class {
            IEnumerator enumerator = null;

            try {
                enumerator = comCollection.GetEnumerator();

                while (enumerator.MoveNext()) {
                    T item = (T) enumerator.Current;
                    yield return item;
                    // When this is false, releasing each item is left to the caller.
                    if (releaseItems) {
                        item.SafelyReleaseComObject();
                    }
                }
            } finally {
                object underlyingObject = (enumerator as ICustomAdapter)?.GetUnderlyingObject();

                underlyingObject.SafelyReleaseComObject();
                (enumerator as IDisposable)?.Dispose();
                comCollection.SafelyReleaseComObject();
            }
        }
    }
}
