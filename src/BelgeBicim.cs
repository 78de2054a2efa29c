using System.Globalization;

namespace ALMERO.Belge;

/// <summary>Başlık, tarih ve dosya adı biçimleri.</summary>
public static class BelgeBicim
{
    private static readonly CultureInfo Turkce = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>Türkçe kurallarla büyük harf: i → İ, ı → I.</summary>
    public static string Buyuk(string metin) => metin.ToUpper(Turkce);

    /// <summary>dd.MM.yyyy</summary>
    public static string Tarih(DateTime tarih) => tarih.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

    /// <summary>dd.MM.yyyy HH:mm</summary>
    public static string TarihSaat(DateTime tarih) => tarih.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);

    /// <summary><c>{Başlık}_{Belge no}.pdf</c>; numara yoksa <c>{Başlık}.pdf</c>.</summary>
    public static string DosyaAdi(string baslik, string? belgeNo) =>
        GuvenliDosyaAdi(baslik) + (string.IsNullOrWhiteSpace(belgeNo) ? string.Empty : "_" + GuvenliDosyaAdi(belgeNo)) + ".pdf";

    /// <summary>
    /// Every character a Windows file name cannot hold becomes '_'; a blank result falls back to "Belge".
    /// </summary>
    public static string GuvenliDosyaAdi(string ad)
    {
        var temiz = new string((ad ?? string.Empty).Select(c => c < ' ' || "<>:\"/\\|?*".Contains(c) ? '_' : c).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(temiz) ? "Belge" : temiz;
    }
}
