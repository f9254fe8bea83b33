namespace Solredex.CC.MainModel
{
    /// <summary>
    ///     当前登录用户
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        ///     身份标识（帐号）
        /// </summary>
        public string USER_IDENTITY { get; set; }

        /// <summary>
        ///     真实姓名
        /// </summary>
        public string REAL_NAME { get; set; }
    }
}
