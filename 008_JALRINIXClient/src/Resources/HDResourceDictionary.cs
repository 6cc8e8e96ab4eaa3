/*
 * Registers named symbols with a WPF view resource factory, each bound to a lookup in the
 * application's resources. The public constants are the symbol keys callers use, while the strings
 * passed to FindResource are resource keys, which differ from the symbol names. The lookups run
 * when a factory method is invoked, not at registration, so the resources only need to exist by
 * then.
 */
using QUAVABEX.UI.Resources;
using System.Windows;
using System.Windows.Media;

namespace JALRINIX.Client.Resources
{
    public static class HDResourceDictionary
    {
        /// <summary>
        /// Each value is the key under which a factory method is registered, so callers using a raw
        /// string instead of the constant must match it exactly.
        /// </summary>
        public const string EvidenzGlockeSymbol = "evidenzGlocke";
        public const string ZusammenfuehrenSymbol = "zusammenfuehren";
        public const string NachrichtSymbol = "NachrichtSymbol";
        public const string RetoureExportierenSymbol = "RetoureExportierenSymbol";
        public const string FilterSymbol = "FilterSymbol";
        public const string AufhebenSymbol = "AufhebenSymbol";
        public const string RueckstaendeSymbol = "RueckstaendeSymbol";
        public const string EinstellungSymobl = "EinstellungSymobl";
        public const string DateiLadenSymbol = "DateiLadenSymbol";
        public const string AugeSymbol = "AugeSymbol";
        public const string BearbeitenSymbol = "BearbeitenSymbol";
        public const string WarningSymbol = "WarningSymbol";
        public const string AktionenSymbol = "AktionenSymbol";

        /// <summary>
        /// Only the bell symbol gets both a brush and a geometry; every other symbol gets only a
        /// geometry. FindResource throws when a key is absent at call time, while the as cast
        /// yields null when the resource exists but has another type.
        /// </summary>
        public static void AddViewResourceFactoriesWpf(ViewResourceFactoryWPF wpfResourceFactory)
        {
            wpfResourceFactory.AddBrushFactoryMethod(EvidenzGlockeSymbol, () => Application.Current.FindResource("brushButtonEvidenz") as Brush)
                              .AddGeometryFactoryMethod(EvidenzGlockeSymbol, () => Application.Current.FindResource("geomEvidenz") as Geometry)
                              .AddGeometryFactoryMethod(ZusammenfuehrenSymbol, () => Application.Current.FindResource("imgZusammenfuehren") as Geometry)
                              .AddGeometryFactoryMethod(NachrichtSymbol, () => Application.Current.FindResource("IconNachricht") as Geometry)
                              .AddGeometryFactoryMethod(RetoureExportierenSymbol, () => Application.Current.FindResource("IconAbmelden") as Geometry)
                              .AddGeometryFactoryMethod(FilterSymbol, () => Application.Current.FindResource("imgFilter") as Geometry)
                              .AddGeometryFactoryMethod(AufhebenSymbol, () => Application.Current.FindResource("imgAufheben") as Geometry)
                              .AddGeometryFactoryMethod(RueckstaendeSymbol, () => Application.Current.FindResource("geomRueckstand") as Geometry)
                              .AddGeometryFactoryMethod(EinstellungSymobl, () => Application.Current.FindResource("IconEinstellungen") as Geometry)
                              .AddGeometryFactoryMethod(DateiLadenSymbol, () => Application.Current.FindResource("imgDokumentLaden") as Geometry)
                              .AddGeometryFactoryMethod(AugeSymbol, () => Application.Current.FindResource("geomAuge") as Geometry)
                              .AddGeometryFactoryMethod(BearbeitenSymbol, () => Application.Current.FindResource("geomBearbeiten") as Geometry)
                              .AddGeometryFactoryMethod(WarningSymbol, () => Application.Current.FindResource("geomWarndreieckMitStrich") as Geometry)
                              .AddGeometryFactoryMethod(AktionenSymbol, () => Application.Current.FindResource("geomProzent") as Geometry)
                              ;

        }
    }
}
