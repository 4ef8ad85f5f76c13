namespace Framework.Integration.SMIAS.Protocol
{
    /// <summary>
    /// 消息头中回执所需的部分。
    /// </summary>
    public class CMPP_Header
    {
        public uint Sequence_Id { get; set; }
    }

    /// <summary>
    /// ISMG 发给 SP 的一个数据包。
    /// </summary>
    public class CMPP_Response
    {
        public CMPP_Header Header { get; set; }
    }

    /// <summary>
    /// 成功的提交回执，序列号与提交时相同。
    /// </summary>
    public class CMPP_SUBMIT_RESP : CMPP_Response
    {
    }

    /// <summary>
    /// ISMG 下发给 SP 的短信。
    /// </summary>
    public class CMPP_DELIVER : CMPP_Response
    {
        public string SourceAddress { get; set; }
        public string DestinationAddress { get; set; }
        public string ShortMessage { get; set; }
        public byte MessageMode { get; set; }
    }
}
