namespace Framework.Integration.SMIAS.Protocol
{
	/// <summary>
	/// 定义 CMPP 消息编码格式。
	/// </summary>
	public enum CMPP_DataCoding : byte
	{
		/// <summary>
		/// ASCII 编码。
		/// </summary>
		ASCII = 0,

		/// <summary>
		/// STK 编码。
		/// </summary>
		STK = 3,

		/// <summary>
		/// 二进制编码。
		/// </summary>
		BIN = 4,

		/// <summary>
		/// UCS2 编码。
		/// </summary>
		UCS2 = 8,

		/// <summary>
		/// GB2312 编码。
		/// </summary>
		GB2312 = 15
	}
}
