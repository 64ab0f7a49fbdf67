namespace FrameSDK.Logging
{
    /// <summary>
    /// 登录结果。
    /// </summary>
    public enum LoginResult
    {
        /// <summary>
        /// 成功。
        /// </summary>
        Successful = 1,

        /// <summary>
        /// 用户名或密码错误。
        /// </summary>
        ErrorNameOrPassword = 2,

        /// <summary>
        /// 用户名错误。
        /// </summary>
        ErrorName = 3,

        /// <summary>
        /// 密码错误。
        /// </summary>
        ErrorPassword = 4,

        /// <summary>
        /// IP禁用。
        /// </summary>
        IPDisabled = 5,

        /// <summary>
        /// 日期禁用。
        /// </summary>
        DateDisabled = 6,

        /// <summary>
        /// 时间禁用。
        /// </summary>
        TimeDisabled = 7
    }
}
