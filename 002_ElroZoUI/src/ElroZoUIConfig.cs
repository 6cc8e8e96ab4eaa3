using System;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace ElroZo.UI
{
	/// <summary>
	/// Einstellungen der Dokumentenanzeige. Die LoggerFactory ist die von ElroZo (ElroZoConfig).
	/// </summary>
	public static class ElroZoUIConfig
	{
		private static string _installationFolder;

		public static ILoggerFactory LoggerFactory
		{
			get { return ElroZoConfig.LoggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance; }
			set { ElroZoConfig.LoggerFactory = value; }
		}

		/// <summary>
		/// Installationsverzeichnis der Anwendung (dort liegt z. B. Pdf.js); ohne Angabe das Verzeichnis des Programms.
		/// </summary>
		public static string InstallationFolder
		{
			get
			{
				if (_installationFolder != null)
					return _installationFolder;
				var entry = Assembly.GetEntryAssembly();
				return entry == null ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(entry.Location);
			}
			set { _installationFolder = value; }
		}
	}
}
