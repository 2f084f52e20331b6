namespace TELTANOR.AutoUpdate.Core
{
  /// <summary>
  /// The processor architecture a release is built for. PlatformUtils names the values X86/X64,
  /// the Windows Forms client x86/x64: both spellings stand for the same two values.
  /// </summary>
  public enum Platform
  {
    x86,
    x64,
    X86 = x86,
    X64 = x64
  }
}
