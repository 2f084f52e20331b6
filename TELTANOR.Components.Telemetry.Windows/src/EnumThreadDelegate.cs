/*
 * Callback signature for enumerating a thread's windows; returning true continues the enumeration.
 */
using System;

namespace TELTANOR.Components.Telemetry.Windows
{
    internal delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);
}
