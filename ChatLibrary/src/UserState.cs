/*
 * Serializable user states numbered zero to four; the chat's binder admits this type.
 */
using System;

namespace ChatLibrary
{
	[Serializable]
	public enum UserState
	{
		Normal = 0,
		DND = 1,
		BRB = 2,
		Away = 3,
		Offline = 4
	}
}
