/*
 * Encodes whether a sync action can run as a bit pattern. Zero means supported, bit 0x20 marks
 * reasons it cannot run now, bit 0x40 marks actions the ERP type or version cannot do, and bit
 * 0x80 marks fallback values. Within a group, the low two bits pick the reason, and most names are
 * aliases that share one of these values. The extension methods classify a value either by exact
 * zero or by testing the group bit with HasFlag.
 */
using System;

namespace JALRINIX.Contracts.SyncService.Data
{
    /// <summary>
    /// Represents an API capability aka. sync action support.
    /// </summary>
    [Flags]
    public enum SyncActionSupportEnum
    {
        /// <summary>
        /// Zero is the only supported value and every alias here shares it; HasFlag(Supported)
        /// would be true for any value, which is why IsSupported compares for equality instead.
        /// </summary>
        Supported = 0x00, // 00000000
        Yes = Supported,
        None = Supported,
        Auto = Supported,
        ErpHCL = Supported,

        /// <summary>
        /// The low two bits select the reason under bit 0x20, e.g. Failed = 0x20 | 0x03 = 0x23.
        /// </summary>
        Unavailable = 0x20, // 00100000
        NotWhileNachtmodus = Unavailable | 0x01, // 00100001
        NoSettingsIncorrect = Unavailable | 0x02, // 00100010
        Failed = Unavailable | 0x03, // 00100011
        CallFailure = Failed,
        /// <summary>
        /// Aliases add no new values, so ToString on a value with several names may return any one
        /// of them.
        /// </summary>
        NachtmodusAktiv = NotWhileNachtmodus,
        NightModeActive = NotWhileNachtmodus,
        NACHTMODUSAKTIV = NotWhileNachtmodus,
        NightRunning = NotWhileNachtmodus,
        CallNotSupportedInNightMode = NotWhileNachtmodus,
        FlagPrevents = NotWhileNachtmodus,
        AbrufenNichtMoeglich = NoSettingsIncorrect,
        DISABLED = NoSettingsIncorrect,
        ERPIncorrectlyConfigured = NoSettingsIncorrect,
        NoSyncServiceEndpoint = NoSettingsIncorrect,
        ConfigurationPrevents = NoSettingsIncorrect,
        SyncNotActive = NoSettingsIncorrect,

        /// <summary>
        /// The same low-bit scheme applies under 0x40, e.g. NoNotInThisErpVersion = 0x40 | 0x02 =
        /// 0x42.
        /// </summary>
        NoNotPossible = 0x40, // 01000000
        NoNotInThisErpType = NoNotPossible | 0x01, // 01000001
        NoNotInThisErpVersion = NoNotPossible | 0x02, // 01000010
        NoOpInThisErpType = NoNotPossible | 0x03, // 01000011
        NotCompatible = NoNotInThisErpType,
        ERPTypeNotSupported = NoNotInThisErpType,
        PARAMETERERROR = NoNotInThisErpType,
        WawiNichtUnterstuetzt = NoNotInThisErpType,
        NotSupported = NoNotInThisErpVersion,
        NOTSUPPORTED = NoNotInThisErpVersion,
        ERPVersionNotSupported = NoNotInThisErpVersion,
        ErpServerVersionTooOld = NoNotInThisErpVersion,
        WawiNichtUnterstuetztAberUpdateVerfuegbar = NoNotInThisErpVersion,
        ErpNoSaveData = NoOpInThisErpType,

        /// <summary>
        /// Fallback capabilities by WaWi type, used when the server cannot be asked. Bit 0x80
        /// keeps them apart from the Unavailable and NoNotPossible checks.
        /// </summary>
        ErpWawiPrio = 0x81, // 10000001
        WawiAll = 0x82, // 10000010
        ErpAvsAktionCancel = 0x83 // 10000011
    }

    public static class SyncActionSupportEnumExtensions
    {
        /// <summary>
        /// True only for exact zero, so any value with a bit set, including the 0x80 fallbacks, is
        /// not supported.
        /// </summary>
        public static bool IsSupported(this SyncActionSupportEnum thiz)
        {
            return thiz == SyncActionSupportEnum.Supported;
        }

        public static bool IsUnavailable(this SyncActionSupportEnum thiz)
        {
            // Tests bit 0x20 alone: Failed (0x23) passes, while NoOpInThisErpType (0x43) and
            // ErpWawiPrio (0x81) do not.
            return thiz.HasFlag(SyncActionSupportEnum.Unavailable);
        }

        public static bool IsNoNotPossible(this SyncActionSupportEnum thiz)
        {
            // Tests bit 0x40 alone: NotSupported (0x42) passes, while Failed (0x23) and WawiAll
            // (0x82) do not.
            return thiz.HasFlag(SyncActionSupportEnum.NoNotPossible);
        }
    }
}
