using SkiaSharp;

namespace ALMERO.Belge;

/// <summary>Metnin çizildiği yazı tipiyle genişliği; otomatik tablo genişlikleri bununla ölçülür.</summary>
internal static class MetinOlcer
{
    private static readonly SKTypeface Normal = YaziTipi(SKFontStyle.Normal);
    private static readonly SKTypeface Kalin = YaziTipi(SKFontStyle.Bold);

    /// <summary>Width in points at the given size, normal or bold.</summary>
    public static float Genislik(string metin, float boyut, bool kalin)
    {
        using var font = new SKFont(kalin ? Kalin : Normal, boyut) { Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None };
        return font.MeasureText(metin ?? string.Empty);
    }

    /// <summary>
    /// The first of BelgeCizici's families that the system has, else its default font, as drawn.
    /// </summary>
    private static SKTypeface YaziTipi(SKFontStyle stil) =>
        BelgeCizici.YaziTipleri.Select(ad => SKFontManager.Default.MatchFamily(ad, stil)).FirstOrDefault(t => t != null)
        ?? SKTypeface.FromFamilyName(null, stil) ?? SKTypeface.Default;
}
