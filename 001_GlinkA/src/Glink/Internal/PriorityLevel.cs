/*
 * Four levels from one to four stored as uint, so zero has no name and default(PriorityLevel)
 * matches no member.
 */
namespace Glink.Internal
{
	internal enum PriorityLevel : uint
	{
		Level1 = 1,
		Level2 = 2,
		Level3 = 3,
		Level4 = 4
	}
}
