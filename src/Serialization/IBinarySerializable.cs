/*
 * An object that saves itself into a BinarySerializer's buffer. Each implementer writes its own
 * format id first and switches on it when reading; nested objects share the parent's stream.
 */
namespace Titan.Serialization
{
	public interface IBinarySerializable
	{
		void Serialize(IBinaryWrite bw);

		void Deserialize(IBinaryRead br);

		int GetCurrentFormatId();
	}
}
