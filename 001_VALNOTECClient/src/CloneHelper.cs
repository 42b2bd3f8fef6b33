/*
 * Copies objects in two ways: PatientcaseDto through an AutoMapper map from the type to itself,
 * and any type through a JSON round trip with Newtonsoft.Json.
 */
using AutoMapper;
using VALNOTEC.Core.Models;
using Newtonsoft.Json;

namespace VALNOTEC.Client
{
    public static class CloneHelper
    {
        private static readonly IMapper mapper;

        /// <summary>
        /// The mapper is built once here and shared by every MapClone call.
        /// </summary>
        static CloneHelper()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<PatientcaseDto, PatientcaseDto>();
            });
            mapper = config.CreateMapper();
        }

        public static PatientcaseDto MapClone(this PatientcaseDto source)
        {
            return mapper.Map<PatientcaseDto>(source);
        }

        public static T DeepCopy<T>(this T objectToCopy)
        {
            if (objectToCopy == null) { return default(T); }
            var deserializeSettings = new JsonSerializerSettings
            {
                //始终创建新对象替换现有值
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            // Ignore leaves self-referencing members out of the JSON, so they come back as default
            // values in the copy instead of making serialization throw.
            var settings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(objectToCopy, settings), deserializeSettings);
        }
    }
}
