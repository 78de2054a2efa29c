/*
 * Runs documents from the shared test helper through each output path and reads the results back:
 * PDF pages by their text, size and metadata, receipts as one long page, PNG page images by file
 * name and pixel size, and a PDF file written into new nested folders. Sizes are compared in
 * points, where an A4 page is 595 × 842.
 */
using SkiaSharp;
using Xunit;

namespace ALMERO.Belge.Tests;

/// <summary>The output jobs: PDF pages, receipts, PNG pages and files.</summary>
public class BelgeYaziciTestleri
{
    [Fact]
    public void A4BelgeIkiSayfadaAntetBilgiVeSayfaNumaralariyla()
    {
        var b = Yardim.Yazici();
        b.Baslik("Fatura", "Satış", "A-1");
        b.Tablo(["Ürün adı", "Tutar"], Yardim.Satirlar(60));
        using var pdf = Yardim.Pdf(b);

        // Sixty table rows do not fit on one A4 page, so the table runs onto a second page and no
        // further.
        Assert.Equal(2, pdf.NumberOfPages);
        var (ilk, ikinci) = (pdf.GetPage(1).Text, pdf.GetPage(2).Text);
        // Sizes are in points at 72 per inch: 210 mm × 72 / 25.4 ≈ 595.3 and 297 mm gives ≈ 841.9.
        // Precision 0 rounds both values before they are compared.
        Assert.Equal(595, pdf.GetPage(1).Width, 0);
        Assert.Equal(842, pdf.GetPage(1).Height, 0);
        // The full letterhead (slogan, address, title) on page 1 only; the short header on page 2.
        Assert.Contains("Kaliteli hizmet", ilk);
        Assert.Contains("Kızılay, Ankara", ilk);
        Assert.Contains("FATURA", ilk);
        Assert.DoesNotContain("Kaliteli hizmet", ikinci);
        // Extracted page text joins adjacent pieces without a separator, so the company name runs
        // straight into the short header's title and number.
        Assert.Contains("Deneme TicaretFatura  ·  A-1", ikinci);
        Assert.DoesNotContain("Fatura  ·  A-1", ilk);
        // Both pages show 2 as the total, so the count is known when the first page is drawn.
        Assert.Contains("Sayfa 1 / 2", ilk);
        Assert.Contains("Sayfa 2 / 2", ikinci);
        Assert.Contains("14.12.2026 10:30", ikinci);
        // The table's header repeats above the rows that went on to page 2.
        Assert.Contains("Ürün adıTutarKalem", ikinci);
        Assert.Contains("Kalem 60", ikinci);
        Assert.Equal("Fatura A-1", pdf.Information.Title);
        Assert.Equal("Deneme Ticaret", pdf.Information.Author);
        Assert.Equal("Satış", pdf.Information.Subject);
    }

    [Fact]
    public void YatayBelgeYatayA4Sayfalar()
    {
        var b = Yardim.Yazici();
        b.Yatay = true;
        b.Paragraf("Yatay");
        using var pdf = Yardim.Pdf(b);
        // Landscape swaps the A4 sides, so the width becomes 842 and the height 595.
        Assert.Equal(842, pdf.GetPage(1).Width, 0);
        Assert.Equal(595, pdf.GetPage(1).Height, 0);
    }

    [Theory]
    [InlineData(SayfaBoyutu.Fis80mm, 80)]
    [InlineData(SayfaBoyutu.Fis58mm, 58)]
    public void FisTekUzunSayfaKagitGenisliginde(SayfaBoyutu boyut, int mm)
    {
        var b = Yardim.Yazici(boyut);
        b.Baslik("Satış fişi", belgeNo: "F-1");
        for (int i = 1; i <= 80; i++) b.Paragraf($"Satır {i}");
        using var pdf = Yardim.Pdf(b);

        Assert.Equal(1, pdf.NumberOfPages);
        var sayfa = pdf.GetPage(1);
        // The width is the paper width in points: 80 mm gives about 226.8 and 58 mm gives about
        // 164.4.
        Assert.Equal(mm * 72 / 25.4, sayfa.Width, 0);
        // Eighty paragraphs stay on one page, so that page grows taller than an A4 page instead of
        // breaking.
        Assert.True(sayfa.Height > 842);
        Assert.Contains("SATIŞ FİŞİ", sayfa.Text);
        Assert.Contains("Satır 80", sayfa.Text);
        // Receipts carry no page-number footer.
        Assert.DoesNotContain("Sayfa", sayfa.Text);
    }

    [Fact]
    public void SayfaGorselleriVeGorselBaytlariPngSayfalar()
    {
        var b = Yardim.Yazici();
        b.Paragraf("Bir").SayfaSonu().Paragraf("İki");
        var klasor = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "png");

        var dosyalar = b.SayfaGorselleri(klasor);
        // Files are named by page with a two-digit number, in page order.
        Assert.Equal(["sayfa-01.png", "sayfa-02.png"], dosyalar.Select(Path.GetFileName));
        Assert.All(dosyalar, d => Assert.True(File.Exists(d)));

        var gorseller = b.GorselBaytlari(72);
        Assert.Equal(2, gorseller.Count);
        using var resim = SKBitmap.Decode(gorseller[0]);
        // At 72 dpi one pixel is one point, so an A4 page is 595 × 842 pixels.
        Assert.Equal((595, 842), (resim.Width, resim.Height));
        using var buyuk = SKBitmap.Decode(b.GorselBaytlari(144)[1]);
        // At 144 dpi the sizes double: 595.28 × 2 ≈ 1190.6 and 841.89 × 2 ≈ 1683.8, which give
        // 1191 × 1684 pixels.
        Assert.Equal((1191, 1684), (buyuk.Width, buyuk.Height));
    }

    [Fact]
    public void PdfOlusturKlasorleriAcarBosYoluReddeder()
    {
        var b = Yardim.Yazici();
        b.Paragraf("Dosya");
        var yol = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "a", "b", "belge.pdf");

        // The path comes back as given, and the missing folders a and b are made under a fresh
        // temp folder.
        Assert.Equal(yol, b.PdfOlustur(yol));
        Assert.StartsWith("%PDF", File.ReadAllText(yol)[..4]);
        // ThrowsAny also accepts subclasses, so a blank path and null both pass whether the code
        // throws ArgumentException or ArgumentNullException.
        Assert.ThrowsAny<ArgumentException>(() => b.PdfOlustur("  "));
        Assert.ThrowsAny<ArgumentException>(() => b.PdfOlustur(null!));
    }
}
