/*
 * Builds a document writer the way a calling program would, with fixed firm details, reads its PDF
 * bytes back through PdfPig, and makes numbered item rows for table tests.
 */
using ALMERO.Belge;
using UglyToad.PdfPig;

namespace ALMERO.Belge.Tests;

/// <summary>Builds documents as a calling program does and reads the PDF back.</summary>
static class Yardim
{
    /// <summary>
    /// The creation time is fixed so test output does not depend on the clock.
    /// </summary>
    public static BelgeYazici Yazici(SayfaBoyutu boyut = SayfaBoyutu.A4) =>
        new(new FirmaBilgisi { Ad = "Deneme Ticaret", Slogan = "Kaliteli hizmet", Adres = "Kızılay, Ankara" }, "Deneme Programı")
        {
            SayfaBoyutu = boyut,
            OlusturmaZamani = new DateTime(2026, 12, 14, 10, 30, 0),
        };

    public static PdfDocument Pdf(BelgeYazici b) => PdfDocument.Open(b.PdfBaytlari());

    /// <summary>
    /// Satirlar(2) yields ["Kalem 1", "5,00"] and ["Kalem 2", "10,00"]; each amount is five times
    /// the row number.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<string>> Satirlar(int adet) =>
        Enumerable.Range(1, adet).Select(i => (IReadOnlyList<string>)[$"Kalem {i}", $"{i * 5},00"]).ToList();
}
