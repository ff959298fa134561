namespace RenneBex
{
    internal static class FILEGROUPDESCRIPTORA
    {
        // Obfuscator table; indexes up to 0x3F are used.
        internal static char[] ႤႭ = new char[0x40];
    }
}
