using AutoMapper;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;

namespace VALNOTEC.Client
{
    /// <summary>
    /// Maps case detail, summary, server listing and index entries to PatientcaseTiny; members with
    /// matching names map by convention.
    /// </summary>
    public class PatientcaseMapperProfile : Profile
    {
        public PatientcaseMapperProfile()
        {
            // map from detail to summary 
            CreateMap<PatientcaseDetailDto, PatientcaseDto>()
                .ReverseMap();

            // map from detail to tiny 
            CreateMap<PatientcaseDetailDto, Models.PatientcaseTiny>()
                .ForMember(dd => dd.Name, map => map.MapFrom(ff => ff.CaseName))
                .ForMember(dd => dd.Author, map => map.MapFrom(ff => ff.UserName))
                ;
            // map from summary to tiny 
            CreateMap<PatientcaseDto, Models.PatientcaseTiny>()
                .ForMember(dd => dd.Name, map => map.MapFrom(ff => ff.CaseName))
                .ForMember(dd => dd.Author, map => map.MapFrom(ff => ff.UserName))
                ;
            // map from PatientDirPatientcase to tiny 
            CreateMap<PatientDirPatientcase, Models.PatientcaseTiny>()
                .ForMember(dd => dd.Name, map => map.MapFrom(ff => ff.CaseName))
                ;
            // map from LocalMetaCacheInfo to tiny 
            CreateMap<Models.LocalMetaCacheInfo, Models.PatientcaseTiny>();
            CreateMap<PatientcaseDto, PatientCaseForMp4Download>().ReverseMap();
        }
    }
}
