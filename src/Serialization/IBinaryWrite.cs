/*
 * Writes primitive values to a save buffer. Each width has its own overload, so that a value is
 * read back with the matching IBinaryRead method.
 */
namespace Titan.Serialization
{
	public interface IBinaryWrite
	{
		void Write(bool value);

		void Write(byte value);

		void Write(short value);

		void Write(int value);

		void Write(long value);

		void Write(double value);

		void Write(string value);
	}
}
