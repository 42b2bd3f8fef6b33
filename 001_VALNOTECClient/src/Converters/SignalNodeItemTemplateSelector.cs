/*
 * Returns DeptTemplate for a DeviceTreeListModel whose IsGrouping is true and DeviceTemplate
 * otherwise, so grouping rows and device rows get different templates. Items are cast directly, so
 * they must be DeviceTreeListModel.
 */
using VALNOTEC.Client.Models;
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Converters
{
    public class SignalNodeItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DeptTemplate
        {
            get; set;
        }

        public DataTemplate DeviceTemplate
        {
            get; set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (((DeviceTreeListModel)item).IsGrouping)
            {
                return DeptTemplate;
            }
            return DeviceTemplate;
        }
    }
}
