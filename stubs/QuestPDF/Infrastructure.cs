// Stand-in for the QuestPDF package, which no registry here serves: only the types and members that
// ALMERO.Belge calls, written from those calls. Drawing, fonts, PDF and PNG go to SkiaSharp.
using SkiaSharp;

namespace QuestPDF
{
    /// <summary>Global settings; a document cannot be generated before <see cref="License"/> is set.</summary>
    public static class Settings
    {
        public static Infrastructure.LicenseType? License { get; set; }
        public static bool UseEnvironmentFonts { get; set; } = true;
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }

    public enum Unit { Point, Millimetre, Centimetre }

    public enum ImageFormat { Png }

    public sealed class ImageGenerationSettings
    {
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
        public int RasterDpi { get; set; } = 144;
    }

    public sealed class DocumentMetadata
    {
        public string? Title { get; set; }
        public string? Author { get; set; }
        public string? Subject { get; set; }
        public string? Creator { get; set; }
        public string? Producer { get; set; }
        public string? Language { get; set; }
        public DateTimeOffset CreationDate { get; set; } = DateTimeOffset.Now;
        public DateTimeOffset ModifiedDate { get; set; } = DateTimeOffset.Now;
    }

    public readonly struct Color
    {
        internal readonly SKColor Sk;
        private Color(SKColor sk) => Sk = sk;

        /// <summary>#RGB, #RRGGBB or #AARRGGBB.</summary>
        public static Color FromHex(string hex) => new(SKColor.Parse(hex));
        public static Color FromRGB(byte red, byte green, byte blue) => new(new SKColor(red, green, blue));
    }

    /// <summary>A decoded raster image (PNG, JPEG); bytes that do not decode throw.</summary>
    public sealed class Image
    {
        internal readonly SKImage Sk;
        private Image(SKImage sk) => Sk = sk;

        public static Image FromBinaryData(byte[] data) =>
            new(SKImage.FromEncodedData(data) ?? throw new ArgumentException("The image data cannot be decoded.", nameof(data)));
    }

    public interface IDocument { }

    public interface IDocumentContainer
    {
        void Page(Action<Fluent.PageDescriptor> handler);
    }

    public interface IContainer { }

    /// <summary>Text style; every unset value is taken from the style beneath it.</summary>
    public sealed record TextStyle
    {
        internal string[]? Families { get; init; }
        internal float? Size { get; init; }
        internal Color? Color { get; init; }
        internal int? Weight { get; init; }
        internal bool? Italic { get; init; }
        internal float? LineHeight { get; init; }
        internal float? LetterSpacing { get; init; }

        internal TextStyle Over(TextStyle top) => new()
        {
            Families = top.Families ?? Families,
            Size = top.Size ?? Size,
            Color = top.Color ?? Color,
            Weight = top.Weight ?? Weight,
            Italic = top.Italic ?? Italic,
            LineHeight = top.LineHeight ?? LineHeight,
            LetterSpacing = top.LetterSpacing ?? LetterSpacing,
        };
    }

    internal static class Units
    {
        internal static float Pt(this float value, Unit unit) => unit switch
        {
            Unit.Millimetre => value * 72f / 25.4f,
            Unit.Centimetre => value * 72f / 2.54f,
            _ => value,
        };
    }
}

namespace QuestPDF.Helpers
{
    using QuestPDF.Infrastructure;

    public static class Colors
    {
        public static readonly Color White = Color.FromHex("#FFFFFF");
    }

    /// <summary>Page size in points.</summary>
    public readonly record struct PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static readonly PageSize A4 = new(210f.Pt(Unit.Millimetre), 297f.Pt(Unit.Millimetre));

        public static PageSize Landscape(this PageSize size) => new(size.Height, size.Width);
    }
}
