namespace Solredex.CC.MainModel
{
    /// <summary>
    ///     用户状态
    /// </summary>
    public static class ActiveStatus
    {
        /// <summary>
        ///     离线
        /// </summary>
        public const int OffLine = 0;

        /// <summary>
        ///     在线
        /// </summary>
        public const int OnLine = 1;

        /// <summary>
        ///     隐身
        /// </summary>
        public const int Hidden = 2;
    }
}
