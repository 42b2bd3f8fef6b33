/*
 * Message implementing IMessenger that carries one PatientOperateCommandEnum value, set in the
 * constructor and read-only afterwards.
 */
namespace VALNOTEC
{
    public class PatientOperateCommandMsg: IMessenger
    {
        /// <summary>
        /// 患者状态更新通知
        /// </summary>
        public PatientOperateCommandMsg(PatientOperateCommandEnum commandEnum)
        {
            CommandEnum = commandEnum;
        }


        /// <summary>
        /// 操作类型
        /// </summary>
        public PatientOperateCommandEnum CommandEnum { get; }
    }
}
