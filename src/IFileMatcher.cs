/*
 * Contract for deciding whether a file name satisfies given search options.
 */
namespace RenneBex
{
    public interface IFileMatcher
    {
        bool FileMatches(SearchOptions p_SearchOptions, string filename);
    }

}
