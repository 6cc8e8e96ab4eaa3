using System.Windows;
using System.Windows.Media;
using QUAVABEX.UI.Resources;

namespace JALRINIX.Client.Documents
{
    /// <summary>
    /// Shared part of the document UI configs: each registers the icons of its document kinds
    /// under "&lt;prefix&gt;.&lt;kind&gt;". The WPF set gives the brushes of the application
    /// resources, the VCL set the same icons as geometry-free brushes under the short VCL names,
    /// optionally with the edit symbol. Resources are looked up only when a key is asked for.
    /// </summary>
    internal static class DocumentUiConfigHelper
    {
        internal static void AddBrushes(ViewResourceFactoryWPF factory, string prefix, params (string Kind, string ResourceKey)[] icons)
        {
            foreach (var (kind, resourceKey) in icons)
                factory.AddBrushFactoryMethod(prefix + "." + kind, () => Application.Current.TryFindResource(resourceKey) as Brush);
        }

        internal static void AddEditing(ViewResourceFactoryWPF factory, string prefix)
        {
            factory.AddGeometryFactoryMethod(prefix + ".Bearbeiten", () => Application.Current.TryFindResource("geomBearbeiten") as Geometry);
        }
    }
}

namespace EDocument.UI
{
    using JALRINIX.Client.Documents;

    /// <summary>Icons of the incoming documents: Rechnung, Gutschrift, Lieferschein, Sammelrechnung, Sammelgutschrift.</summary>
    public static class EDocumentUiConfig
    {
        public const string Prefix = "EDocument";

        public static void AddViewResourcesVCL(ViewResourceFactoryWPF factory, bool withEditing = false)
        {
            DocumentUiConfigHelper.AddBrushes(factory, Prefix + ".VCL", ("RG", "brushRGDoc"), ("GS", "brushGSDoc"), ("LS", "brushLSDoc"), ("SR", "brushSRDoc"), ("SG", "brushSGDoc"));
            if (withEditing)
                DocumentUiConfigHelper.AddEditing(factory, Prefix + ".VCL");
        }

        public static void AddViewResourcesForWPF(ViewResourceFactoryWPF factory)
        {
            DocumentUiConfigHelper.AddBrushes(factory, Prefix, ("Rechnung", "brushRGDoc"), ("Gutschrift", "brushGSDoc"), ("Lieferschein", "brushLSDoc"), ("Sammelrechnung", "brushSRDoc"), ("Sammelgutschrift", "brushSGDoc"));
        }
    }
}

namespace IDocument.UI
{
    using JALRINIX.Client.Documents;

    /// <summary>Icons of the imported files: CSV, ZIP, Bestellung and other files.</summary>
    public static class IDocumentUiConfig
    {
        public const string Prefix = "IDocument";

        public static void AddViewResourcesVCL(ViewResourceFactoryWPF factory, bool withEditing = false)
        {
            DocumentUiConfigHelper.AddBrushes(factory, Prefix + ".VCL", ("CSV", "brushCSVDoc"), ("ZIP", "brushZIPDoc"), ("BST", "brushBSTDoc"), ("OTHER", "brushOtherDoc"));
            if (withEditing)
                DocumentUiConfigHelper.AddEditing(factory, Prefix + ".VCL");
        }

        public static void AddViewResourcesForWPF(ViewResourceFactoryWPF factory)
        {
            DocumentUiConfigHelper.AddBrushes(factory, Prefix, ("Csv", "brushCSVDoc"), ("Zip", "brushZIPDoc"), ("Bestellung", "brushBSTDoc"), ("Sonstige", "brushOtherDoc"));
        }
    }
}

namespace TDocument.UI
{
    using JALRINIX.Client.Documents;

    /// <summary>Icons of the delivery documents: Alphaschein, Tageslieferschein and the article marks Gift, Alkohol, Gefahr.</summary>
    public static class TDocumentUiConfig
    {
        public const string Prefix = "TDocument";

        public static void AddViewResourcesVCL(ViewResourceFactoryWPF factory, bool withEditing = false)
        {
            DocumentUiConfigHelper.AddBrushes(factory, Prefix + ".VCL", ("ALPHA", "brushAlphaDoc"), ("TL", "brushTLDoc"), ("GIFT", "brushGiftDoc"), ("ALK", "brushAlkDoc"), ("GEFAHR", "brushGefahrDoc"));
            if (withEditing)
                DocumentUiConfigHelper.AddEditing(factory, Prefix + ".VCL");
        }

        public static void AddViewResourcesForWPF(ViewResourceFactoryWPF factory)
        {
            DocumentUiConfigHelper.AddBrushes(factory, Prefix, ("Alphaschein", "brushAlphaDoc"), ("Tageslieferschein", "brushTLDoc"), ("Gift", "brushGiftDoc"), ("Alkohol", "brushAlkDoc"), ("Gefahr", "brushGefahrDoc"));
        }
    }
}
