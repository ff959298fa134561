/*
 * Lets list items expose a cut flag and an overlay image.
 */
namespace RenneBex
{
    public interface IListBaseItem
    {
        bool Cut { get; set; }
        int OverlayImage { get; set; }
    }
}
