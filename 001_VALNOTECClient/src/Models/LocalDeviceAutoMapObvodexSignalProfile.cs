/*
 * Configures AutoMapper to turn a locally configured device into a signal description, so local
 * devices can be listed beside server signals.
 */
using AutoMapper;
using VALNOTEC.Models;
 

namespace VALNOTEC.Client.Models
{
    public class LocalDeviceAutoMapObvodexSignalProfile : Profile
    {
        public LocalDeviceAutoMapObvodexSignalProfile()
        {
            CreateMap<LocalDeviceInfo, ObvoDexSignalInfo>()
               .ForMember(d => d.IpAddress, opt => opt.MapFrom(s => s.IPAddress))
               .ForMember(d => d.Port, opt => opt.MapFrom(s => s.DPort))
               .ForMember(d => d.DeviceName, opt => opt.MapFrom(s => s.DeviceName))
               .ForMember(d => d.UserName, opt => opt.MapFrom(s => s.DUserName))
               .ForMember(d => d.Channel, opt => opt.MapFrom(s => s.DCannel))
               .ForMember(d => d.Password, opt => opt.MapFrom(s => s.DPassword))
               .ForMember(d => d.CatheterRoomName, opt => opt.MapFrom(s => "本地信号"))
               ;

        }
    }
}
