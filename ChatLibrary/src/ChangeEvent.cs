/*
 * Signature for handlers that receive a sender and a ChangeEventArgs.
 */
namespace ChatLibrary
{
	public delegate void ChangeEventHandler(
		object sender, ChangeEventArgs e);
}
