/*
 * Adds an extension that releases a COM reference through Marshal, skipping null references and
 * plain managed objects.
 */
using System.Runtime.InteropServices;

namespace TELTANOR.OutlookClickToDial.OutlookAddIn {

    public static class ComObjectExtensions {
        
        public static void SafelyReleaseComObject<T>(this T resource) where T : class {
            if (resource != null && Marshal.IsComObject(resource)) {
                Marshal.ReleaseComObject(resource);
            }
        }

    }

}
