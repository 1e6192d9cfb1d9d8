/*
 * One log entry; LogHelper prints its level, caption and content on a single line.
 */
namespace Common.Log
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum ErrLevel
    {
        Info
    }

    /// <summary>
    /// 一条日志
    /// </summary>
    public class MsgInfo
    {
        public string Caption { get; set; }

        public string Content { get; set; }

        public ErrLevel ErrLevel { get; set; }
    }
}
