/*
 * Opens, reveals and prints generated documents through the Windows shell and WPF printing. Ac,
 * KlasordeGoster and PdfYazdir start shell processes and turn the expected start failures into
 * false instead of exceptions. Yazdir renders a BelgeYazici into page images, wraps each one in a
 * FixedPage sized for A4 or a receipt roll, and sends the result through a PrintDialog. KaydetVeAc
 * has the document write its PDF and then opens it with Ac.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using PrintDialog = System.Windows.Controls.PrintDialog;

namespace ALMERO.Belge;

/// <summary>Oluşan PDF'i açma/yazdırma yardımcıları - istemcilerde tekrar edilen <c>Process.Start</c> ve Win32 yazdırma kabuğunu toplar.</summary>
public static class Yazdirici
{
    /// <summary>A4 genişliği piksel cinsinden (210 mm).</summary>
    public const double A4Genislik = 793.7;
    /// <summary>A4 yüksekliği piksel cinsinden (297 mm).</summary>
    public const double A4Yukseklik = 1122.5;

    /// <summary>Dosyayı işletim sisteminin ilişkili programıyla açar. Geçerli değilse <c>false</c> döner.</summary>
    public static bool Ac(string dosyaYolu)
    {
        try
        {
            if (!File.Exists(dosyaYolu)) return false;
            // UseShellExecute is set so the path opens with the program associated with its
            // extension rather than being run as an executable.
            Process.Start(new ProcessStartInfo(dosyaYolu) { UseShellExecute = true });
            return true;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or IOException) { return false; }
    }

    /// <summary>Dosyayı Windows Gezgini'nde seçili olarak açar; dosya yoksa yalnız klasörü açar.</summary>
    public static bool KlasordeGoster(string dosyaYolu)
    {
        try
        {
            if (File.Exists(dosyaYolu))
            {
                // The path is quoted so that spaces in it survive the /select argument.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + dosyaYolu + "\"") { UseShellExecute = true });
                return true;
            }
            // Takes either a folder path or the folder part of a file path, so the folder of a
            // missing file still opens if it exists.
            string? klasor = Directory.Exists(dosyaYolu) ? dosyaYolu : Path.GetDirectoryName(dosyaYolu);
            if (string.IsNullOrEmpty(klasor) || !Directory.Exists(klasor)) return false;
            Process.Start(new ProcessStartInfo(klasor) { UseShellExecute = true });
            return true;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException) { return false; }
    }

    /// <summary>PDF'i ilişkili programın 'print' fiiliyle yazdırır; dosya yoksa veya fiil desteklenmiyorsa <c>false</c> döner.</summary>
    public static bool PdfYazdir(string dosyaYolu)
    {
        try
        {
            if (!File.Exists(dosyaYolu)) return false;
            var info = new ProcessStartInfo(dosyaYolu) { UseShellExecute = true, Verb = "print", CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden };
            // Verbs lists the verbs registered for the file's extension; without a print verb
            // nothing is started.
            if (!info.Verbs.Contains("print", StringComparer.OrdinalIgnoreCase)) return false;
            Process.Start(info);
            return true;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException) { return false; }
    }

    /// <summary>Belgeyi sayfa görsellerine çevirip baskıya gönderir. A4'te yatay belge yatay yazdırılır; fişte yatay zorlanmaz ve sayfa genişliği (58/80 mm) korunur. <paramref name="yaziciSec"/> false ise yazıcı seçimi açılmaz, varsayılan yazıcıya yazdırılır.</summary>
    public static bool Yazdir(BelgeYazici belge, string? isAdi = null, bool yaziciSec = true, int dpi = 200)
    {
        ArgumentNullException.ThrowIfNull(belge);
        // PrintDialog and the WPF page objects below need an STA thread.
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            throw new InvalidOperationException("Yazdırma arayüz (STA) iş parçacığında çağrılmalıdır.");

        var dialog = new PrintDialog();
        // Set before the dialog so it opens preset to landscape, while receipts stay portrait.
        if (belge.Yatay && !belge.Fis) dialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
        // When yaziciSec is false the dialog is never shown, and its default queue and ticket are
        // used.
        if (yaziciSec && dialog.ShowDialog() != true) return false;

        // An 80 mm receipt is 302.4 units wide and a 58 mm one 219.2; landscape A4 swaps the two
        // A4 sides.
        double sayfaG = belge.Fis ? (belge.SayfaBoyutu == SayfaBoyutu.Fis58mm ? 58 : 80) / 25.4 * 96d : (belge.Yatay ? A4Yukseklik : A4Genislik);
        double sayfaY = belge.Yatay && !belge.Fis ? A4Genislik : A4Yukseklik;

        var doc = new FixedDocument();
        bool ilk = true;
        // dpi is kept within 96–600, so 1200 becomes 600 and 72 becomes 96.
        foreach (var bayt in belge.GorselBaytlari(Math.Clamp(dpi, 96, 600)))
        {
            var bmp = new BitmapImage();
            using (var ms = new MemoryStream(bayt))
            {
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                // right after. Freeze then makes the bitmap read-only.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
            }
            bmp.Freeze();
            // Fişte sayfa yüksekliği görselin oranına göre belirlenir, boşluk kalmaz.
            if (belge.Fis && bmp.PixelWidth > 0)
            {
                // The height follows the image's aspect ratio: a 640×1600 image on 80 mm paper
                // gives 302.4 × 2.5 = 756. The media size and paginator size come only from the
                // first page.
                sayfaY = sayfaG * bmp.PixelHeight / bmp.PixelWidth;
                if (ilk) dialog.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(sayfaG, sayfaY);
            }
            if (ilk) doc.DocumentPaginator.PageSize = new Size(sayfaG, sayfaY);
            ilk = false;
            var page = new FixedPage { Width = sayfaG, Height = sayfaY, Background = System.Windows.Media.Brushes.White };
            // Stretch.Fill scales the image to the page even if its aspect ratio differs.
            page.Children.Add(new System.Windows.Controls.Image { Source = bmp, Width = sayfaG, Height = sayfaY, Stretch = Stretch.Fill });
            doc.Pages.Add(new PageContent { Child = page });
        }
        // The job name joins the title and number with a space, skipping blank parts, and falls
        // back to "Belge".
        string isim = string.IsNullOrWhiteSpace(isAdi) ? string.Join(" ", new[] { belge.BelgeBasligi, belge.BelgeNo }.Where(x => !string.IsNullOrWhiteSpace(x))) : isAdi;
        dialog.PrintDocument(doc.DocumentPaginator, string.IsNullOrWhiteSpace(isim) ? "Belge" : isim);
        return true;
    }

    /// <summary>Belgeyi PDF'e kaydedip varsayılan programla açar; dosya adı verilmezse <c>{Başlık}_{Belge no}.pdf</c> kullanılır.</summary>
    public static string KaydetVeAc(BelgeYazici belge, string klasor, string? dosyaAdi = null)
    {
        ArgumentNullException.ThrowIfNull(belge);
        // An explicit name loses its extension, goes through GuvenliDosyaAdi and gets ".pdf", so
        // "rapor.txt" becomes a sanitized "rapor" plus ".pdf".
        string ad = string.IsNullOrWhiteSpace(dosyaAdi) ? BelgeBicim.DosyaAdi(string.IsNullOrWhiteSpace(belge.BelgeBasligi) ? "Belge" : belge.BelgeBasligi, belge.BelgeNo) : BelgeBicim.GuvenliDosyaAdi(Path.GetFileNameWithoutExtension(dosyaAdi)) + ".pdf";
        string yol = belge.PdfOlustur(Path.Combine(klasor, ad));
        // The result of Ac is not checked, so the caller gets the PDF path even if no viewer
        // opened.
        Ac(yol);
        return yol;
    }
}
