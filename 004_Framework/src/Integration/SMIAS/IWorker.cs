using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

namespace Framework.Integration.SMIAS
{
	/// <summary>
	/// SP与SMIAS通信的工作者接口。
	/// </summary>
	[ServiceContract(Namespace = "Framework.Integration.SMIAS")]
	public interface IWorker
	{
		/// <summary>
		/// 获取或设置 ISMG 登录的 IP 地址。
		/// </summary>
		/// <value>ISMG 登录的 IP 地址。</value>
		string ISMG_IP { get; set; }
		/// <summary>
		/// 获取或设置 ISMG 登录的端口。
		/// </summary>
		/// <value>ISMG 登录的端口。</value>
		int ISMG_Port { get; set; }
		/// <summary>
		/// 获取或设置 SP 登录的账号。
		/// </summary>
		/// <value>SP 登录的账号。</value>
		string SP_Id { get; set; }
		/// <summary>
		/// 获取或设置 SP 登录的密码。
		/// </summary>
		/// <value>SP 登录的密码。</value>
		string SP_Auth { get; set; }
		/// <summary>
		/// 获取或设置 SP 的源地址。
		/// </summary>
		/// <value>SP 的源地址。</value>
		string SP_SourceAddress { get; set; }
		/// <summary>
		/// 获取或设置用于向服务器发送的数据包大小。
		/// </summary>
		/// <value>服务器发送的数据包大小。数值必须是 64 字节的整数倍。</value>
		int PacketBufferSize { get; set; }
		/// <summary>
		/// 获取或设置收费类型。
		/// </summary>
		byte FeeType { get; set; }
		/// <summary>
		/// 获取或设置业务类型。
		/// </summary>
		string ServiceType { get; set; }
		/// <summary>
		/// 获取或设置发送、接收权限。
		/// </summary>
		uint BindType { get; set; }
		/// <summary>
		/// 获取或设置接收消息的时间间隔（毫秒）。
		/// </summary>
		/// <value>接收消息的时间间隔（毫秒）。</value>
		double ReceiveInterval { get; set; }
		/// <summary>
		/// 获取或设置发送消息的时间间隔（毫秒）。
		/// </summary>
		/// <value>发送消息的时间间隔（毫秒）。</value>
		double SendInterval { get; set; }
		/// <summary>
		/// 获取或设置发送空闲计数。
		/// </summary>
		double SendIdleCount { get; set; }
		/// <summary>
		/// 发送一条消息。
		/// </summary>
		/// <remarks>
		/// 直接向 ISMG 发送消息。ISMG 暂时无法接收时该消息将会一直被挂起。直到该消息发送完毕。
		/// </remarks>
		/// <param name="destAddresses">接收短信的手机号码或手机号码集合。</param>
		/// <param name="content">短信的内容。</param>
		/// <returns>生成的消息编号。</returns>
		string SendMessage(string destAddresses, string content);
		/// <summary>
		/// 发送一条消息。
		/// </summary>
		/// <remarks>
		/// 直接向 ISMG 发送消息。ISMG 暂时无法接收时该消息将会一直被挂起。直到该消息发送完毕。
		/// </remarks>
		/// <param name="destAddresses">接收短信的手机号码或手机号码集合。</param>
		/// <param name="content">短信的内容。</param>
		/// <param name="feeType">收费类型。</param>
		/// <returns>生成的消息编号。</returns>
		[OperationContract]
		string SendMessage(string destAddresses, string content, string feeType);
		/// <summary>
		/// 获取一个值用于判断接收任务是否正在继续。
		/// </summary>
		/// <value>如果继续进行接收任务将返回 true，否则将返回 false。</value>
		bool IsReceiving { get; }
		/// <summary>
		/// 开始接收消息。
		/// </summary>
		[OperationContract]
		void BeginReceiveMessage();
		/// <summary>
		/// 结束接收消息。
		/// </summary>
		[OperationContract]
		void EndReceiveMessage();
		/// <summary>
		/// 重置圆形缓冲区首地址。
		/// </summary>
		/// <returns>包含当前圆形缓冲器中缓存的数据。</returns>
		[OperationContract]
		Queue Reset();
		/// <summary>
		/// 退出 Worker
		/// </summary>
		/// <param name="resean">退出的原因。</param>
		void Logout(string resean);
		/// <summary>
		/// 当有消息收到时触发的方法。
		/// </summary>
		event MessageReceivedEventHandler OnMessageReceived;
		/// <summary>
		/// 当 <see cref="Logout"/> 方法调用后触发的方法。
		/// </summary>
		event WorkerClosingEventHandler OnWorkerClosing;
	}

	/// <summary>
	/// 收到消息时的处理方法。
	/// </summary>
	/// <param name="srcAddress">源地址。</param>
	/// <param name="destAddress">目的地址。</param>
	/// <param name="content">消息内容。</param>
	public delegate void MessageReceivedEventHandler(string srcAddress, string destAddress, string content);

	/// <summary>
	/// Worker 关闭时的处理方法。
	/// </summary>
	/// <param name="q">缓冲区中剩余的数据。</param>
	public delegate void WorkerClosingEventHandler(Queue q);
}
