using System.Collections.Generic;
using System.Linq;

namespace ALMERO.Belge;

/// <summary>Bir firmanın başlığa basılan kimlik bilgileri. Kütüphanede sabit gömülü değildir;
/// her çağıran kendi nesnesini oluşturup <see cref="BelgeYazici.Firma"/>'ye atar.</summary>
public sealed class FirmaBilgisi
{
    public string Ad { get; set; } = string.Empty;
    public string? Slogan { get; set; }

    /// <summary>PNG/JPEG/SVG vb. logonun dosya yolu.</summary>
    public string? LogoYolu { get; set; }

    /// <summary>Dosyadan okunmak yerine doğrudan verilen logo baytları.</summary>
    public byte[]? LogoBaytlari { get; set; }

    public string? Adres { get; set; }
    public string? Telefon { get; set; }
    public string? Eposta { get; set; }
    public string? WebSitesi { get; set; }
    public string? VergiDairesi { get; set; }
    public string? VergiNo { get; set; }

    /// <summary>Ek bilgi satırları.</summary>
    public List<string> EkSatirlar { get; } = [];

    /// <summary>
    /// Empty fields are dropped so no separator is left dangling; with none set, the result is an
    /// empty string, never null.
    /// </summary>
    public string IletisimSatiri => string.Join("  ·  ", new[]
    {
        string.IsNullOrWhiteSpace(Telefon) ? null : "Tel: " + Telefon!.Trim(),
        string.IsNullOrWhiteSpace(Eposta) ? null : Eposta!.Trim(),
        string.IsNullOrWhiteSpace(WebSitesi) ? null : WebSitesi!.Trim()
    }.Where(x => x != null));

    /// <summary>
    /// Like IletisimSatiri: only filled fields are joined, trimmed and labelled.
    /// </summary>
    public string VergiSatiri => string.Join("  ·  ", new[]
    {
        string.IsNullOrWhiteSpace(VergiDairesi) ? null : "V.D.: " + VergiDairesi!.Trim(),
        string.IsNullOrWhiteSpace(VergiNo) ? null : "V.No: " + VergiNo!.Trim()
    }.Where(x => x != null));
}
public sealed record KutuIcerigi(string Baslik, IReadOnlyList<string> Satirlar)
{
    /// <summary>
    /// Lets callers list lines directly, e.g. new KutuIcerigi("Alıcı", "Ad", "Adres"); the cast
    /// chooses the primary constructor so this overload does not call itself.
    /// </summary>
    public KutuIcerigi(string baslik, params string[] satirlar) : this(baslik, (IReadOnlyList<string>)satirlar) { }
}

/// <summary>İmza yeri: etiket, isteğe bağlı ad ve açıklama.</summary>
public sealed record Imza(string Etiket, string? Ad = null, string? Aciklama = null);
