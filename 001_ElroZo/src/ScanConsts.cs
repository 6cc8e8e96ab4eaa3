/*
 * Holds scan-mode codes, default brightness offsets, and settable static offsets shared by the
 * whole process.
 */
using System;

namespace ElroZo
{
	public static class ScanConsts
	{
		public const Int32 SCAN_NORMAL = 0;
		public const Int32 SCAN_DUNKEL = 1;
		public const Int32 SCAN_HELL = 2;

		public const Int32 DEFAULT_HELLIGKEIT_OFFSET = 0;
		public const Int32 DEFAULT_HELLIGKEIT_OFFSET_LIGHT = 100;
		public const Int32 DEFAULT_HELLIGKEIT_OFFSET_DARK = -70;


		/// <summary>
		/// These start at 0 until assigned and are not filled from the DEFAULT_ constants.
		/// </summary>
		public static Int32 HelligkeitOffset { get; set; }
		public static Int32 HelligkeitOffsetLight { get; set; }
		public static Int32 HelligkeitOffsetDark { get; set; }
	}
}
