namespace VALNOTEC.Client
{
    /// <summary>
    /// 主窗口转发的组合键
    /// </summary>
    public enum ShellKeyState
    {
        Ctrl_Up,
        Ctrl_Down,
    }
}
