/*
 * Byte-backed unit modes; each member has a fixed hex byte value, not a position-based one.
 */
namespace BrivoRia.Data {
	public enum Unit : byte {
		WEIGHT = 0x57,
		QUANTITY = 0x51,
		AUTO = 0x41,
	}
}
