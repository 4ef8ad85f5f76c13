namespace Framework.Integration.SMIAS.Protocol
{
	/// <summary>
	/// 定义 CMPP 发送、接收权限。
	/// </summary>
	public enum CMPP_BindType : uint
	{
		/// <summary>
		/// 发送。
		/// </summary>
		SEND = 0,

		/// <summary>
		/// 接收。
		/// </summary>
		RECV = 1,

		/// <summary>
		/// 发送和接收。
		/// </summary>
		SENDRECV = 2
	}
}
