namespace RenneBex 
{
    ///<summary>
    ///Provides data for the AddFileItem event.
    ///</summary>
    public class AddFileItemEventArgs : AddItemEventArgsBase<CustomFileListItem>
    {
        ///<summary>
        ///Initializes a new instance of the AddFileItemEventArgs class with specified Item.
        ///</summary>
        public AddFileItemEventArgs( CustomFileListItem aItem ) : base( aItem )
        {}
    }
}
