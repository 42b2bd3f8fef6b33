namespace VALNOTEC.Client
{
    /// <summary>
    /// 选值按钮：点击时发出的 Click 事件以按钮的 Tag（所选的画刷、字号）为 OriginalSource，
    /// 接收的方法从事件里读出所选的值。
    /// </summary>
    public class ValueButton : Button
    {
        protected override void OnClick()
        {
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this.Tag));
        }
    }
}
