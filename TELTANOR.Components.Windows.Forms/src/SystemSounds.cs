/*
 * Provides a single Beep that passes a fixed value to NativeMethods.MessageBeep.
 */
namespace TELTANOR.Components.Windows.Forms
{
    public static class SystemSounds
    {
        public static void Beep()
        {
            NativeMethods.MessageBeep(0xFFFFFFFF);
        }
    }
}
