/*
 * Wraps one ShellSystemListItem as event data, handing it unchanged to the generic base.
 */
namespace RenneBex {
	public class AddSystemListItemEventArgs : AddItemEventArgsBase<ShellSystemListItem> {

		public AddSystemListItemEventArgs(ShellSystemListItem item) : base(item) {
		}
	}
}
