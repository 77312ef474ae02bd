/*
 * Power-of-two values that can be combined, plus Mixed40, which is not a single power of two.
 */
namespace Glink.Internal
{
	internal enum FlagSet
	{
		None = 0,
		Bit0 = 1,
		Bit1 = 2,
		Bit2 = 4,
		Bit3 = 8,
		Bit4 = 16,
		Mixed40 = 40
	}
}
