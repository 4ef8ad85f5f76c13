using System;

namespace Utility
{
    /// <summary>
    /// Plain record of one signed-in visit. Setters store values unchecked, so strings may be null
    /// and VisitTime stays DateTime.MinValue until set.
    /// </summary>
    public class OnlineUser
    {
        /// <summary>
        /// 用户登录账号
        /// </summary>
        private string m_UserId;
        /// <summary>
        /// 用户登录IP
        /// </summary>
        private string m_IP;
        /// <summary>
        /// 用户访问时间
        /// </summary>
        private DateTime m_VisitTime;
        /// <summary>
        /// 用户访问页面
        /// </summary>
        private string m_VisitPage;

        /// <summary>
        /// 用户登录账号
        /// </summary>
        public string UserId { get { return m_UserId; } set { m_UserId = value; } }
        /// <summary>
        /// 用户登录IP
        /// </summary>
        public string IP { get { return m_IP; } set { m_IP = value; } }
        /// <summary>
        /// 用户访问时间
        /// </summary>
        public DateTime VisitTime { get { return m_VisitTime; } set { m_VisitTime = value; } }
        /// <summary>
        /// 用户访问页面
        /// </summary>
        public string VisitPage { get { return m_VisitPage; } set { m_VisitPage = value; } }
    }
}
