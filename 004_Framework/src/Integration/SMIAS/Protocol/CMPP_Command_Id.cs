namespace Framework.Integration.SMIAS.Protocol
{
	/// <summary>
	/// 定义 CMPP 消息指令码。
	/// </summary>
	public enum CMPP_Command_Id : uint
	{
		/// <summary>
		/// 登录请求。
		/// </summary>
		CMPP_LOGIN = 0x00000001,

		/// <summary>
		/// 登录请求的响应。
		/// </summary>
		CMPP_LOGIN_RESP = 0x80000001,

		/// <summary>
		/// 退出请求。
		/// </summary>
		CMPP_LOGOUT = 0x00000002,

		/// <summary>
		/// 退出请求的响应。
		/// </summary>
		CMPP_LOGOUT_RESP = 0x80000002,

		/// <summary>
		/// 对路由关系进行设置/查询/删除的操作。
		/// </summary>
		CMPPE_ROUTE = 0x00000003,

		/// <summary>
		/// 对路由关系进行设置/查询/删除的操作的请求响应。
		/// </summary>
		CMPPE_ROUTE_RESP = 0x80000003,

		/// <summary>
		/// 提交信息请求。
		/// </summary>
		CMPP_SUBMIT = 0x00000004,

		/// <summary>
		/// 提交信息请求的响应。
		/// </summary>
		CMPP_SUBMIT_RESP = 0x80000004,

		/// <summary>
		/// 信息下发请求。
		/// </summary>
		CMPP_DELIVER = 0x00000005,

		/// <summary>
		/// 信息下发请求的响应。
		/// </summary>
		CMPP_DELIVER_RESP = 0x80000005,

		/// <summary>
		/// 短消息发送情况的查询。
		/// </summary>
		CMPP_QUERY = 0x00000006,

		/// <summary>
		/// 短消息发送情况的查询请求响应。
		/// </summary>
		CMPP_QUERY_RESP = 0x80000006,

		/// <summary>
		/// 取消信息请求。
		/// </summary>
		CMPP_CANCEL = 0x00000007,

		/// <summary>
		/// 取消信息请求的响应。
		/// </summary>
		CMPP_CANCEL_RESP = 0x80000007,

		/// <summary>
		/// 激活测试请求。
		/// </summary>
		CMPP_ACTIVE_TEST = 0x00000008,

		/// <summary>
		/// 激活测试请求的请求响应。
		/// </summary>
		CMPP_ACTIVE_TEST_RESP = 0x80000008,

		/// <summary>
		/// SMG 签定的企业代码启动转发。
		/// </summary>
		CMPPE_FWD_SUBMIT = 0x00000009,

		/// <summary>
		/// SMG 签定的企业代码启动转发的响应。
		/// </summary>
		CMPPE_FWD_SUBMIT_RESP = 0x80000009,

		/// <summary>
		/// 向企业推送消息。
		/// </summary>
		CMPPE_FWD_DELIVER = 0x0000000A,

		/// <summary>
		/// 向企业推送消息的响应。
		/// </summary>
		CMPPE_FWD_DELIVER_RESP = 0x8000000A,

		/// <summary>
		/// 发表信息的登录请求。
		/// </summary>
		CMPPE_ICPMO_LOGIN = 0x0000000B,

		/// <summary>
		/// 发表信息的登录请求的响应。
		/// </summary>
		CMPPE_ICPMO_LOGIN_RESP = 0x8000000B,

		/// <summary>
		/// 发表信息的管理请求。
		/// </summary>
		CMPPE_ICPMO_REQ = 0x0000000C,

		/// <summary>
		/// 发表信息的管理请求的响应。
		/// </summary>
		CMPPE_ICPMO_REQ_RESP = 0x8000000C,

		/// <summary>
		/// 发表信息的退出请求。
		/// </summary>
		CMPPE_ICPMO_LOGOUT = 0x0000000D,

		/// <summary>
		/// 发表信息的退出请求的响应。
		/// </summary>
		CMPPE_ICPMO_LOGOUT_RESP = 0x8000000D
	}
}
