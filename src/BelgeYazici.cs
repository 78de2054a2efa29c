using System;
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Fluent;

namespace ALMERO.Belge;

/// <summary>Programlar için akıcı çiziciye ince sarmalayıcı. Nesneyi doldurup <c>PdfOlustur</c> ile PDF'e yazar.</summary>
public sealed class BelgeYazici : BelgeIcerigi
{
    /// <summary>
    /// Default brand colour used until AnaRenk is set.
    /// </summary>
    public const string VarsayilanAnaRenk = "#0F2C4C";

    /// <summary>Markanın ana rengi; çıktı başlığı, üst–alt çizgiler ve tabloların koyu zemini bununla renklenir.</summary>
    public string AnaRenk { get; set; } = VarsayilanAnaRenk;

    /// <summary>Ana başlık + belge numarası + tarih şeridinde gösterilen ad.</summary>
    public string BelgeBasligi { get; set; } = string.Empty;

    public BelgeYazici(FirmaBilgisi? firma = null, string? programAdi = null)
    {
        Firma = firma;
        ProgramAdi = programAdi ?? string.Empty;
    }

    /// <summary>
    /// Runs before the first use of the type, so the license and font settings are in place before
    /// any document is built.
    /// </summary>
    static BelgeYazici()
    {
        LisansAyarla();
    }

    public FirmaBilgisi? Firma { get; set; }
    public string ProgramAdi { get; set; }
    public string? AltBaslik { get; set; }
    public string? BelgeNo { get; set; }
    public DateTime? Tarih { get; set; }
    /// <summary>Başlıktaki tarih yerine yazılan (varsa) özel metin; belirtilmezse belgenin tarihi yazılır.</summary>
    public string? TarihMetni { get; set; }
    public string? AltNot { get; set; }
    public string? Filigran { get; set; }
    public bool Yatay { get; set; }

    /// <summary>Fiş boyutu seçilmemişse belge A4 basılır (A4 yatay da <see cref="Yatay"/>'dan alınır).</summary>
    public SayfaBoyutu SayfaBoyutu { get; set; }

    /// <summary>
    /// True only for the two receipt-roll sizes; every other value prints as A4.
    /// </summary>
    public bool Fis => SayfaBoyutu is SayfaBoyutu.Fis80mm or SayfaBoyutu.Fis58mm;

    /// <summary>Sayfanın kenar boşlukları düşülmüş içerik genişliği — tablo genişliklerinin dayanağı bu.</summary>
    public float IcerikGenisligi => SayfaBoyutu switch
    {
        ALMERO.Belge.SayfaBoyutu.Fis80mm => Fis80IcerikGenisligi,
        ALMERO.Belge.SayfaBoyutu.Fis58mm => Fis58IcerikGenisligi,
        _ => Yatay ? YatayIcerikGenisligi : DikeyIcerikGenisligi
    };

    /// <summary>A4 dikeyde kenar boşlukları düşülmüş iç genişlik (210 − 32 mm, 1 pt = 1/72 inç): 504,57 pt.
    /// Çağıranlar <c>IcerikGenisligi</c> üzerinden kullanmalı.</summary>
    public const float DikeyIcerikGenisligi = 504.57f;

    /// <summary>297 − 32 mm.</summary>
    public const float YatayIcerikGenisligi = 751.18f;

    /// <summary>80 mm'lik fiş: 80 − 8 mm.</summary>
    public const float Fis80IcerikGenisligi = 204.09f;

    /// <summary>
    /// 58 mm receipt: 58 − 6 mm (3 mm side margins, as FisBelgesi lays it out).
    /// </summary>
    public const float Fis58IcerikGenisligi = 147.4f;

    public DateTime? OlusturmaZamani { get; set; }

    public BelgeYazici Baslik(string baslik, string? altBaslik = null, string? belgeNo = null, DateTime? tarih = null)
    {
        BelgeBasligi = baslik ?? string.Empty;
        AltBaslik = altBaslik;
        BelgeNo = belgeNo;
        Tarih = tarih;
        return this;
    }

    /// <summary>Belgenin PDF olarak baytlarını üretir (dosyaya yazmadan; e-posta, bulut sistemi gibi yerlere uygun).</summary>
    public byte[] PdfBaytlari() => BelgeCizici.Belge(this).GeneratePdf();

    /// <summary>PDF'i dosyaya yazar; iç içe klasör varsa oluşturur. Yazılan dosyanın tam yolunu döndürür.</summary>
    public string PdfOlustur(string dosyaYolu)
    {
        // A null, empty or whitespace path throws before any folder or file is touched.
        ArgumentException.ThrowIfNullOrWhiteSpace(dosyaYolu);
        var tam = System.IO.Path.GetFullPath(dosyaYolu);
        var klasor = System.IO.Path.GetDirectoryName(tam);
        // A path with no folder part, such as a root, gives no directory to create.
        if (!string.IsNullOrEmpty(klasor))
            System.IO.Directory.CreateDirectory(klasor);
        // The PDF is fully built in memory before writing, so a failure while drawing leaves no
        // partial file.
        System.IO.File.WriteAllBytes(tam, PdfBaytlari());
        return tam;
    }

    /// <summary>PDF sayfalarını PNG dosyaları olarak belirtilen klasöre yazar; yazılan dosya yollarını döndürür
    /// (önizleme, yazıcıya doğrudan basma veya e-postaya ekleme için).</summary>
    public IReadOnlyList<string> SayfaGorselleri(string klasor, string onEk = "sayfa", int dpi = 110)
    {
        System.IO.Directory.CreateDirectory(klasor);
        var dosyalar = new List<string>();
        // The callback is called once per zero-based page index; files are numbered from 1 with
        // two digits, e.g. sayfa-01.png.
        BelgeCizici.Belge(this).GenerateImages(
            sayfa =>
            {
                var yol = System.IO.Path.Combine(klasor, $"{onEk}-{sayfa + 1:00}.png");
                dosyalar.Add(yol);
                return yol;
            },
            new() { ImageFormat = QuestPDF.Infrastructure.ImageFormat.Png, RasterDpi = Math.Clamp(dpi, 36, 600) });
        return dosyalar;
    }

    /// <summary>Sayfaların PNG baytlarını liste hâlinde döndürür (dosyaya yazmadan; örn. bir önizlemeye koymak için).</summary>
    public IReadOnlyList<byte[]> GorselBaytlari(int dpi = 150) =>
        BelgeCizici.Belge(this)
            .GenerateImages(new QuestPDF.Infrastructure.ImageGenerationSettings
            {
                ImageFormat = QuestPDF.Infrastructure.ImageFormat.Png,
                RasterDpi = Math.Clamp(dpi, 36, 600)
            })
            .ToList();

    /// <summary>QuestPDF topluluk lisansını seçer ve sistem yazı tiplerini kullanılabilir kılar.</summary>
    public static void LisansAyarla()
    {
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
        // Sistem yazı tipleri de kullanılabilsin.
        QuestPDF.Settings.UseEnvironmentFonts = true;
    }
}
