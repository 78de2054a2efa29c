// ALMERO.Belge örneği: bir A4 fatura ve 80 mm fiş yazar. Kullanım: dotnet run --project ornek -- <klasör>
using System.Globalization;
using ALMERO.Belge;
using SkiaSharp;

// The program needs exactly one argument, the output folder; any other count prints the usage to
// standard error and exits with code 1.
if (args.Length != 1)
{
    Console.Error.WriteLine("Kullanım: dotnet run --project ornek -- <klasör>");
    return 1;
}
string klasor = args[0];
// tr-TR formats with '.' for thousands and ',' for decimals, so 300 becomes "300,00".
var tr = CultureInfo.GetCultureInfo("tr-TR");

// Küçük bir PNG logo: lacivert zemin üzerinde beyaz bir daire.
byte[] logo;
// The 240×96 canvas holds a circle centred at (48, 48) with radius 30; its PNG bytes become the
// company logo.
using (var yuzey = SKSurface.Create(new SKImageInfo(240, 96)))
{
    yuzey.Canvas.Clear(SKColor.Parse("#0F2C4C"));
    using var boya = new SKPaint { Color = SKColors.White, IsAntialias = true };
    yuzey.Canvas.DrawCircle(48, 48, 30, boya);
    using var resim = yuzey.Snapshot();
    logo = resim.Encode(SKEncodedImageFormat.Png, 100).ToArray();
}

var firma = new FirmaBilgisi
{
    Ad = "Örnek Ticaret A.Ş.",
    Slogan = "Güvenilir çözüm ortağınız",
    Adres = "Atatürk Cad. No: 12, Çankaya / Ankara",
    Telefon = "0312 555 00 00",
    Eposta = "bilgi@ornek.example",
    VergiDairesi = "Çankaya",
    VergiNo = "1234567890",
    LogoBaytlari = logo,
};

var fatura = new BelgeYazici(firma, "Örnek Program") { AltNot = "Bu belge örnek amaçlıdır.", Filigran = "Örnek" };
fatura.Baslik("Fatura", "Satış faturası", "FTR-2026-001", new DateTime(2026, 12, 14));
// There are 30 rows, each with quantity 2, unit price i×10 and amount i×20; for i = 15 the prices
// read "150,00 TL" and "300,00 TL".
var satirlar = Enumerable.Range(1, 30)
    .Select(i => (IReadOnlyList<string>)[i.ToString(), $"Ürün {i}", "2", string.Format(tr, "{0:N2} TL", i * 10), string.Format(tr, "{0:N2} TL", i * 20)])
    .ToList();
// The fixed totals match the rows: 60 = 30×2, 9.300,00 = 20×(1+…+30) = 20×465, and KDV 1.860,00 is
// 20% of that, giving 11.160,00.
fatura.Bolum("Fatura bilgileri")
    .Paragraf("Aşağıdaki ürünler **14.12.2026** tarihinde teslim edilmiştir.")
    .Kutular(new KutuIcerigi("Alıcı", "Deneme Ltd. Şti.", "İstiklal Cad. 5, İstanbul"),
        new KutuIcerigi("Teslimat", "Kargo ile", "3 iş günü"))
    .TanimTablosu([("Sipariş no", "SP-778"), ("Ödeme", "Havale"), ("Vade", "30 gün"), ("Para birimi", "TL")], 2)
    .Tablo(["#", "Ürün", "Adet", "Birim fiyat", "Tutar"], satirlar, sagaHizali: [2, 3, 4],
        toplamSatiri: ["", "**Toplam**", "60", "", "9.300,00 TL"], otomatik: true)
    .Toplamlar(("Ara toplam", "9.300,00 TL"), ("KDV %20", "1.860,00 TL"), ("Genel toplam", "11.160,00 TL"))
    .Karekod("https://ornek.example/fatura/FTR-2026-001", 80, Hiza.Sag)
    .Imzalar(new Imza("Teslim eden"), new Imza("Teslim alan", "Ayşe Yılmaz"));

// The receipt shares the company details but is laid out on the 80 mm receipt page size.
var fis = new BelgeYazici(firma, "Örnek Program") { SayfaBoyutu = SayfaBoyutu.Fis80mm };
fis.Baslik("Satış fişi", belgeNo: "F-0042");
fis.Paragraf("Kasa: 1 · Kasiyer: Mehmet", kucuk: true)
    .Cizgi()
    .Tablo(["Ürün", "Tutar"], [["Çay", "15,00"], ["Simit", "20,00"], ["Su", "10,00"]], sagaHizali: [1])
    .Toplamlar(("KDV", "7,50"), ("Toplam", "45,00 TL"));

// Both PDFs are written under the given folder; the page images of the invoice follow.
Console.WriteLine(fatura.PdfOlustur(Path.Combine(klasor, "fatura.pdf")));
Console.WriteLine(fis.PdfOlustur(Path.Combine(klasor, "fis.pdf")));
foreach (var yol in fatura.SayfaGorselleri(klasor, "fatura"))
    Console.WriteLine(yol);
// Exit code 0 marks success.
return 0;
