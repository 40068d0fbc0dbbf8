using System;

class Int64Parts
{
	private byte[] data;

	#region Constructors
	/// <summary>
	///  Constructor initialized with a long value.
	/// </summary> 
	/// <param name="value">The 8 byte value</param> 
	public Int64Parts( long value )
	{
		data = BitConverter.GetBytes(value);
	}

	/// <summary>
	///  Constructor that doesn't take a value. This initializes all bytes to zero.
	/// </summary> 
	public Int64Parts()
	{
		data = new byte[8];
	}

	#endregion

	#region Public Properties

	public uint LowPart 
	{ 
		get {  return BitConverter.ToUInt32 (data,0); }
		set { Buffer.BlockCopy(BitConverter.GetBytes(value),0,data,0,4); }
	}

	public uint HighPart
	{
		get { return BitConverter.ToUInt32 (data,4); }
		set { Buffer.BlockCopy(BitConverter.GetBytes(value),0,data,4,4); }
	}

	/// <summary>
	///  Implicit Conversion operator from Int64Parts to byte[]
	/// </summary> 
	/// <param name="parts">The Int64Parts value</param> 
	/// <returns>The byte[]</returns>
	public static implicit operator byte[](Int64Parts parts)
	{
		return parts.data;
	}

	#endregion
}
