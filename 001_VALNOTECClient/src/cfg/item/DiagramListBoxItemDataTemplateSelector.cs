using System.Windows;
using System.Windows.Controls;
using VALNOTEC.Client;
using VALNOTEC.Core.Models;

namespace cfg.item
{
    /// <summary>
    /// 舞台素材的模板选择：文档用 Pdf 模板，视频用 Vedio 模板，其余用 Nomal 模板。
    /// </summary>
    public class DiagramListBoxItemDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 一般素材的模板
        /// </summary>
        public DataTemplate Nomal { get; set; }

        /// <summary>
        /// 文档素材的模板
        /// </summary>
        public DataTemplate Pdf { get; set; }

        /// <summary>
        /// 视频素材的模板
        /// </summary>
        public DataTemplate Vedio { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch ((item as MaterialViewModel)?.Material?.Type)
            {
                case MaterialType.Office:
                case MaterialType.Word:
                case MaterialType.PPT:
                case MaterialType.Excel:
                    return Pdf;
                case MaterialType.视频:
                    return Vedio;
                default:
                    return Nomal;
            }
        }
    }
}
