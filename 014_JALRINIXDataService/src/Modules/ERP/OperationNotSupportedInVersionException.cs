/*
 * An exception that records the version number in which a called operation is unavailable and,
 * optionally, the version that supports it. Both values are built into the message text and
 * exposed as properties. The serialization constructor and GetObjectData store and read both
 * values under their property names, so they survive a serialization round trip.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.DataService.Modules.ERP
{
    /// <summary>
    /// This exception is thrown when a called operation (Api Methode) is not supported by the current selected
    /// Apothekensoftware version.
    /// </summary>
    [Serializable]
    public class OperationNotSupportedInVersionException : Exception
    {
        /// <summary>
        /// With notInVersion 3 and message "X" the text becomes "Operation not supported in 3. X";
        /// SupportedInVersion stays null.
        /// </summary>
        public OperationNotSupportedInVersionException(int notInVersion, string message) : base($"Operation not supported in {notInVersion}. {message}")
        {
            Version = notInVersion;
        }

        /// <summary>
        /// With notInVersion 3, supportedInVersion 5 and message "X" the text becomes "Operation
        /// not supported in 3 (supported in 5). X".
        /// </summary>
        public OperationNotSupportedInVersionException(int notInVersion, int supportedInVersion, string message) : base($"Operation not supported in {notInVersion} (supported in {supportedInVersion}). {message}")
        {
            Version = notInVersion;
            SupportedInVersion = supportedInVersion;
        }

        public OperationNotSupportedInVersionException(int notInVersion, string message, Exception innerException) : base($"Operation not supported in {notInVersion}. {message}", innerException)
        {
            Version = notInVersion;
        }

        public OperationNotSupportedInVersionException(int notInVersion, int supportedInVersion, string message, Exception innerException) : base($"Operation not supported in {notInVersion} (supported in {supportedInVersion}). {message}", innerException)
        {
            Version = notInVersion;
            SupportedInVersion = supportedInVersion;
        }

        protected OperationNotSupportedInVersionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Version = (int) info.GetValue(nameof(Version), typeof(int));
            // Read as int? so that a null stored by GetObjectData comes back as null.
            SupportedInVersion = (int?) info.GetValue(nameof(SupportedInVersion), typeof(int?));
        }

        public int Version { get; }

        /// <summary>
        /// Null when one of the constructors without supportedInVersion was used.
        /// </summary>
        public int? SupportedInVersion { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue(nameof(Version), Version);
            // The explicit type int? lets a null value be stored and later read back by the
            // serialization constructor.
            info.AddValue(nameof(SupportedInVersion), SupportedInVersion, typeof(int?));
        }
    }
}
