using System;


namespace BRIRITOR.Phoenix.Services
{
    /// <summary>
    /// Marked serializable so a session record can be copied or persisted as a whole; every
    /// property stays a plain settable field, so whatever fills it must keep the values consistent
    /// itself.
    /// </summary>
    [Serializable]
    public class ClientSessionEntity
    {
        /// <summary>
        /// 客户端ID
        /// </summary>
        public string ClientID { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 授权许可标识
        /// </summary>
        public string LicenseID { get; set; }
        /// <summary>
        /// 登录开始时间
        /// </summary>
        public DateTime LoginStartTime { get; set; }
        /// <summary>
        /// 最后一次心跳时间
        /// </summary>
        public DateTime LastHeartbeatTime { get; set; }
        /// <summary>
        /// 客户端IP
        /// </summary>
        public string ClientIP { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public ClientSessionStatus Status { get; set; }
    }
#if false // A second ClientSessionStatus; the code uses the one in ILicenseService.cs.
    /// <summary>
    /// 客户端状态
    /// </summary>
    public enum ClientSessionStatus
    {
        /// <summary>
        /// Login is zero, so a new entity whose Status is never set reads as logged in.
        /// </summary>
        Login =0,

        /// <summary>
        /// The values are fixed explicitly, so stored or serialized numbers keep their meaning if
        /// members are reordered.
        /// </summary>
        Logout =1
    }
#endif
   
}
