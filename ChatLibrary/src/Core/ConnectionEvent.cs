/*
 * Signature of Connection's Receive event; Chat.MessageHandler takes each raw datagram through it.
 */
namespace ChatLibrary.Core
{
	public delegate void ConnectionEventHandler(
		object sender, ConnectionEventArgs e);
}
