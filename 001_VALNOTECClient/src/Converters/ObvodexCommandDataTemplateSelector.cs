/*
 * Chooses the item template for an ObvodexCommand: RepeatButtonTemplate when its CommandType is
 * RepeatButtonCommand, and ButtonTemplate for any other type. Items are cast directly, so they
 * must be ObvodexCommand.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Converters
{
    public class ObvodexCommandDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ButtonTemplate
        {
            get; set;
        }

        public DataTemplate RepeatButtonTemplate
        {
            get; set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return ((ObvodexCommand)item).CommandType == CommandType.RepeatButtonCommand ? RepeatButtonTemplate : ButtonTemplate;
        }
    }
}
