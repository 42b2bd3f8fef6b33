namespace VALNOTEC
{
    /// <summary>
    /// 海康设备通道的键：地址、端口、用户、密码、通道都相同才是同一个键（回放池按它共用播放）
    /// </summary>
    public sealed record HikDeviceKey(string Address, int Port, string LoginUser, string LoginPwd, int Channel);
}
