/*
 * Holds one device's endpoint, credentials, login id and the native device-info struct. Equality
 * covers only the endpoint and credentials.
 */
using System;

namespace ObvoDex.HikLibrary.Wpf
{
    using static CHCNetSDK;

    public class DvrDevice
    {
        /// <summary>
        /// This is a field rather than a property because the login call passes it by ref so the
        /// SDK can fill it in, and a property cannot be passed by ref.
        /// </summary>
        public NET_DVR_DEVICEINFO_V30 deviceInfo;
        public string UserName { get; set; }
        public string UserPwd { get; set; }
        public string IPAddress { get; set; }
        public int DPort { get; set; }

        public int LoginId { get; set; }

        /// <summary>
        /// LoginId is left out, so two logins to the same device with the same credentials compare
        /// equal. A non-DvrDevice argument falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var device = obj as DvrDevice;
            if (device != null)
            {
                return this.UserName == device.UserName
                    &&this.UserPwd==device.UserPwd
                    &&this.IPAddress == device.IPAddress
                    &&this.DPort == device.DPort;
            }
            return base.Equals(obj);

        }

        public override int GetHashCode()
        {
            // This uses the same four members as Equals, so equal devices produce equal hash
            // codes.
            return HashCode.Combine(UserName, UserPwd, IPAddress, DPort);
        }

        public DvrDevice(string ip,int port,string userName,string userPassword)
        {
            this.IPAddress = ip;
            this.DPort = port;
            this.UserName = userName;
            this.UserPwd = userPassword;
            deviceInfo =new NET_DVR_DEVICEINFO_V30 { };
        }
    }
}
