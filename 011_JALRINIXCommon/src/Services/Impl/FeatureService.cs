/*
 * Decides whether a feature flag is active in the current release channel, which is read from the
 * settings service on every call. Each flag has a FeatureMode in a static table, and a flag is on
 * when its mode is at or below the channel's mode. Disabled is the highest value, so it is on in
 * no channel. Flags missing from the table throw in Dev and Test and otherwise count as Dev-only.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    public class FeatureService : IFeatureService
    {
        private readonly ILogger _logger;
        private readonly IEinstellungenService _einstellungenService;

        /// <summary>
        /// Hier die Feature-Flags eintragen und einen Feature-Mode festlegen.
        /// Ein Feature ist im aktuell eingestellten Channel aktiv, wenn sein Feature-Mode in diesem Bereich liegt:
        /// Channel       | von mode | bis mode
        /// Dev           | prod     | dev
        /// Test          | prod     | test
        /// Beta          | prod     | beta
        /// Praesentation | prod     | praes
        /// Produktion    | prod     | prod
        /// 
        /// Um ein Feature auszuschalten, FeatureMode auf Disabled setzen.
        /// </summary>
        private static readonly IReadOnlyDictionary<FeatureFlag, FeatureConfig> _enabledFeatures =
            new Dictionary<FeatureFlag, FeatureConfig> {
                {FeatureFlag.Rueckstaende,    new FeatureConfig { FeatureMode = FeatureMode.Prod}},
                {FeatureFlag.Rueckrufe,       new FeatureConfig { FeatureMode = FeatureMode.Prod}},
                {FeatureFlag.FibuExport,      new FeatureConfig { FeatureMode = FeatureMode.Dev}},
                {FeatureFlag.Aktionen,        new FeatureConfig { FeatureMode = FeatureMode.Prod }},
                {FeatureFlag.DocArchive,      new FeatureConfig { FeatureMode = FeatureMode.Prod }}
            };

        public FeatureService(ILogger logger, IEinstellungenService einstellungenService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
        }

        /// <summary>
        /// Numeric order matters: IsEnabled compares modes with &lt;=, so reordering the values
        /// changes which channels see a feature.
        /// </summary>
        public enum FeatureMode
        {
            Prod = 0,
            Beta = 1,
            Praes = 2,
            Test = 3,
            Dev = 4,
            Disabled = 5
        }

        public class FeatureConfig
        {
            public FeatureMode FeatureMode;
        }

        private FeatureConfig GetFeatureConfig(FeatureFlag flag, string channel)
        {
            if (!_enabledFeatures.ContainsKey(flag)) {
                _logger.LogError("Das Feature {0} wurde nicht in {1} gefunden!", flag, nameof(_enabledFeatures));
                // A missing entry throws only for the channels "Dev" and "Test"; every other
                // channel gets null, which IsEnabled reads as Dev.
                switch (channel)
                {
                    case "Dev":
                    case "Test":
                        throw new NotSupportedException(
                            $"Das Feature-Flag {flag} wurde noch nicht in {nameof(_enabledFeatures)} eingefügt. " +
                            "Bitte einfügen, sonst kommt es eventuell zu Merge-Konflikten.");
                    default:
                        return null;
                }
            }

            return _enabledFeatures[flag];
        }

        public bool IsEnabled(FeatureFlag flag)
        {
            var currentChannel = _einstellungenService.GetEinstellungen().Channel;
            var featureConfig = GetFeatureConfig(flag, currentChannel);
            // For a missing flag under channel "Beta", the mode becomes Dev (4), and 4 <= Beta (1)
            // fails, so the feature is off.
            var featureMode = featureConfig == null ? FeatureMode.Dev : featureConfig.FeatureMode;

            // Channel strings are matched exactly. FibuExport (Dev, 4) is on in "Dev" because 4 <=
            // 4, and off in "Test" because 4 <= 3 fails. Any unlisted channel string yields false.
            switch (currentChannel)
            {
                case "Dev":
                    return featureMode <= FeatureMode.Dev;
                case "Test":
                    return featureMode <= FeatureMode.Test;
                case "Beta":
                    return featureMode <= FeatureMode.Beta;
                case "Praes":
                    return featureMode <= FeatureMode.Praes;
                case "Prod":
                    return featureMode <= FeatureMode.Prod;
                default:
                    return false;
            }
        }
    }
}
