/*
 * Four consecutive integer values, zero through three, with no other members.
 */
namespace Glink.Internal
{
	internal enum OptionKind
	{
		Value0 = 0,
		Value1 = 1,
		Value2 = 2,
		Value3 = 3
	}
}
