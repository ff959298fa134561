using System.Windows.Forms;

namespace RenneBex 
{
    ///<summary>
    ///Provides data for the RemoveFileItem event.
    ///</summary>
    public class RemoveFileItemEventArgs : ItemEventArgs<CustomFileListItem>
    {
        ///<summary>
        ///Initializes a new instance of the RemoveFileItemEventArgs class with specified Item.
        ///</summary>
        public RemoveFileItemEventArgs( CustomFileListItem pItem ) : base( pItem )
        {}
    }
}
