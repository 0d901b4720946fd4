/*
 * Signature of Chat's seven message events, carrying the decoded message in MessageEventArgs.
 */
namespace ChatLibrary
{
	public delegate void MessageEventHandler(
		object sender, MessageEventArgs e);
}
