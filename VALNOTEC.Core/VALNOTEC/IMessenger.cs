namespace VALNOTEC
{
    /// <summary>
    /// 消息标记接口，经事件聚合器发布的消息都实现它
    /// </summary>
    public interface IMessenger
    {
    }
}
