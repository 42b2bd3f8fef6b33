namespace VALNOTEC.Client
{
    /// <summary>
    /// 实现它的类型在容器中按单例注册
    /// </summary>
    public interface ISingleInstanceModule
    {
    }
}
