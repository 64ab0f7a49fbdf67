namespace FrameSDK.Logger
{
    /// <summary>
    /// 日志级别。
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// 轨迹日志。
        /// 包含最详细的日志信息，包含敏感数据、应用程序环境和/或用户机密。
        /// 例如：进行校验码验证过程中，输出验证码生成的文字。
        /// </summary>
        Trace = 0,

        /// <summary>
        /// 调试日志。
        /// 涉及到内部系统的事件，在开发环境中供开发调试。
        /// 例如：Post方法的传入参数的值。
        /// </summary>
        Debug = 1,

        /// <summary>
        /// 一般日志。
        /// 应用程序流层面的跟踪信息，记录例行事物。
        /// 例如：页面访问信息。
        /// </summary>
        Acton = 2,

        /// <summary>
        /// 警告日志。
        /// 记录不常见和应该进行审核的流程。
        /// 例如：数据库读写异常，登录异常。
        /// </summary>
        Warning = 3,

        /// <summary>
        /// 错误日志。
        /// 单个流程执行失败时记录的日志。
        /// 例如：发送邮件失败
        /// </summary>
        Error = 4,

        /// <summary>
        /// 灾难日志。
        /// 会导致整个系统不可用、服务器关机的事件。
        /// 例如：数据库不可用
        /// </summary>
        Fatal = 5,

        /// <summary>
        /// 不记录日志。
        /// 该选项用在规定不记录日志级别的配置场合。
        /// </summary>
        None = 6,
    }
}
