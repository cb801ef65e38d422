/*
 * Byte-backed currency codes; each member's explicit value, not its declaration order, sets its
 * number.
 */
namespace BrivoRia.Data {
	public enum Currency : byte {
		Rial = 4,
		Toman = 3,
	}
}
