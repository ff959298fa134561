namespace RenneBex.Design
{
    /// <summary>
    /// Design-time editor for path properties: picks the path with the file open dialog.
    /// </summary>
    public class PathEditor : System.Windows.Forms.Design.FileNameEditor
    {
    }
}
