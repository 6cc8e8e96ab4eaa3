/*
 * Holds one process-wide AutoMapper instance, built on the first access of Mapper from the demand
 * and supplier converter profiles.
 */
using AutoMapper;
using AutoMapper.Configuration;
using System;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public class GlobalConfig
    {
        /// <summary>
        /// With PublicationOnly, concurrent first reads may each run the factory, and the first
        /// result is kept. A failed build is not cached, so the next access tries again.
        /// </summary>
        private static readonly Lazy<IMapper> _mapperLazy = new Lazy<IMapper>(() =>
        {
            var config = CreateMapperConfig();
            // Throws if any registered map leaves a destination member unmapped, so a
            // misconfigured profile fails on first use.
            config.AssertConfigurationIsValid();
            config.CompileMappings();
            return config.CreateMapper();
        }, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static IMapper Mapper => _mapperLazy.Value;

        private static MapperConfiguration CreateMapperConfig()
        {
            return new MapperConfiguration(cfg =>
            {
                // A new converter Profile must be added here, or Map calls for its types fail at
                // runtime.
                cfg.AddProfile<ArtikelNachfrageConverter.Profile>();
                cfg.AddProfile<LieferantConverter.Profile>();
            });
        }
    }
}
