using System;


namespace Framework.Integration.SMIAS
{
    /// <summary>
    /// Glide的数据对象
    /// </summary>
    public class GlideItem
    {
        /// <summary>
        /// 得到和设置发送日期
        /// </summary>
        public DateTime SentOn { get; set; }
        /// <summary>
        /// 得到和设置消息主键
        /// </summary>
        public string MessageId { get; set; }
        /// <summary>
        /// 得到和设置消息体的序列号
        /// </summary>
        public string SequenceId { get; set; }
    }
}
