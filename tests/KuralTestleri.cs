using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

namespace ALMERO.Belge.Tests;

/// <summary>The rules the jobs rest on: formats, bold markers, image sizes, table widths, colours, QR codes.</summary>
public class KuralTestleri
{
    [Fact]
    public void TurkceBuyukHarfTarihVeDosyaAdi()
    {
        Assert.Equal("İSTANBUL ILIK ÇAĞ", BelgeBicim.Buyuk("istanbul ılık çağ"));
        Assert.Equal("05.03.2026", BelgeBicim.Tarih(new DateTime(2026, 3, 5, 14, 7, 0)));
        Assert.Equal("05.03.2026 14:07", BelgeBicim.TarihSaat(new DateTime(2026, 3, 5, 14, 7, 0)));
        Assert.Equal("Fatura_A_1.pdf", BelgeBicim.DosyaAdi("Fatura", "A/1"));
        Assert.Equal("Satış fişi.pdf", BelgeBicim.DosyaAdi("Satış fişi", " "));
        Assert.Equal("a_b_c_d_e_f", BelgeBicim.GuvenliDosyaAdi(" a<b>c:d|e?f "));
        Assert.Equal("Belge", BelgeBicim.GuvenliDosyaAdi("  "));
    }

    [Fact]
    public void KalinParcalarVeDuzMetin()
    {
        Assert.Equal([("Toplam ", false), ("120 TL", true), (" dahil", false)], KalinYazim.Ayristir("Toplam **120 TL** dahil"));
        Assert.Equal([("düz", false)], KalinYazim.Ayristir("düz"));
        // An unpaired marker has nothing to close, so it stays as text.
        Assert.Equal([("a ", false), ("b", true), (" **c", false)], KalinYazim.Ayristir("a **b** **c"));
        Assert.Equal("Toplam 120 TL", KalinYazim.DuzMetin("Toplam **120 TL**"));
    }

    [Fact]
    public void GorselBoyutuPngVeJpegBasligindan()
    {
        var png = IcerikTestleri.Png(30, 20);
        Assert.Equal((30, 20), BelgeCizici.GorselBoyutu(png));
        Assert.Equal((30, 20), BelgeCizici.GorselBoyutu(IcerikTestleri.Png(30, 20, SKEncodedImageFormat.Jpeg)));
        Assert.Null(BelgeCizici.GorselBoyutu("<svg/>"u8.ToArray()));
        Assert.Null(BelgeCizici.GorselBoyutu(png[..20]));
        Assert.Null(BelgeCizici.GorselBoyutu(IcerikTestleri.Png(30, 20, SKEncodedImageFormat.Jpeg)[..40]));
        png[16] = png[17] = png[18] = png[19] = 0;
        Assert.Null(BelgeCizici.GorselBoyutu(png));
    }

    [Fact]
    public void OtomatikGenisliklerUzunSozcuguSigdirir()
    {
        string[] basliklar = ["No", "Ürün", "Tutar"];
        string[][] satirlar = [["1", "Elektromekanik", "10,00"]];
        var otomatik = Yardim.Yazici(SayfaBoyutu.Fis58mm);
        otomatik.Tablo(basliklar, satirlar, otomatik: true);
        var esit = Yardim.Yazici(SayfaBoyutu.Fis58mm);
        esit.Tablo(basliklar, satirlar);

        using var pdf = Yardim.Pdf(otomatik);
        Assert.Contains("Elektromekanik", pdf.GetPage(1).GetWords().Select(w => w.Text));
        using var esitPdf = Yardim.Pdf(esit);
        Assert.DoesNotContain("Elektromekanik", esitPdf.GetPage(1).GetWords().Select(w => w.Text));
    }

    [Fact]
    public void TabloOlcusuHesaplaVeKoru()
    {
        string[] basliklar = ["A", "B"];
        // Everything fits: the spare room is shared and the widths fill the width.
        var (genis, sigiyor) = TabloOlcusu.Hesapla(basliklar, [["x", "y"]], null!, 300);
        Assert.True(sigiyor);
        Assert.Equal(300, genis.Sum(), 2);
        // Even the longest words do not fit: the minimums are scaled down and reported.
        var (dar, sigmiyor) = TabloOlcusu.Hesapla(basliklar, [["Elektromekanik", "Elektromekanik"]], [], 40);
        Assert.False(sigmiyor);
        Assert.Equal(40, dar.Sum(), 2);
        Assert.Equal(dar[0], dar[1], 2);
        // The lines do not fit but the words do: each column keeps at least its longest word.
        var uzun = string.Join(" ", Enumerable.Repeat("sözcük", 40));
        var (paylasilan, sigar) = TabloOlcusu.Hesapla(basliklar, [["kısa", uzun]], [], 300);
        Assert.True(sigar);
        Assert.Equal(300, paylasilan.Sum(), 2);
        Assert.True(paylasilan[0] >= MetinOlcer.Genislik("kısa", 9, false) + TabloOlcusu.HucreBoslugu);

        Assert.Equal([100f, 100f, 200f], TabloOlcusu.Koru([0, float.NaN, 2], 400));
        // A column narrower than 20 pt is raised to it; the wide one gives up the room.
        Assert.Equal([20f, 80f], TabloOlcusu.Koru([1, 100], 100));
        Assert.Empty(TabloOlcusu.Koru([], 100));
    }

    [Theory]
    [InlineData("#FFFFFF", 112, 112, 112)]
    [InlineData("#1a3", 0x11, 0xAA, 0x33)]
    [InlineData("mavi", 0x0F, 0x2C, 0x4C)]
    public void AnaRenkOkunurTonaCekilir(string renk, int r, int g, int b)
    {
        var yazici = Yardim.Yazici();
        yazici.AnaRenk = renk;
        using var pdf = PdfDocument.Open(yazici.PdfBaytlari());
        var harf = pdf.GetPage(1).GetWords().First(w => w.Text == "Deneme").Letters[0];
        var (kirmizi, yesil, mavi) = harf.Color.ToRGBValues();
        Assert.Equal((r, g, b), ((int)Math.Round(kirmizi * 255), (int)Math.Round(yesil * 255), (int)Math.Round(mavi * 255)));
    }

    [Fact]
    public void KarekodSurumBicimVeSinir()
    {
        // The ISO example: level L with mask 0.
        Assert.Equal(0x77C4, Karekod.BicimBitleri(KarekodDuzeyi.L, 0));
        Assert.Equal(21, Karekod.Matris("ALMERO").GetLength(0));
        Assert.Equal(33, Karekod.Matris(new string('a', 60)).GetLength(0));
        Assert.Equal(37, Karekod.Matris(new string('a', Karekod.EnCokBayt())).GetLength(0));
        Assert.Equal(29, Karekod.Matris(new string('a', Karekod.EnCokBayt(KarekodDuzeyi.M)), KarekodDuzeyi.M).GetLength(0));
        Assert.Throws<ArgumentException>(() => Karekod.Matris(new string('a', Karekod.EnCokBayt() + 1)));
        Assert.Throws<ArgumentException>(() => Karekod.Matris(new string('ş', 54)));

        var m = Karekod.Matris("https://ornek.example");
        int n = m.GetLength(0);
        // Finder corners are dark, their inner rings light; both copies of the format word agree
        // and name level L with one of the eight masks.
        Assert.True(m[0, 0] && m[0, n - 1] && m[n - 1, 0] && m[3, 3] && !m[1, 1] && !m[7, 7]);
        int ilk = 0, ikinci = 0;
        for (int i = 0; i <= 5; i++) ilk |= (m[i, 8] ? 1 : 0) << i;
        ilk |= (m[7, 8] ? 1 : 0) << 6 | (m[8, 8] ? 1 : 0) << 7 | (m[8, 7] ? 1 : 0) << 8;
        for (int i = 9; i < 15; i++) ilk |= (m[8, 14 - i] ? 1 : 0) << i;
        for (int i = 0; i < 8; i++) ikinci |= (m[8, n - 1 - i] ? 1 : 0) << i;
        for (int i = 8; i < 15; i++) ikinci |= (m[n - 15 + i, 8] ? 1 : 0) << i;
        Assert.Equal(ilk, ikinci);
        Assert.Contains(ilk, Enumerable.Range(0, 8).Select(maske => Karekod.BicimBitleri(KarekodDuzeyi.L, maske)));
        Assert.Contains("viewBox=\"0 0 33 33\"", Karekod.Svg("https://ornek.example"));
    }
}
