using System;

namespace ChatLibrary
{
	[Serializable] // required for serialization
	public enum MessageType
	{
		/// <summary>
		/// Values are explicit because serialized data stores the number. Renumbering breaks
		/// compatibility with existing data, and zero stays Unknown as the default.
		/// </summary>
		Unknown = 0,	// not defined

		// inter-computer messages

		Join = 1,		// user joins chat
		Leave = 2,		// user leaves chat
		Refresh = 3,	// request other user's information
		UserInfo = 4,	// user's information

		// inter-channel messages

		Invite = 5,		// request remote user to join chat
		Topic = 6,		// set channel topic
		CheckTopic = 7,	// get channel topic
		CheckTopicResponse = 8,	// response with channel topic
		Text = 9,		// text message
		Image = 10,		// image
		Note = 11,		// raised as an event, handled in gui implementation
		Beep = 12		// not handled by library, handled in gui implementation
	}
}
