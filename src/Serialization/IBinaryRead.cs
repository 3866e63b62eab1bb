/*
 * Reads back the primitive values written through IBinaryWrite, in the same order and widths.
 */
namespace Titan.Serialization
{
	public interface IBinaryRead
	{
		bool ReadBoolean();

		byte ReadByte();

		short ReadInt16();

		int ReadInt32();

		long ReadInt64();

		double ReadDouble();

		string ReadString();
	}
}
