/*
 * Converts between supplier DTOs and supplier POCOs in both directions, one at a time or as lists.
 * It uses the shared GlobalConfig mapper and the nested Profile that GlobalConfig registers.
 */
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using System;
using System.Collections.Generic;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public class LieferantConverter
    {
        public static LieferantPoco Convert(LieferantDtoV1 dto)
        {
            return GlobalConfig.Mapper.Map<LieferantPoco>(dto);
        }

        public static List<LieferantPoco> Convert(List<LieferantDtoV1> dto)
        {
            return GlobalConfig.Mapper.Map<List<LieferantPoco>>(dto);
        }

        public static LieferantDtoV1 Convert(LieferantPoco dto)
        {
            return GlobalConfig.Mapper.Map<LieferantDtoV1>(dto);
        }

        public static List<LieferantDtoV1> Convert(List<LieferantPoco> dto)
        {
            return GlobalConfig.Mapper.Map<List<LieferantDtoV1>>(dto);
        }

        internal class Profile : AutoMapper.Profile
        {
            public Profile()
            {
                // The DTO's Name feeds LieferantName, and every mapped POCO gets IsKeyOnly false.
                // Id is ignored, so it keeps the POCO's default value. ReverseMap adds the
                // POCO-to-DTO map that the last two Convert overloads use.
                CreateMap<LieferantDtoV1, LieferantPoco>()
                    .ForMember(poco => poco.LieferantName, mopts => mopts.MapFrom(dto => dto.Name))
                    .ForMember(poco => poco.IsKeyOnly, mopts => mopts.MapFrom(dto => false))
                    .ForMember(poco => poco.Id, mopts => mopts.Ignore())
                    .ReverseMap()
                    ;
            }
        }
    }
}
