namespace RenneBex
{
    internal static class ImageFactoryThumbnailExtractorImpl
    {
        // Obfuscator table; it is only read as a whole, so it is left empty.
        internal static char[] Ⴈ = new char[0];
    }
}
