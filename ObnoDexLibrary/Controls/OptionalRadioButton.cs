/*
 * RadioButton that becomes unchecked when clicked again while checked.
 */
using System.Windows.Controls;

namespace ObnoDexLibrary.Controls
{
    /// <summary>
    /// 可不选的单选按钮：再次点击已选中的按钮会取消选中
    /// </summary>
    public class OptionalRadioButton : RadioButton
    {
        protected override void OnToggle()
        {
            if (this.IsChecked == true)
            {
                // Sets IsChecked directly, because the base OnToggle only ever checks the button.
                this.IsChecked = false;
            }
            else
            {
                base.OnToggle();
            }
        }
    }
}
