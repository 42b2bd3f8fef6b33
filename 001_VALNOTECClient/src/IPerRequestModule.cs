namespace VALNOTEC.Client
{
    /// <summary>
    /// 实现它的类型在容器中每次解析都创建新实例
    /// </summary>
    public interface IPerRequestModule
    {
    }
}
