/*
 * Lazy<T> builds each T once, on the first Instance read, and is thread-safe in its default mode.
 */
namespace Nova.SampleFrameWork.Common
{
    /// <summary>
    /// 单例：每个类型一个实例，首次使用时创建
    /// </summary>
    public class NormalSingleton<T> where T : new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance => instance.Value;
    }
}
