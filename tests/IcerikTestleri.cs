/*
 * Builds documents with the block methods of the shared test writer and reads the PDF back with
 * PdfPig. The tests check that each block's text reaches the page, that images, SVG and QR codes
 * take their given height, that page breaks and headings move content to a new page, and that bold
 * markers become a bold font. Vertical positions come from word bounding boxes, whose Top grows
 * upward on the page, so an earlier word's top minus a later word's top is the gap between them.
 */
using SkiaSharp;
using UglyToad.PdfPig.Content;
using Xunit;

namespace ALMERO.Belge.Tests;

/// <summary>The content job: every block kind, and the page rules the drawing code gives them.</summary>
public class IcerikTestleri
{
    /// <summary>
    /// Makes a test image of the given size filled with one colour and encodes it in the given
    /// format; 90 is the quality passed to the encoder.
    /// </summary>
    internal static byte[] Png(int en, int boy, SKEncodedImageFormat bicim = SKEncodedImageFormat.Png)
    {
        using var bitmap = new SKBitmap(en, boy);
        bitmap.Erase(SKColors.SteelBlue);
        using var veri = bitmap.Encode(bicim, 90);
        return veri.ToArray();
    }

    /// <summary>
    /// Returns the top edge of the first word whose text matches exactly. First throws if no such
    /// word is on the page, which fails the test.
    /// </summary>
    private static double Ust(Page sayfa, string sozcuk) => sayfa.GetWords().First(w => w.Text == sozcuk).BoundingBox.Top;

    [Fact]
    public void HerBlokTuruSayfadaGorunur()
    {
        var b = Yardim.Yazici();
        b.Bolum("Bölüm başlığı")
            .Paragraf("Paragraf metni", Hiza.IkiYana)
            .Not("Not metni")
            .BilgiKutusu("Bilgi metni")
            .UzunMetin("Açıklama", "Uzun metin")
            .Kutu(new KutuIcerigi("Alıcı kutusu", "Satır bir", "Satır iki"))
            .Kutu("İşlevli kutu", k => k.Paragraf("Kutu içi").Cizgi().Not("Kutu notu"))
            .Kutular(new KutuIcerigi("Sol kutu", "Sol satır"), new KutuIcerigi("Sağ kutu", "Sağ satır"))
            .Sutunlar(s => s.Paragraf("Birinci sütun"), s => s.Bolum("İkinci sütun"))
            .TanimTablosu([("Etiket", "Değer")])
            .Tablo(["Ürün", "Tutar"], [["Elma", "10,00"]], [1], ["Toplam", "10,00"])
            .Toplamlar(("Ara toplam", "10,00"), ("Genel toplam", "12,00"))
            .Imzalar(new Imza("Teslim eden", "Ali Veli", "Müdür"))
            .Gorsel(Png(40, 20), 30)
            .Bosluk(10)
            .Cizgi();
        using var pdf = Yardim.Pdf(b);

        // Page text joins table cells without separators, so a row reads as its cells run
        // together, such as Elma10,00.
        var metin = pdf.GetPage(1).Text;
        foreach (var parca in new[]
        {
            "Bölüm başlığı", "Paragraf metni", "Not metni", "Bilgi metni", "Açıklama", "Uzun metin",
            "Alıcı kutusu", "Satır bir", "Satır iki", "İşlevli kutu", "Kutu içi", "Kutu notu", "Sol kutu", "Sol satır",
            "Sağ kutu", "Sağ satır", "Birinci sütun", "İkinci sütun", "EtiketDeğer", "ÜrünTutar", "Elma10,00",
            "Toplam10,00", "Ara toplam10,00", "Genel toplam12,00", "Teslim eden", "Ali Veli", "Müdür",
        })
            Assert.Contains(parca, metin);
        // Gorsel adds the block list's only raster image, so exactly one image is expected.
        Assert.Single(pdf.GetPage(1).GetImages());
    }

    [Fact]
    public void GorselSvgVeKarekodKendiYuksekliklerindeYerKaplar()
    {
        var b = Yardim.Yazici();
        b.Paragraf("Bir").Gorsel(Png(400, 200), 60, 90).Paragraf("İki")
            .Svg("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"10\" height=\"10\"><rect width=\"10\" height=\"10\"/></svg>", 50)
            .Paragraf("Üç").Karekod("https://ornek.example", 80, Hiza.Orta).Paragraf("Dört")
            .Gorsel([1, 2, 3], 100).Paragraf("Beş");
        using var pdf = Yardim.Pdf(b);
        var sayfa = pdf.GetPage(1);

        // A 400×200 image 60 pt high is 120 wide; the 90 pt limit makes it 90 × 45.
        var resim = Assert.Single(sayfa.GetImages());
        Assert.Equal(90, resim.Bounds.Width, 0);
        Assert.Equal(45, resim.Bounds.Height, 0);
        // Each gap is the block's height plus a line of text and spacing. The range of 9 to 30
        // extra points allows for that, so the gap after the 45-point-high image must be 54 to 75.
        Assert.InRange(Ust(sayfa, "Bir") - Ust(sayfa, "İki"), 45 + 9, 45 + 30);
        Assert.InRange(Ust(sayfa, "İki") - Ust(sayfa, "Üç"), 50 + 9, 50 + 30);
        Assert.InRange(Ust(sayfa, "Üç") - Ust(sayfa, "Dört"), 80 + 9, 80 + 30);
        // Bytes that do not decode draw nothing and take no room.
        Assert.InRange(Ust(sayfa, "Dört") - Ust(sayfa, "Beş"), 5, 30);
    }

    [Fact]
    public void SayfaKurallari()
    {
        // A page break moves what follows to the next page.
        var kirilan = Yardim.Yazici();
        kirilan.Paragraf("Önce").SayfaSonu().Paragraf("Sonra");
        using (var pdf = Yardim.Pdf(kirilan))
        {
            Assert.Equal(2, pdf.NumberOfPages);
            Assert.DoesNotContain("Sonra", pdf.GetPage(1).Text);
            Assert.Contains("Sonra", pdf.GetPage(2).Text);
        }

        // A heading with too little room left goes to the next page with the block after it.
        var baslikli = Yardim.Yazici();
        // Six hundred thirty points of empty space leave too little room below for the heading
        // with its table, so both are expected on the second page.
        baslikli.Bosluk(630).Bolum("Son bölüm").Tablo(["Ürün", "Tutar"], Yardim.Satirlar(5));
        using (var pdf = Yardim.Pdf(baslikli))
        {
            Assert.Equal(2, pdf.NumberOfPages);
            Assert.DoesNotContain("Son bölüm", pdf.GetPage(1).Text);
            // Heading, table header and first row run together on page 2, so none of them stayed
            // behind on page 1.
            Assert.Contains("Son bölümÜrünTutarKalem 1", pdf.GetPage(2).Text);
        }
    }

    [Fact]
    public void KalinIsaretleriBasilmaz()
    {
        var b = Yardim.Yazici();
        // The double asterisks mark bold text and must not reach the page.
        b.Paragraf("Bu **önemli** bir not");
        using var pdf = Yardim.Pdf(b);
        var sayfa = pdf.GetPage(1);

        Assert.Contains("Bu önemli bir not", sayfa.Text);
        Assert.DoesNotContain("*", sayfa.Text);
        // Reads the font name of the word's first letter. The test expects Bold in that name for
        // the marked word only.
        string YaziTipi(string sozcuk) => sayfa.GetWords().First(w => w.Text == sozcuk).Letters[0].FontName;
        Assert.Contains("Bold", YaziTipi("önemli"));
        Assert.DoesNotContain("Bold", YaziTipi("Bu"));
    }
}
