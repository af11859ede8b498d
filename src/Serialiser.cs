using System.IO;

/// <summary>
/// One side of a binary record: the same calls, in the same order, write it or read it back.
/// </summary>
public interface ISerialiser
{
	/// <summary>
	/// Writes the tag, or reads four bytes and answers whether they are the tag.
	/// </summary>
	bool FourCC(byte[] _fourCC);

	void Serialise(ref int _value);
	void Serialise(ref long _value);
	void Serialise(ref float _value);
	void Serialise(ref bool _value);
	void Serialise(ref string _value);

	/// <summary>
	/// Closes a part of the record with a fixed mark; reading answers whether the mark is there.
	/// </summary>
	bool Sentinal();
}

public class WriteSerialiser : ISerialiser, System.IDisposable
{
	public const int c_sentinal = 0x4C544E53;
	public const int c_endOfRecord = 0x21444E45;

	private BinaryWriter m_writer = null;

	public WriteSerialiser(Stream _stream)
	{
		if (_stream != null && _stream.CanWrite)
		{
			m_writer = new BinaryWriter(_stream, System.Text.Encoding.UTF8, true);
		}
	}

	public bool IsValid()
	{
		return m_writer != null;
	}

	public bool FourCC(byte[] _fourCC)
	{
		m_writer.Write(_fourCC, 0, 4);
		return true;
	}

	public void Serialise(ref int _value)
	{
		m_writer.Write(_value);
	}

	public void Serialise(ref long _value)
	{
		m_writer.Write(_value);
	}

	public void Serialise(ref float _value)
	{
		m_writer.Write(_value);
	}

	public void Serialise(ref bool _value)
	{
		m_writer.Write(_value);
	}

	/// <summary>
	/// A null string is written as an empty one.
	/// </summary>
	public void Serialise(ref string _value)
	{
		m_writer.Write(_value != null ? _value : string.Empty);
	}

	public bool Sentinal()
	{
		m_writer.Write(c_sentinal);
		return true;
	}

	/// <summary>
	/// Marks the end of the record and hands everything written to the stream.
	/// </summary>
	public bool EndOfSerialise()
	{
		m_writer.Write(c_endOfRecord);
		m_writer.Flush();
		return true;
	}

	public void Dispose()
	{
		if (m_writer != null)
		{
			m_writer.Dispose();
			m_writer = null;
		}
	}
}

/// <summary>
/// Reads what a WriteSerialiser wrote; reading past the end of the stream throws EndOfStreamException.
/// </summary>
public class ReadSerialiser : ISerialiser, System.IDisposable
{
	private BinaryReader m_reader = null;

	public ReadSerialiser(Stream _stream)
	{
		if (_stream != null && _stream.CanRead)
		{
			m_reader = new BinaryReader(_stream, System.Text.Encoding.UTF8, true);
		}
	}

	public bool IsValid()
	{
		return m_reader != null;
	}

	public bool FourCC(byte[] _fourCC)
	{
		byte[] read = m_reader.ReadBytes(4);
		if (read.Length < 4)
		{
			throw new EndOfStreamException();
		}

		for (int i = 0; i < 4; ++i)
		{
			if (read[i] != _fourCC[i])
			{
				return false;
			}
		}
		return true;
	}

	public void Serialise(ref int _value)
	{
		_value = m_reader.ReadInt32();
	}

	public void Serialise(ref long _value)
	{
		_value = m_reader.ReadInt64();
	}

	public void Serialise(ref float _value)
	{
		_value = m_reader.ReadSingle();
	}

	public void Serialise(ref bool _value)
	{
		_value = m_reader.ReadBoolean();
	}

	public void Serialise(ref string _value)
	{
		_value = m_reader.ReadString();
	}

	public bool Sentinal()
	{
		return m_reader.ReadInt32() == WriteSerialiser.c_sentinal;
	}

	public bool EndOfSerialise()
	{
		return m_reader.ReadInt32() == WriteSerialiser.c_endOfRecord;
	}

	public void Dispose()
	{
		if (m_reader != null)
		{
			m_reader.Dispose();
			m_reader = null;
		}
	}
}
