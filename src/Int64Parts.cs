using System;

class Int64Parts
{
	private byte[] ipData;

	#region Constructors
	/// <summary>
	///  Constructor initialized with a long value.
	/// </summary> 
	/// <param name="pliIpAddress">The 8 byte value</param> 
	public Int64Parts( long pliIpAddress )
	{
		ipData = BitConverter.GetBytes(pliIpAddress);
	}

	/// <summary>
	///  Constructor that doesn't take a value. This initializes all bytes to zero.
	/// </summary> 
	public Int64Parts()
	{
		ipData = new byte[8];
	}

	#endregion

	#region Public Properties

	public uint LowPart 
	{ 
		get {  return BitConverter.ToUInt32 (ipData,0); }
		set { Buffer.BlockCopy(BitConverter.GetBytes(value),0,ipData,0,4); }
	}

	public uint HighPart
	{
		get { return BitConverter.ToUInt32 (ipData,4); }
		set { Buffer.BlockCopy(BitConverter.GetBytes(value),0,ipData,4,4); }
	}

	/// <summary>
	///  Implicit Conversion operator from Int64Parts to byte[]
	/// </summary> 
	/// <param name="pliValue">The Int64Parts value</param> 
	/// <returns>The byte[]</returns>
	public static implicit operator byte[](Int64Parts pliValue)
	{
		return pliValue.ipData;
	}

	#endregion
}
