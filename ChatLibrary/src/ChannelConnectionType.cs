/*
 * Three channel connection kinds with fixed numeric values zero to two.
 */
namespace ChatLibrary
{
	public enum ChannelConnectionType
	{
		Auto = 0,
		MulticastGroup = 1,
		Direct = 2
	}
}
