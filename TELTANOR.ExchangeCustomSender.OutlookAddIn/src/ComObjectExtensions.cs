/*
 * Releases COM wrappers and walks COM collections while releasing what it touches. As iteration
 * advances, each yielded item is released. Once MoveNext returns false, the COM enumerator behind
 * the adapter and the collection itself are released too.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
   /// <summary>
   /// Extension methods for working with COM object and resources.
   /// </summary>
   public static class ComObjectExtensions
   {
      public static void SafelyReleaseComObject<T>(this T resource) where T : class
      {
         // Marshal.IsComObject is false for managed objects, so null and non-COM values pass
         // through untouched.
         if (resource != null && Marshal.IsComObject(resource))
            Marshal.ReleaseComObject(resource);
      }

      public static IEnumerable<T> GetComEnumerator<T>(this IEnumerable comCollection) where T : class
      {
         IEnumerator enumerator = comCollection.GetEnumerator();
         while (enumerator.MoveNext())
         {
            T comObject = (T)enumerator.Current;
            yield return comObject;

            // This runs only when the consumer asks for the next element, so an item must not be
            // used after advancing past it.
            comObject.SafelyReleaseComObject();
         }

         // The enumerator of a COM collection is a managed adapter.
         // ICustomAdapter.GetUnderlyingObject exposes the wrapped COM enumerator so it can be
         // released.
         ICustomAdapter adapter = enumerator as ICustomAdapter;
         if (adapter != null)
         {
            object enumeratorObject = adapter.GetUnderlyingObject();
            enumeratorObject.SafelyReleaseComObject();
         }

         // After a full enumeration the caller must not use comCollection again.
         comCollection.SafelyReleaseComObject();
      }

      public static IEnumerable<T> GetComEnumerator<T>(this IEnumerable comCollection, bool releaseItems) where T : class
      {
         IEnumerator enumerator = comCollection.GetEnumerator();
         while (enumerator.MoveNext())
         {
            T comObject = (T)enumerator.Current;
            yield return comObject;

            // With releaseItems false, the yielded items stay alive and the caller owns their
            // release.
            if (releaseItems)
               comObject.SafelyReleaseComObject();
         }

         ICustomAdapter adapter = enumerator as ICustomAdapter;
         if (adapter != null)
         {
            object enumeratorObject = adapter.GetUnderlyingObject();
            enumeratorObject.SafelyReleaseComObject();
         }

         comCollection.SafelyReleaseComObject();
      }
   }
}
