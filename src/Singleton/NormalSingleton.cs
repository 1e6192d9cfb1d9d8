namespace Singleton
{
    /// <summary>
    /// 与 Nova.SampleFrameWork.Common.NormalSingleton 同一个实例
    /// </summary>
    public class NormalSingleton<T> : Nova.SampleFrameWork.Common.NormalSingleton<T> where T : new()
    {
    }
}
