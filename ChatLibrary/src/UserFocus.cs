/*
 * Serializable focus states; values are explicit and not in declaration order, NoFocus being 1 and
 * Input 2.
 */
using System;

namespace ChatLibrary
{
	[Serializable]
	public enum UserFocus
	{
		Focus = 0,
		Input = 2,
		NoFocus = 1
	}
}
