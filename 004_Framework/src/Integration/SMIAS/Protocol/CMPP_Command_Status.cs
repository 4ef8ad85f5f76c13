namespace Framework.Integration.SMIAS.Protocol
{
	/// <summary>
	/// 定义 CMPP 消息指令执行状态。
	/// </summary>
	public enum CMPP_Command_Status : uint
	{
		#region SGIP 1.2 状态码

		/// <summary>
		/// 成功。
		/// </summary>
		CMPPE_RSP_SUCCESS = 0,
		/// <summary>
		/// 其他错误。
		/// </summary>
		CMPPE_RSP_OTHER_ERR = 1,
		/// <summary>
		/// 消息长度错误。
		/// </summary>
		CMPPE_RSP_INVAL_MSG_LEN = 2,
		/// <summary>
		/// 未知的命令ID。
		/// </summary>
		CMPPE_RSP_UNKNOWN_CMD = 3,
		/// <summary>
		/// 同步错误（应当退出）。
		/// </summary>
		CMPPE_RSP_SYNC_ERR = 4,
		/// <summary>
		/// 无效的结构。
		/// </summary>
		CMPPE_RSP_INVAL_STRUCT = 5,
		/// <summary>
		/// ICP 地址无效。
		/// </summary>
		CMPPE_RSP_INVAL_ICP = 16,
		/// <summary>
		/// 鉴权未通过。
		/// </summary>
		CMPPE_RSP_INVAL_AUTH = 17,
		/// <summary>
		/// 信息类型错误。
		/// </summary>
		CMPPE_RSP_INVAL_BIND_TYPE = 18,
		/// <summary>
		/// 已经绑定。
		/// </summary>
		CMPPE_RSP_BINDED = 19,
		/// <summary>
		/// 超过最大绑定数。
		/// </summary>
		CMPPE_RSP_BIND_EXCEED = 20,
		/// <summary>
		/// 未绑定。
		/// </summary>
		CMPPE_RSP_NOT_BIND = 21,
		/// <summary>
		/// 版本非法。
		/// </summary>
		CMPPE_RSP_INVAL_VERSION = 22,
		/// <summary>
		/// 消息模式错误。
		/// </summary>
		CMPPE_RSP_INVAL_MSG_MODE = 32,
		/// <summary>
		/// 消息编码格式错误。
		/// </summary>
		CMPPE_RSP_INVAL_DATA_CODING = 33,
		/// <summary>
		/// 无效的服务代码。
		/// </summary>
		CMPPE_RSP_INVAL_SVC_TYPE = 34,
		/// <summary>
		/// 不合法的收费用户类型字段。
		/// </summary>
		CMPPE_RSP_INVAL_FEE_TYPE = 35,
		/// <summary>
		/// 无效的时间值。
		/// </summary>
		CMPPE_RSP_INVAL_DATETIME = 36,
		/// <summary>
		/// 目的地址数量超过限制。
		/// </summary>
		CMPPE_RSP_DSTS_EXCEED = 37,
		/// <summary>
		/// 短消息长度错误。
		/// </summary>
		CMPPE_RSP_SMLEN_EXCEED = 38,
		/// <summary>
		/// 非法目的地址。
		/// </summary>
		CMPPE_RSP_INVAL_MSISDN = 39,
		/// <summary>
		/// 参数错误。
		/// </summary>
		CMPPE_RSP_INVAL_PARA = 40,
		/// <summary>
		/// 未知的目的地址。
		/// </summary>
		CMPPE_RSP_DST_ADDR_UNKNOWN = 41,
		/// <summary>
		/// 服务无定制权。
		/// </summary>
		CMPPE_RSP_NO_RIGHT = 42,
		/// <summary>
		/// 没有路由。
		/// </summary>
		CMPPE_RSP_NO_ROUTE = 43,
		/// <summary>
		/// 系统错误。
		/// </summary>
		CMPPE_RSP_SYS_ERR = 44,
		/// <summary>
		/// 信息费超过最大限制。
		/// </summary>
		CMPPE_RSP_INFO_FEE_EXCEED = 45,
		/// <summary>
		/// 短信实时下发超过限制。
		/// </summary>
		CMPPE_RSP_SCHEDULE_EXCEED = 46,
		/// <summary>
		/// 消息队列满。
		/// </summary>
		CMPPE_RSP_MQ_FULL = 47,
		/// <summary>
		/// 源地址非法。
		/// </summary>
		CMPPE_RSP_SRC_ADDR_UNKNOWN = 48,
		/// <summary>
		/// 不合法的计费类型。
		/// </summary>
		CMPPE_RSP_INVAL_FUTYPE = 49,
		/// <summary>
		/// 不合法的计费号码。
		/// </summary>
		CMPPE_RSP_INVAL_FEEUSR = 50,
		/// <summary>
		/// 无效的消息id。
		/// </summary>
		CMPPE_RSP_INVAL_MSGID = 0x40,
		/// <summary>
		/// 流水号重复。
		/// </summary>
		CMPPE_RSP_PK_SEQ_REPEAT = 0x41,
		/// <summary>
		/// 序列号越界。
		/// </summary>
		CMPPE_RSP_PK_SEQ_EXCEED = 0x42,

		/// <summary>
		/// 消息未找到。
		/// </summary>
		CMPPE_RSP_MSG_NOT_FOUND = 0x43,


		/// <summary>
		/// 无效的 SMG 标识。
		/// </summary>
		CMPPE_RSP_INVAL_ISMG = 0x50,
		/// <summary>
		/// 无效的目的服务关口代码。
		/// </summary>
		CMPPE_RSP_INVAL_DEST_GATEWAY = 0x51,
		/// <summary>
		/// 无效的数据字节、状态位组合。
		/// </summary>
		CMPPE_RSP_INVAL_STATUS_RPT = 0x52,
		/// <summary>
		/// 无效的服务代码。
		/// </summary>
		CMPPE_RSP_INVAL_SVC_ID = 0x53,
		/// <summary>
		/// 非法的源服务关口代码。
		/// </summary>
		CMPPE_RSP_SRC_GATEWAY_UNKNOWN = 0x54,
		/// <summary>
		/// 非法的短信中心代码。
		/// </summary>
		CMPPE_RSP_SMSC_UNKNOWN = 0x55,
		/// <summary>
		/// 非法的地区代码。
		/// </summary>
		CMPPE_RSP_INVAL_LOCALE = 0x56,
		/// <summary>
		/// ICP ID 无效。
		/// </summary>
		CMPPE_RSP_ICP_ID_UNKNOWN = 0x57,
		
		/// <summary>
		/// 批量发送时有部分错误。
		/// </summary>
		CMPPE_RPACKET_ERR = 0x60,

		#endregion
	}
}
