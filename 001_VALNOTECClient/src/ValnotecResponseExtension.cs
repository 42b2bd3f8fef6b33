/*
 * Gives plain and generic service responses a guard that throws HttpResposeStatusException,
 * carrying the status code and message, whenever StatusCode differs from ConstValue.SuccessCode.
 */
using VALNOTEC.Core.Models;

namespace VALNOTEC.Client
{
    public static class ValnotecResponseExtension
    {
        /// <summary>
        /// 确保接口状态正常
        /// </summary>
        /// <exception cref="HttpResposeStatusException"></exception>
        /// <param name="response"></param>
        public static void EnsureSuccessStatusCode(this ValnotecResponse response)
        {
            // This is an exact string match: only "000000" passes, so FailedCode, any other code
            // and a null StatusCode all throw.
            if (response.StatusCode != ConstValue.SuccessCode)
            {
                throw new HttpResposeStatusException(response.StatusCode, response.StatusMessage);
            }
        }

        /// <summary>
        /// 确保接口状态正常
        /// </summary>
        /// <exception cref="HttpResposeStatusException"></exception>
        /// <param name="response"></param>
        public static void EnsureSuccessStatusCode<T>(this ValnotecResponse<T> response)
        {
            if (response.StatusCode != ConstValue.SuccessCode)
            {
                throw new HttpResposeStatusException(response.StatusCode, response.StatusMessage);
            }
        }
    }
}
