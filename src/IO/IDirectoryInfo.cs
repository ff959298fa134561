namespace RenneBex.IO
{
    /// <summary>
    /// The directory info returned by IDirectory.CreateDirectory.
    /// </summary>
    interface IDirectoryInfo
    {
    }
}
