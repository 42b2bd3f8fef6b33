/*
 * Lists patient-case and courseware operations, each labelled through a Description attribute
 * whose Chinese text has a carriage return between characters.
 */
using System.ComponentModel;

namespace VALNOTEC
{
    public enum PatientOperateCommandEnum
    {
        [Description("新\r建\r病\r例")]
        New,
        [Description("保\r存\r病\r例")]
        Save,
        [Description("删\r除\r病\r例")]
        Delete,
        [Description("打\r开\r课\r件")]
        Presentation,
        [Description("课\r件\r菜\r单")]
        Catalog,
        [Description("资\r源\r面\r板")]
        HideMaterial,
    }
}
