/*
 * Holds process-wide scan settings as static properties (rotation choice, backup import folder,
 * default scanner and others), along with document-type enums and fixed German status texts.
 * Values are set and read globally, with no locking.
 */
using System;

namespace ElroZo
{
    public static class DocumentConsts
    {
        /// <summary>
        /// The explicit values 0 to 2 fix the numbers this enum has when stored or compared as int.
        /// </summary>
        public enum DocumentRotateAuswahl
        {
            AlleDokumente = 0,
            AlleDokumenteAusserRezepte = 1,
            KeineGeraderichtung = 2,
        }

        public static DocumentRotateAuswahl Rotate { get; set; }
        public static int DokumentenEinzug { get; set; }
        public static String ImportVerzeichnisBackup { get; set; }

        public enum DokumentenTyp
        {
            Xps,
            Tiff
        }

        public static String DefaultScanner { get; set; }
        public static String DefaultScannerName { get; set; }

        public const String KEINE_VORSCHAU = "Vorschau nicht unterstützt";
        public const String BELEG_ZUGEORDNET = "zum Beleg zugeordnet";
        public const String BELEG_WARTESCHLANGE = "in der Warteschlange";
    }
}
