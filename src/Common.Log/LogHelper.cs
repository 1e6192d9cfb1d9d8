/*
 * Writes each message as one line of time, level, caption and content; the shared lock keeps
 * concurrent callers from interleaving lines.
 */
namespace Common.Log
{
    /// <summary>
    /// 日志：每天一个文件，写在程序目录的 Log 下
    /// </summary>
    public static class LogHelper
    {
        private static readonly object fileLock = new object();

        public static void WriteLog(MsgInfo msg)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Log");
            lock (fileLock)
            {
                // CreateDirectory does nothing when the folder already exists, so every call can
                // make sure of it.
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    $"{DateTime.Now:HH:mm:ss.fff} [{msg.ErrLevel}] {msg.Caption} {msg.Content}{Environment.NewLine}");
            }
        }
    }
}
