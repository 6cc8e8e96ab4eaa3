/*
 * Maps article-demand DTOs to POCOs through the shared AutoMapper instance in GlobalConfig. The
 * single-item and list overloads both depend on GlobalConfig registering the nested Profile.
 */
using AutoMapper;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using System;
using System.Collections.Generic;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public static class ArtikelNachfrageConverter
    {
        public static ArtikelNachfragePoco Convert(ArtikelNachfrageDtoV1 dto)
        {
            return GlobalConfig.Mapper.Map<ArtikelNachfragePoco>(dto);
        }
        public static List<ArtikelNachfragePoco> Convert(List<ArtikelNachfrageDtoV1> dto)
        {
            return GlobalConfig.Mapper.Map<List<ArtikelNachfragePoco>>(dto);
        }

        internal class Profile : AutoMapper.Profile
        {
            public Profile()
            {
                // Kopf becomes a new backlog header that holds only the article's PZN as text, so
                // dto.Artikel must be non-null. Every mapped item gets Id -1 and IsKeyOnly false,
                // and the remaining members map by matching name.
                CreateMap<ArtikelNachfrageDtoV1, ArtikelNachfragePoco>()
                    .ForMember(poco => poco.Kopf, mopts => mopts.MapFrom(dto => new RueckstandKopfPoco { PZN = dto.Artikel.PZN.ToString() }))
                    .ForMember(poco => poco.Id, mopts => mopts.MapFrom(dto => -1))
                    .ForMember(poco => poco.IsKeyOnly, mopts => mopts.MapFrom(dto => false))
                    ;
            }
        }
    }
}
