/*
 * Keeps the save data in one memory buffer tied to a file. Serialize appends an object at the end
 * of the buffer; Deserialize reads the next object from the read position, and does nothing once
 * everything has been read (an empty buffer on the first start leaves the objects as they are).
 * The encoding is System.IO.BinaryWriter's: little-endian, strings as length-prefixed UTF-8.
 * Truncated data throws EndOfStreamException.
 */
using System.IO;

namespace Titan.Serialization
{
	public class BinarySerializer
	{
		private sealed class Writer : BinaryWriter, IBinaryWrite
		{
			public Writer(Stream stream) : base(stream, System.Text.Encoding.UTF8, true)
			{
			}
		}

		private sealed class Reader : BinaryReader, IBinaryRead
		{
			public Reader(Stream stream) : base(stream, System.Text.Encoding.UTF8, true)
			{
			}
		}

		private readonly string filePath;
		private readonly MemoryStream buffer = new MemoryStream();
		private readonly Writer writer;
		private readonly Reader reader;
		private long readPosition;

		public BinarySerializer(string filePath)
		{
			this.filePath = filePath;
			writer = new Writer(buffer);
			reader = new Reader(buffer);

			if (File.Exists(filePath))
			{
				FillBuffer(File.ReadAllBytes(filePath));
			}
		}

		public void Serialize(IBinarySerializable obj)
		{
			buffer.Position = buffer.Length;
			obj.Serialize(writer);
			writer.Flush();
		}

		public void Deserialize(IBinarySerializable obj)
		{
			if (readPosition >= buffer.Length)
			{
				return;
			}

			buffer.Position = readPosition;
			obj.Deserialize(reader);
			readPosition = buffer.Position;
		}

		public void ClearBuffer()
		{
			buffer.SetLength(0);
			readPosition = 0;
		}

		public void WriteBufferToFile()
		{
			string directory = Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}

			using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			{
				file.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
			}
		}

		public void FillBuffer(byte[] data)
		{
			ClearBuffer();
			buffer.Write(data, 0, data.Length);
			readPosition = 0;
		}

		/// <summary>
		/// Returns the internal array; only its first dataSize bytes are valid.
		/// </summary>
		public byte[] GetBuffer(out long dataSize)
		{
			dataSize = buffer.Length;
			return buffer.GetBuffer();
		}
	}
}
