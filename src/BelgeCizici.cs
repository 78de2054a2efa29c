/*
 * Turns a BelgeYazici description into a QuestPDF document. Belge chooses between an A4 page
 * layout and a continuous-roll receipt layout; both pass through the same metadata step (UstVeri)
 * and the same block renderer (Bloklar and Blok). The letterhead, footer and every content block
 * are registered as lambdas, so QuestPDF runs them later, during generation. Values worked out up
 * front, such as the readable accent colour, the creation time and the decoded logo, are captured
 * once and reused on every page. Block rendering is recursive: boxes and column blocks call back
 * into Bloklar with a smaller width, so nested tables and totals size themselves against the space
 * they really get.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ALMERO.Belge;

/// <summary>Belge tanımını (çizim ifadesi) üretir; çizim işlemi QuestPDF'nin ertelenmiş
/// çalışma zamanındadır.</summary>
internal static partial class BelgeCizici
{
    /// <summary>
    /// Font family fallback list passed to every DefaultTextStyle in both layouts, so glyphs
    /// missing from the first family are looked up in the next.
    /// </summary>
    internal static readonly string[] YaziTipleri = { "Segoe UI", "Arial", "Lato" };
    /// <summary>
    /// Fixed palette shared by all headers, tables and boxes; only the accent colour passed around
    /// as ana varies per document.
    /// </summary>
    private static readonly Color Metin = Color.FromHex("#111827");
    private static readonly Color Koyu = Color.FromHex("#1F2937");
    private static readonly Color Soluk = Color.FromHex("#6B7788");
    private static readonly Color Etiket = Color.FromHex("#4B5563");
    private static readonly Color Cizgi = Color.FromHex("#C8D1DE");
    private static readonly Color InceCizgi = Color.FromHex("#E3E8EF");
    private static readonly Color KutuCizgisi = Color.FromHex("#D3DAE4");
    private static readonly Color BaslikZemini = Color.FromHex("#F2F5FA");
    private static readonly Color ToplamZemini = Color.FromHex("#F7F9FC");
    private static readonly Color BilgiZemini = Color.FromHex("#F2F7FE");
    private static readonly Color BilgiKenari = Color.FromHex("#C5DAF5");
    private static readonly Color BilgiMetni = Color.FromHex("#1B3A5C");
    private static readonly Color FiligranRengi = Color.FromHex("#EEF1F6");

    /// <summary>
    /// Logo target height in points; LogoHazirla scales the width from the image's aspect ratio and
    /// then caps it at LogoEnGenis.
    /// </summary>
    private const float LogoYuksekligi = 46f;
    private const float LogoEnGenis = 120f;

    public static IDocument Belge(BelgeYazici b)
    {
        // The licence must be set before Document.Create, because QuestPDF checks it when a
        // document is built or generated.
        BelgeYazici.LisansAyarla();
        // The accent colour is resolved once here and passed down to every header and block, so
        // all of them use the same darkened value.
        var ana = OkunurRenk(b.AnaRenk);
        // One timestamp feeds both the footer text and the PDF metadata, so the printed time and
        // the file's creation date agree.
        var olusturma = b.OlusturmaZamani ?? DateTime.Now;
        // The logo is decoded once here and captured by the header lambdas, which QuestPDF may
        // call several times while laying out pages.
        var logo = LogoHazirla(b.Firma);

        // Receipt mode ignores Yatay and the A4 setup entirely and uses a roll-width page instead.
        if (b.Fis)
            return FisBelgesi(b, ana, olusturma, logo);

        return UstVeri(Document.Create(d =>
        {
            d.Page(s =>
            {
                // Landscape only swaps the A4 width and height; margins and font sizes stay the
                // same for both orientations.
                s.Size(b.Yatay ? PageSizes.A4.Landscape() : PageSizes.A4);
                s.MarginHorizontal(1.6f, Unit.Centimetre);
                s.MarginTop(1.3f, Unit.Centimetre);
                s.MarginBottom(1.1f, Unit.Centimetre);
                s.PageColor(Colors.White);
                s.DefaultTextStyle(t => t.FontFamily(YaziTipleri).FontSize(9.5f).FontColor(Metin).LineHeight(1.3f));

                // The watermark sits on the page background layer, behind the content, and is
                // repeated on every page.
                if (!string.IsNullOrWhiteSpace(b.Filigran))
                    s.Background().AlignCenter().AlignMiddle()
                        .Text(BelgeBicim.Buyuk(b.Filigran)).FontSize(50).Bold().FontColor(FiligranRengi);

                s.Header().Column(c =>
                {
                    // ShowOnce places the full letterhead on the first page only; SkipOnce on the
                    // next line shows the compact header from the second page onward, so exactly
                    // one of the two appears on any page.
                    c.Item().ShowOnce().Element(x => TamAntet(x, b, ana, logo));
                    c.Item().SkipOnce().Element(x => KisaAntet(x, b, ana));
                });
                // IcerikGenisligi is the usable content width in points; it is passed into the
                // block tree so that automatic table sizing and the narrow-totals check can
                // measure against it.
                s.Content().Column(c => Bloklar(c, b.Bloklar, ana, b.IcerikGenisligi));
                s.Footer().Element(x => SayfaAlti(x, b, olusturma));
            });
        }), b, olusturma);
    }

    // ---------------------------------------------------------------- fiş belgesi

    private static IDocument FisBelgesi(BelgeYazici b, Color ana, DateTime olusturma,
        (Image resim, float genislik, float yukseklik)? logo)
    {
        // Any page size other than the 58 mm roll falls back to the 80 mm roll.
        bool dar = b.SayfaBoyutu == SayfaBoyutu.Fis58mm;
        return UstVeri(Document.Create(d =>
        {
            d.Page(s =>
            {
                // ContinuousSize fixes only the width; the page height grows with the content, so
                // a receipt comes out as one long page rather than being split.
                s.ContinuousSize(dar ? 58f : 80f, Unit.Millimetre);
                s.MarginHorizontal(dar ? 3f : 4f, Unit.Millimetre);
                s.MarginVertical(4f, Unit.Millimetre);
                s.PageColor(Colors.White);
                s.DefaultTextStyle(t => t.FontFamily(YaziTipleri).FontSize(8.5f).FontColor(Metin).LineHeight(1.25f));

                if (!string.IsNullOrWhiteSpace(b.Filigran))
                    s.Background().AlignCenter().AlignMiddle()
                        .Text(BelgeBicim.Buyuk(b.Filigran)).FontSize(22).Bold().FontColor(FiligranRengi);

                // The receipt has one header for its single continuous page, unlike the first-page
                // and later-page headers of the A4 layout.
                s.Header().Element(x => FisAntet(x, b, ana, logo));
                s.Content().Column(c => Bloklar(c, b.Bloklar, ana, b.IcerikGenisligi));
                s.Footer().Element(x => FisAlti(x, b, olusturma));
            });
        }), b, olusturma);
    }

    /// <summary>
    /// Centred receipt letterhead: optional logo, firm name, slogan, address and contact lines,
    /// then the title, subtitle, number and date.
    /// </summary>
    private static void FisAntet(IContainer x, BelgeYazici b, Color ana,
        (Image resim, float genislik, float yukseklik)? logo)
    {
        var firma = b.Firma;
        x.PaddingBottom(8, Unit.Point).BorderBottom(0.8f, Unit.Point).BorderColor(Koyu)
         .PaddingBottom(6, Unit.Point).Column(c =>
         {
             if (logo is { } l)
             {
                 // The logo is limited to 30 pt high and its width follows the stored ratio.
                 // Example: a 100 x 46 logo becomes 30 high and about 65.2 wide.
                 float yukseklik = Math.Min(l.yukseklik, 30f);
                 c.Item().AlignCenter().Height(yukseklik, Unit.Point)
                  .Width(yukseklik * l.genislik / l.yukseklik, Unit.Point).Image(l.resim).FitArea();
             }
             c.Item().AlignCenter().Text(FirmaAdi(b)).FontSize(10.5f).Bold().FontColor(ana);
             if (!string.IsNullOrWhiteSpace(firma?.Slogan))
                 c.Item().AlignCenter().Text(firma!.Slogan.Trim()).FontSize(7).Italic().FontColor(Soluk);
             if (firma != null)
             {
                 // Address, contact line, tax line and any non-blank extra lines are gathered in
                 // that order and printed one per centred row.
                 var satirlar = new System.Collections.Generic.List<string>();
                 if (!string.IsNullOrWhiteSpace(firma.Adres)) satirlar.Add(firma.Adres.Trim());
                 if (firma.IletisimSatiri.Length > 0) satirlar.Add(firma.IletisimSatiri);
                 if (firma.VergiSatiri.Length > 0) satirlar.Add(firma.VergiSatiri);
                 satirlar.AddRange(firma.EkSatirlar.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
                 foreach (var satir in satirlar)
                     c.Item().AlignCenter().Text(satir).FontSize(7).FontColor(Etiket).AlignCenter();
             }
             if (!string.IsNullOrWhiteSpace(b.BelgeBasligi))
                 c.Item().PaddingTop(6, Unit.Point).AlignCenter()
                     .Text(BelgeBicim.Buyuk(b.BelgeBasligi.Trim())).FontSize(10).Bold().AlignCenter();
             if (!string.IsNullOrWhiteSpace(b.AltBaslik))
                 c.Item().AlignCenter().Text(b.AltBaslik.Trim()).FontSize(8).FontColor(Etiket).AlignCenter();
             c.Item().PaddingTop(2, Unit.Point).AlignCenter().Text(t =>
             {
                 t.AlignCenter();
                 t.DefaultTextStyle(s => s.FontSize(7.5f).FontColor(Soluk));
                 if (!string.IsNullOrWhiteSpace(b.BelgeNo))
                 {
                     t.Span(b.BelgeNo.Trim()).SemiBold().FontColor(Koyu);
                     t.Span("  ·  ");
                 }
                 // A non-blank TarihMetni is printed as given; otherwise Tarih is formatted, with
                 // today's date used when Tarih is null.
                 t.Span(string.IsNullOrWhiteSpace(b.TarihMetni) ? BelgeBicim.Tarih(b.Tarih ?? DateTime.Today) : b.TarihMetni.Trim());
             });
         });
    }

    /// <summary>
    /// Receipt footer: optional closing note, then program name and creation time, then a fixed
    /// credit line.
    /// </summary>
    private static void FisAlti(IContainer x, BelgeYazici b, DateTime olusturma)
    {
        x.PaddingTop(6, Unit.Point).BorderTop(0.6f, Unit.Point).BorderColor(Cizgi)
         .PaddingTop(4, Unit.Point).Column(c =>
         {
             if (!string.IsNullOrWhiteSpace(b.AltNot))
                 c.Item().AlignCenter().Text(b.AltNot.Trim()).FontSize(7).FontColor(Etiket).AlignCenter();
             c.Item().AlignCenter().Text(t =>
             {
                 t.AlignCenter();
                 t.DefaultTextStyle(s => s.FontSize(6.5f).FontColor(Soluk));
                 if (!string.IsNullOrWhiteSpace(b.ProgramAdi)) t.Span(b.ProgramAdi.Trim() + "  ·  ");
                 t.Span(BelgeBicim.TarihSaat(olusturma));
             });
             c.Item().AlignCenter().Text("Obvorio Yazılım · ceyhanyazilim.example").FontSize(6.5f).FontColor(Soluk);
         });
    }

    /// <summary>
    /// Wraps any built document with PDF metadata; both layouts route through here so titles and
    /// dates are filled the same way.
    /// </summary>
    private static IDocument UstVeri(Document belge, BelgeYazici b, DateTime olusturma)
    {
        // Title and number are joined with one space and blank parts are dropped. Example: title
        // "Fatura" with no number gives "Fatura"; if both are blank, the program name is used
        // instead.
        string baslik = string.Join(" ", new[] { b.BelgeBasligi, b.BelgeNo }
            .Where(x => !string.IsNullOrWhiteSpace(x)));
        return belge.WithMetadata(new DocumentMetadata
        {
            Title = string.IsNullOrWhiteSpace(baslik) ? b.ProgramAdi : baslik,
            Author = string.IsNullOrWhiteSpace(b.Firma?.Ad) ? b.ProgramAdi : b.Firma!.Ad,
            Subject = b.AltBaslik ?? string.Empty,
            Creator = string.IsNullOrWhiteSpace(b.ProgramAdi) ? "Obvorio Yazılım" : b.ProgramAdi + " — Obvorio Yazılım",
            Producer = "ALMERO.Belge · QuestPDF",
            Language = "tr-TR",
            // Üretilen belge sistem saatinden farklı tarih taşımasın diye OlusturmaZamani buraya da geçirilir.
            CreationDate = new DateTimeOffset(olusturma),
            ModifiedDate = new DateTimeOffset(olusturma),
        });
    }

    /// <summary>
    /// The firm name is trimmed when present; otherwise the program name is returned as it stands.
    /// </summary>
    private static string FirmaAdi(BelgeYazici b) =>
        string.IsNullOrWhiteSpace(b.Firma?.Ad) ? b.ProgramAdi : b.Firma!.Ad.Trim();

    /// <summary>Tam antet: logo + firma bilgileri · belge başlığı / no / tarih.</summary>
    private static void TamAntet(IContainer x, BelgeYazici b, Color ana,
        (Image resim, float genislik, float yukseklik)? logo)
    {
        // The contact lines are built before the container chain, so the column lambda can skip
        // its block entirely when the list is empty.
        var firma = b.Firma;
        var satirlar = new System.Collections.Generic.List<string>();
        if (firma != null)
        {
            if (!string.IsNullOrWhiteSpace(firma.Adres)) satirlar.Add(firma.Adres.Trim());
            if (firma.IletisimSatiri.Length > 0) satirlar.Add(firma.IletisimSatiri);
            if (firma.VergiSatiri.Length > 0) satirlar.Add(firma.VergiSatiri);
            satirlar.AddRange(firma.EkSatirlar.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }

        // Three-part row: a fixed-width logo plus a 12 pt gap, the firm column taking the
        // remaining width, then a 16 pt gap and the title column, whose width is estimated from
        // its text.
        x.PaddingBottom(12, Unit.Point).BorderBottom(1.6f, Unit.Point).BorderColor(ana)
         .PaddingBottom(9, Unit.Point).Row(r =>
         {
             if (logo is { } l)
             {
                 // Width and height come from LogoHazirla, and FitArea keeps the image inside that
                 // box without stretching it.
                 r.ConstantItem(l.genislik, Unit.Point).AlignMiddle()
                  .Height(l.yukseklik, Unit.Point).Image(l.resim).FitArea();
                 r.ConstantItem(12, Unit.Point);
             }
             r.RelativeItem().AlignMiddle().Column(c =>
             {
                 c.Item().Text(FirmaAdi(b)).FontSize(13).Bold().FontColor(ana);
                 if (!string.IsNullOrWhiteSpace(firma?.Slogan))
                     c.Item().Text(firma!.Slogan.Trim()).FontSize(8).Italic().FontColor(Soluk);
                 if (satirlar.Count > 0)
                     c.Item().PaddingTop(3, Unit.Point).Column(s =>
                     {
                         foreach (var satir in satirlar)
                             s.Item().Text(satir).FontSize(8).FontColor(Etiket).LineHeight(1.25f);
                     });
             });
             r.ConstantItem(16, Unit.Point);
             r.ConstantItem(BaslikSutunuGenisligi(b), Unit.Point).AlignMiddle().Column(c =>
             {
                 if (!string.IsNullOrWhiteSpace(b.BelgeBasligi))
                     c.Item().AlignRight().Text(BelgeBicim.Buyuk(b.BelgeBasligi.Trim()))
                      .FontSize(14.5f).Bold().FontColor(ana).LetterSpacing(0.02f).LineHeight(1.15f);
                 if (!string.IsNullOrWhiteSpace(b.AltBaslik))
                     c.Item().PaddingTop(2, Unit.Point).AlignRight().Text(b.AltBaslik.Trim()).FontSize(9).FontColor(Etiket);
                 c.Item().PaddingTop(5, Unit.Point).AlignRight().Column(bilgi =>
                 {
                     if (!string.IsNullOrWhiteSpace(b.BelgeNo))
                         EtiketDeger(bilgi.Item().AlignRight(), "Belge No", b.BelgeNo.Trim());
                     // Date selection follows the same rule as the receipt header: free text
                     // first, then the formatted date, then today.
                     EtiketDeger(bilgi.Item().AlignRight(), "Tarih",
                         string.IsNullOrWhiteSpace(b.TarihMetni) ? BelgeBicim.Tarih(b.Tarih ?? DateTime.Today) : b.TarihMetni.Trim());
                 });
             });
         });
    }

    /// <summary>Başlık sütununun genişliği başlık, alt başlık ve belge numarasının uzunluğundan kestirilir.</summary>
    private static float BaslikSutunuGenisligi(BelgeYazici b)
    {
        // Each character is given an estimated width per font size: 9.4 pt for the upper-cased
        // title, 4.8 for the subtitle, 4.7 for the number, with 10 characters added to the number
        // for its "Belge No: " label.
        float baslik = BelgeBicim.Buyuk(b.BelgeBasligi ?? string.Empty).Trim().Length * 9.4f;
        float altBaslik = (b.AltBaslik?.Trim().Length ?? 0) * 4.8f;
        float bilgi = ((b.BelgeNo?.Trim().Length ?? 0) + 10) * 4.7f;
        // The result always lies between 140 and 232. Example: "FATURA" gives 56.4 and number
        // "A-123" gives 70.5, so 140 is used; a 30-character title gives 282, which is cut to 232.
        return Math.Clamp(Math.Max(Math.Max(baslik, altBaslik), Math.Max(bilgi, 140f)), 140f, 232f);
    }

    /// <summary>
    /// Draws "label: value" with a muted label and a semi-bold dark value; both letterhead info
    /// lines use it.
    /// </summary>
    private static void EtiketDeger(IContainer x, string etiket, string deger) =>
        x.Text(t =>
        {
            t.DefaultTextStyle(s => s.FontSize(8.5f));
            t.Span(etiket + ": ").FontColor(Soluk);
            t.Span(deger).SemiBold().FontColor(Koyu);
        });

    /// <summary>
    /// Continuation header for pages after the first: firm name on the left, title and number on
    /// the right, with a thinner rule than the full letterhead.
    /// </summary>
    private static void KisaAntet(IContainer x, BelgeYazici b, Color ana)
    {
        x.PaddingBottom(10, Unit.Point).BorderBottom(0.7f, Unit.Point).BorderColor(Cizgi)
         .PaddingBottom(4, Unit.Point).Row(r =>
         {
             r.RelativeItem().Text(FirmaAdi(b)).FontSize(8.5f).SemiBold().FontColor(ana);
             r.RelativeItem().AlignRight().Text(t =>
             {
                 t.DefaultTextStyle(s => s.FontSize(8.5f).FontColor(Soluk));
                 t.Span(b.BelgeBasligi);
                 if (!string.IsNullOrWhiteSpace(b.BelgeNo)) t.Span("  ·  " + b.BelgeNo.Trim());
             });
         });
    }

    /// <summary>
    /// A4 footer: an optional centred note above a rule, then a three-part row of program and
    /// timestamp, page counter, and credit line.
    /// </summary>
    private static void SayfaAlti(IContainer x, BelgeYazici b, DateTime olusturma)
    {
        x.Column(c =>
        {
            if (!string.IsNullOrWhiteSpace(b.AltNot))
                c.Item().PaddingBottom(4, Unit.Point).AlignCenter().Text(b.AltNot.Trim()).FontSize(7.5f).FontColor(Etiket);
            c.Item().BorderTop(0.7f, Unit.Point).BorderColor(Cizgi).PaddingTop(5, Unit.Point).Row(r =>
            {
                r.RelativeItem().Text(t =>
                {
                    t.DefaultTextStyle(s => s.FontSize(7.5f).FontColor(Soluk));
                    if (!string.IsNullOrWhiteSpace(b.ProgramAdi))
                    {
                        t.Span(b.ProgramAdi.Trim()).SemiBold();
                        t.Span("  ·  ");
                    }
                    t.Span(BelgeBicim.TarihSaat(olusturma));
                });
                // The centre slot has a fixed 92 pt width so the page counter stays centred
                // whatever the side texts measure; QuestPDF fills in the current and total page
                // numbers during layout.
                r.ConstantItem(92, Unit.Point).AlignCenter().Text(t =>
                {
                    t.DefaultTextStyle(s => s.FontSize(7.5f).FontColor(Soluk));
                    t.Span("Sayfa ");
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });
                r.RelativeItem().AlignRight().Text(t =>
                {
                    t.DefaultTextStyle(s => s.FontSize(7.5f).FontColor(Soluk));
                    t.Span("Obvorio Yazılım").SemiBold();
                    t.Span("  ·  ceyhanyazilim.example");
                });
            });
        });
    }

    // ---------------------------------------------------------------- içerik blokları

    private static void Bloklar(ColumnDescriptor c, System.Collections.Generic.IReadOnlyList<Blok> bloklar, Color ana, float genislik)
    {
        // An index loop is used instead of foreach because a section heading can consume the block
        // after it, and the loop then advances past that block.
        for (int i = 0; i < bloklar.Count; i++)
        {
            var blok = bloklar[i];
            if (blok is BolumBlogu bolum)
            {
                // A heading is paired with the next block unless there is none, or the next block
                // is another heading or a page break. Example: [heading, paragraph, table] draws
                // the heading and paragraph together and the table on its own.
                var sonraki = i + 1 < bloklar.Count && !(bloklar[i + 1] is BolumBlogu or SayfaSonuBlogu)
                    ? bloklar[i + 1] : null;
                // EnsureSpace(90) moves the heading and its first block to a new page when less
                // than 90 pt remain, so a heading is not left alone at the bottom of a page.
                c.Item().EnsureSpace(90).Column(g =>
                {
                    g.Item().PaddingTop(8, Unit.Point).PaddingBottom(7, Unit.Point)
                     .BorderBottom(0.6f, Unit.Point).BorderColor(InceCizgi)
                     .PaddingBottom(3, Unit.Point)
                     .Text(bolum.Baslik).FontSize(10.5f).Bold().FontColor(ana);
                    if (sonraki is not null) Blok(g, sonraki, ana, genislik);
                });
                // Skips the block that was already drawn inside the group, so it is not drawn a
                // second time.
                if (sonraki is not null) i++;
                continue;
            }
            Blok(c, blok, ana, genislik);
        }
    }

    /// <summary>
    /// Draws one block by its runtime type; types not listed fall through and draw nothing. The
    /// genislik value is the width available at this nesting level.
    /// </summary>
    private static void Blok(ColumnDescriptor c, Blok blok, Color ana, float genislik)
    {
        switch (blok)
        {
            // A heading reached here, not through Bloklar, gets the same styling but no
            // keep-with-next grouping.
            case BolumBlogu bolum:
                c.Item().PaddingTop(8, Unit.Point).PaddingBottom(7, Unit.Point)
                 .BorderBottom(0.6f, Unit.Point).BorderColor(InceCizgi)
                 .PaddingBottom(3, Unit.Point)
                 .Text(bolum.Baslik).FontSize(10.5f).Bold().FontColor(ana);
                break;

            case ParagrafBlogu p:
                // An explicit size sets the bottom spacing to 45% of the size but never below 6
                // pt. Example: size 20 gives 9, size 10 gives 6. Without a size, small paragraphs
                // get 4 and normal ones 6, with font sizes of 8.5 and 9.5.
                c.Item().PaddingBottom(p.Boyut is { } bp ? Math.Max(6f, bp * 0.45f)
                    : (p.Kucuk ? 4f : 6f), Unit.Point).Text(t =>
                        Yaz(t, p.Metin, p.Hiza, p.Boyut ?? (p.Kucuk ? 8.5f : 9.5f)));
                break;

            case KutuBlogu k:
                // PreventPageBreak moves the whole box to the next page rather than splitting it,
                // if it fits on one page.
                Kutu(c.Item().PaddingBottom(9, Unit.Point).PreventPageBreak(), k, ana, genislik);
                break;

            case KutularBlogu yan:
                c.Item().PaddingBottom(9, Unit.Point).PreventPageBreak().Row(r =>
                {
                    r.Spacing(10, Unit.Point);
                    // Each box's width is the total minus the 10 pt gaps, divided evenly. Example:
                    // 500 pt with three boxes gives (500 - 20) / 3 = 160. The zero-count branch
                    // only avoids dividing by zero, since the loop then adds nothing.
                    float sutun = yan.Kutular.Count == 0
                        ? genislik : (genislik - 10 * (yan.Kutular.Count - 1)) / yan.Kutular.Count;
                    foreach (var k in yan.Kutular)
                        Kutu(r.RelativeItem(), k, ana, sutun);
                });
                break;

            case SutunlarBlogu sutunlar:
            {
                c.Item().PreventPageBreak().Row(r =>
                {
                    r.Spacing(16, Unit.Point);
                    // Same even split with 16 pt gaps. Example: 500 pt and two columns gives 242
                    // each. Each column renders its own block list recursively with that width.
                    float sutunGenisligi = sutunlar.Sutunlar.Count == 0
                        ? genislik : (genislik - (sutunlar.Sutunlar.Count - 1) * 16f) / sutunlar.Sutunlar.Count;
                    foreach (var sutun in sutunlar.Sutunlar)
                        r.RelativeItem().Column(s => Bloklar(s, sutun.Bloklar, ana, sutunGenisligi));
                });
                break;
            }

            case TanimTablosuBlogu t:
                // EnsureSpace reserves room so the first rows do not start in the last few points
                // of a page; the table itself can still continue across pages.
                TanimTablosu(c.Item().PaddingBottom(9, Unit.Point).EnsureSpace(60), t);
                break;

            case TabloBlogu t:
                Tablo(c.Item().PaddingBottom(9, Unit.Point).EnsureSpace(80), t, genislik);
                break;

            case ToplamlarBlogu t:
                // The totals block is kept whole on one page when possible.
                Toplamlar(c.Item().PaddingBottom(10, Unit.Point).PreventPageBreak(), t, genislik);
                break;

            case NotBlogu n:
                c.Item().PaddingBottom(6, Unit.Point).Text(t =>
                {
                    t.DefaultTextStyle(s => s.FontSize(8.5f).FontColor(Etiket));
                    Parcalar(t, n.Metin);
                });
                break;

            case BilgiKutusuBlogu b:
                c.Item().PaddingBottom(9, Unit.Point).PreventPageBreak()
                 .Background(BilgiZemini).Border(0.8f, BilgiKenari).CornerRadius(4, Unit.Point)
                 .PaddingVertical(7, Unit.Point).PaddingHorizontal(9, Unit.Point).Text(t =>
                 {
                     t.DefaultTextStyle(s => s.FontSize(8.5f).FontColor(BilgiMetni));
                     Parcalar(t, b.Metin);
                 });
                break;

            case UzunMetinBlogu u:
                // The label is kept together with the start of the text through EnsureSpace(50),
                // while the long text may flow onto later pages.
                c.Item().PaddingBottom(8, Unit.Point).EnsureSpace(50).Column(s =>
                {
                    if (!string.IsNullOrWhiteSpace(u.Etiket)) s.Item().Text(u.Etiket).Bold();
                    s.Item().PaddingTop(2, Unit.Point).Text(t => Parcalar(t, u.Metin));
                });
                break;

            case ImzalarBlogu i:
                Imzalar(c.Item(), i);
                break;

            case GorselBlogu g:
                Gorsel(c.Item().PaddingBottom(9, Unit.Point), g);
                break;

            case SvgBlogu s:
                // With a fixed height the SVG is fitted inside that height; without one it is
                // scaled to the full available width.
                if (s.Yukseklik is { } yukseklik)
                    c.Item().PaddingBottom(9, Unit.Point).Height(yukseklik, Unit.Point).Svg(s.Svg).FitArea();
                else
                    c.Item().PaddingBottom(9, Unit.Point).Svg(s.Svg).FitWidth();
                break;

            case KarekodBlogu q:
                var qr = c.Item().PaddingBottom(9, Unit.Point);
                // Any alignment other than centre or right, including justified, places the code
                // at the left.
                qr = q.Hiza switch
                {
                    Hiza.Orta => qr.AlignCenter(),
                    Hiza.Sag => qr.AlignRight(),
                    _ => qr.AlignLeft(),
                };
                // The code is drawn in a square Boyut x Boyut area.
                qr.Width(q.Boyut, Unit.Point).Height(q.Boyut, Unit.Point).Svg(q.Svg).FitArea();
                break;

            case BoslukBlogu bo:
                c.Item().Height(bo.Yukseklik, Unit.Point);
                break;

            // A horizontal rule with 6 pt of space above and below.
            case CizgiBlogu:
                c.Item().PaddingVertical(6, Unit.Point).LineHorizontal(0.7f).LineColor(Cizgi);
                break;

            // A forced page break; Bloklar never groups it under a preceding heading.
            case SayfaSonuBlogu:
                c.Item().PageBreak();
                break;
        }
    }

    /// <summary>
    /// Bordered, rounded box with an optional accent-coloured title; genislik is the outer width
    /// before the border and padding are taken off.
    /// </summary>
    private static void Kutu(IContainer x, KutuBlogu k, Color ana, float genislik)
    {
        x.Border(0.8f, KutuCizgisi).CornerRadius(4, Unit.Point)
         .PaddingVertical(8, Unit.Point).PaddingHorizontal(10, Unit.Point)
         .Column(c =>
         {
             if (!string.IsNullOrWhiteSpace(k.Baslik))
                 c.Item().PaddingBottom(4, Unit.Point).Text(k.Baslik.Trim()).FontSize(9.5f).Bold().FontColor(ana);
             // A box that holds only paragraphs is drawn with tight 1.5 pt spacing instead of the
             // normal paragraph spacing. An empty list also takes this path and draws nothing
             // below the title.
             if (k.Icerik.Bloklar.All(b => b is ParagrafBlogu))
             {
                 foreach (var paragraf in k.Icerik.Bloklar.Cast<ParagrafBlogu>())
                     c.Item().PaddingBottom(1.5f, Unit.Point).Text(t =>
                         Yaz(t, paragraf.Metin, paragraf.Hiza, paragraf.Boyut ?? (paragraf.Kucuk ? 8.5f : 9.5f)));
             }
             else
                 Bloklar(c, k.Icerik.Bloklar, ana, genislik - KutuIcPayi);
         });
    }

    /// <summary>
    /// Two 0.8 pt borders plus two 10 pt horizontal paddings from Kutu: 0.8 + 0.8 + 10 + 10 = 21.6
    /// pt.
    /// </summary>
    private const float KutuIcPayi = 21.6f;

    private static void TanimTablosu(IContainer x, TanimTablosuBlogu t)
    {
        // Two-column mode applies only when Sutun is 2 and there is more than one pair; in every
        // other case a single table is drawn.
        if (t.Sutun == 2 && t.Ciftler.Count > 1)
        {
            // The left half gets the odd pair. Example: 5 pairs give 3 on the left and 2 on the
            // right.
            int yari = (t.Ciftler.Count + 1) / 2;
            x.Row(r =>
            {
                r.Spacing(18, Unit.Point);
                TanimTablo(r.RelativeItem(), t.Ciftler.Take(yari));
                TanimTablo(r.RelativeItem(), t.Ciftler.Skip(yari));
            });
            return;
        }
        TanimTablo(x, t.Ciftler);
    }

    private static void TanimTablo(IContainer x, System.Collections.Generic.IEnumerable<(string Ad, string Deger)> ciftler)
    {
        x.Table(tb =>
        {
            // Name and value columns split the width in a 42:58 ratio, and each pair fills one row
            // of two cells.
            tb.ColumnsDefinition(c => { c.RelativeColumn(42); c.RelativeColumn(58); });
            foreach (var (ad, deger) in ciftler)
            {
                tb.Cell().BorderBottom(0.6f, Unit.Point).BorderColor(InceCizgi)
                    .PaddingVertical(3.6f, Unit.Point).PaddingLeft(2).PaddingRight(8)
                    .Text(ad).SemiBold().FontSize(8.8f).FontColor(Etiket);
                tb.Cell().BorderBottom(0.6f, Unit.Point).BorderColor(InceCizgi)
                    .PaddingVertical(3.6f, Unit.Point).PaddingRight(2)
                    .Text(t => Parcalar(t, deger));
            }
        });
    }

    private static void Tablo(IContainer x, TabloBlogu t, float genislik)
    {
        System.Collections.Generic.IReadOnlyList<float> genislikler;
        // Automatic widths are used only when they give exactly one width per heading; otherwise
        // the stored widths are normalised by TabloOlcusu.Koru against the same total width.
        if (t.Otomatik)
        {
            var otomatik = TabloOlcusu.Hesapla(t.Basliklar, t.Satirlar, t.ToplamSatiri, genislik).Genislikler;
            genislikler = otomatik.Length == t.Basliklar.Count
                ? otomatik : TabloOlcusu.Koru(t.Genislikler, genislik);
        }
        else
            genislikler = TabloOlcusu.Koru(t.Genislikler, genislik);
        // A record copy carries the chosen widths, so the column definitions, the header row and
        // the total row all use identical ratios.
        t = t with { Genislikler = genislikler };

        x.Table(tb =>
        {
            tb.ColumnsDefinition(c =>
            {
                foreach (float oran in t.Genislikler) c.RelativeColumn(oran);
            });
            uint sutunSayisi = (uint)t.Basliklar.Count;

            tb.Header(h =>
            {
                // The header is a single cell spanning all columns, with an inner row weighted by
                // the same ratios, so its background and border run unbroken while the labels
                // still line up with the columns below. QuestPDF repeats it on each page the table
                // reaches.
                h.Cell().ColumnSpan(sutunSayisi).Background(BaslikZemini)
                 .BorderBottom(0.9f, Unit.Point).BorderColor(Cizgi)
                 .Row(r =>
                 {
                     for (int j = 0; j < t.Basliklar.Count; j++)
                     {
                         var hx = r.RelativeItem(t.Genislikler[j]).PaddingVertical(4.5f, Unit.Point).PaddingHorizontal(5);
                         if (t.SagaHizali.Contains(j)) hx = hx.AlignRight();
                         hx.Text(t.Basliklar[j]).SemiBold().FontSize(8.5f).FontColor(Koyu);
                     }
                 });
            });
            foreach (var satir in t.Satirlar)
            {
                // The heading count sets the number of cells per row: missing cells become empty
                // and extra cells in a row are ignored.
                for (int j = 0; j < t.Basliklar.Count; j++)
                {
                    var hx = tb.Cell().BorderBottom(0.6f, Unit.Point).BorderColor(InceCizgi);
                    // The optional minimum row height is applied before the padding, so it
                    // includes the padding.
                    if (t.EnAzSatirYuksekligi is { } eas) hx = hx.MinHeight(eas, Unit.Point);
                    hx = hx.PaddingVertical(4, Unit.Point).PaddingHorizontal(5);
                    if (t.SagaHizali.Contains(j)) hx = hx.AlignRight();
                    string metin = j < satir.Count ? satir[j] : string.Empty;
                    hx.Text(tx => { tx.DefaultTextStyle(s => s.FontSize(9)); Parcalar(tx, metin); });
                }
            }
            // The total row uses the same spanning-cell method as the header. Its text is reduced
            // to plain text and then made fully bold, so markup inside it does not change the
            // weight.
            if (t.ToplamSatiri is { } toplam)
                tb.Cell().ColumnSpan(sutunSayisi).Background(ToplamZemini)
                 .BorderTop(1f, Unit.Point).BorderColor(Koyu)
                 .Row(r =>
                 {
                     for (int j = 0; j < t.Basliklar.Count; j++)
                     {
                         var hx = r.RelativeItem(t.Genislikler[j]).PaddingVertical(4.5f, Unit.Point).PaddingHorizontal(5);
                         if (t.SagaHizali.Contains(j)) hx = hx.AlignRight();
                         string metin = j < toplam.Count ? toplam[j] : string.Empty;
                         hx.Text(KalinYazim.DuzMetin(metin)).FontSize(9).Bold().FontColor(Metin);
                     }
                 });
        });
    }

    private static void Toplamlar(IContainer x, ToplamlarBlogu t, float genislik)
    {
        x.Row(r =>
        {
            // Below 330 pt, for example inside a narrow column, the totals take the full width;
            // otherwise a 54:46 spacer pushes them to the right side.
            bool dar = genislik < 330f;
            if (!dar)
            {
                r.RelativeItem(54);
            }
            r.RelativeItem(dar ? 100 : 46).Table(tb =>
            {
                tb.ColumnsDefinition(c => { c.RelativeColumn(1.15f); c.RelativeColumn(1); });
                for (int i = 0; i < t.Ciftler.Count; i++)
                {
                    // The last pair is treated as the grand total, with a heavier dark rule, more
                    // padding and larger bold text.
                    bool son = i == t.Ciftler.Count - 1;
                    var (ad, deger) = t.Ciftler[i];
                    var adHucresi = tb.Cell().BorderBottom(son ? 1.4f : 0.6f, Unit.Point).BorderColor(son ? Koyu : InceCizgi)
                        .PaddingVertical(son ? 5f : 3.6f, Unit.Point).PaddingHorizontal(6);
                    var degerHucresi = tb.Cell().BorderBottom(son ? 1.4f : 0.6f, Unit.Point).BorderColor(son ? Koyu : InceCizgi)
                        .PaddingVertical(son ? 5f : 3.6f, Unit.Point).PaddingHorizontal(6).AlignRight();
                    if (son)
                    {
                        adHucresi.Text(ad).Bold().FontSize(10).FontColor(Koyu);
                        degerHucresi.Text(deger).Bold().FontSize(11).FontColor(Metin);
                    }
                    else
                    {
                        adHucresi.Text(ad).FontSize(9).FontColor(Etiket);
                        degerHucresi.Text(deger).FontSize(9.5f).SemiBold().FontColor(Metin);
                    }
                }
            });
        });
    }

    private static void Imzalar(IContainer x, ImzalarBlogu b)
    {
        x.PaddingTop(22, Unit.Point).PaddingBottom(6, Unit.Point).PreventPageBreak().Row(r =>
        {
            r.Spacing(26, Unit.Point);
            // A lone signature gets an empty slot before it, so it sits in the right half instead
            // of spanning the full width.
            if (b.Imzalar.Count == 1) r.RelativeItem();
            foreach (var imza in b.Imzalar)
            {
                r.RelativeItem().Column(c =>
                {
                    c.Item().AlignCenter().Text(imza.Etiket).FontSize(8.5f).SemiBold().FontColor(Etiket);
                    // The 34 pt gap above the line leaves room for a hand-written signature.
                    c.Item().PaddingTop(34, Unit.Point).LineHorizontal(0.8f).LineColor(Koyu);
                    if (string.IsNullOrWhiteSpace(imza.Ad))
                        c.Item().AlignCenter().PaddingTop(3, Unit.Point)
                         .Text("Ad Soyad · İmza").FontSize(7.5f).FontColor(Soluk);
                    else
                        c.Item().AlignCenter().PaddingTop(3, Unit.Point)
                         .Text(imza.Ad.Trim()).FontSize(9).SemiBold();
                    if (!string.IsNullOrWhiteSpace(imza.Aciklama))
                        c.Item().AlignCenter().Text(imza.Aciklama.Trim()).FontSize(7.5f).FontColor(Soluk);
                });
            }
        });
    }

    private static void Gorsel(IContainer x, GorselBlogu g)
    {
        Image resim;
        // Bytes QuestPDF cannot decode make the block draw nothing rather than failing the whole
        // document.
        try { resim = Image.FromBinaryData(g.Veri); }
        catch (Exception) { return; } // çözülemeyen dosya kesin yazı çıktısına engel olmaz

        float yukseklik = g.Yukseklik;
        // With a known pixel size the width follows the aspect ratio at the requested height;
        // otherwise the requested width is used as is, and it may be null.
        float? genislik = GorselBoyutu(g.Veri) is { } b
            ? yukseklik * b.en / b.boy
            : g.Genislik;
        // Too wide an image is scaled down in both directions. Example: height 100 and pixels 400
        // x 200 give width 200; a limit of 150 then gives height 75 and width 150.
        if (g.Genislik is { } gen && genislik > gen)
        {
            yukseklik *= gen / genislik.Value;
            genislik = gen;
        }

        var dis = g.Hiza switch
        {
            Hiza.Orta => x.AlignCenter(),
            Hiza.Sag => x.AlignRight(),
            _ => x.AlignLeft(),
        };
        // With neither a pixel size nor a requested width, no width limit is set and FitArea works
        // within the available width.
        if (genislik is { } w)
            dis = dis.MaxWidth(w, Unit.Point);

        dis.Height(yukseklik, Unit.Point)
           .Image(resim).FitArea();
    }

    /// <summary>Yazı parçası; <see cref="KalinYazim"/> ayırdığı kalın bölümler yarı kalın yazılır.</summary>
    private static void Yaz(TextDescriptor t, string metin, Hiza hiza, float boyut)
    {
        // Maps the alignment value onto the text block; any unlisted value falls back to left
        // alignment.
        switch (hiza)
        {
            case Hiza.Orta: t.AlignCenter(); break;
            case Hiza.Sag: t.AlignRight(); break;
            case Hiza.IkiYana: t.Justify(); break;
            default: t.AlignLeft(); break;
        }
        t.DefaultTextStyle(s => s.FontSize(boyut));
        Parcalar(t, metin);
    }

    private static void Parcalar(TextDescriptor t, string metin)
    {
        // Null text is drawn as empty text.
        metin ??= string.Empty;
        // Boş satırda tek ara ifadesi yığılmayı bozar; görünmez bir yazı ifadesi yerini tutar.
        if (metin.Contains('\n') && string.IsNullOrWhiteSpace(metin.Replace("\u200B", string.Empty, StringComparison.Ordinal)))
            metin = string.Join("\n", metin.Split('\n').Select(_ => "\u00A0"));
        // KalinYazim.Ayristir splits the text into (segment, bold) pairs in order; bold segments
        // are made semi-bold and the rest keep the current style.
        foreach (var (parca, kalin) in KalinYazim.Ayristir(metin))
        {
            var yazi = t.Span(parca);
            if (kalin) yazi.SemiBold();
        }
    }

    /// <summary>Hex renk okunur ton aralığında değilse koyulaştırılır; açık renk başlıkta kaybolmasın.</summary>
    internal static Color OkunurRenk(string hex)
    {
        // Null or malformed input falls back to BelgeYazici.VarsayilanAnaRenk, so the parsing
        // below always sees a valid #RGB or #RRGGBB value.
        string d = (hex ?? string.Empty).Trim();
        if (!RenkDeseni().IsMatch(d)) d = BelgeYazici.VarsayilanAnaRenk;
        // Short form is expanded by doubling each digit. Example: "#FFF" becomes "#FFFFFF".
        if (d.Length == 4) d = "#" + string.Concat(d.Skip(1).Select(c => $"{c}{c}"));
        int r = Convert.ToInt32(d[1..3], 16);
        int g = Convert.ToInt32(d[3..5], 16);
        int b = Convert.ToInt32(d[5..7], 16);
        // Relative luminance from the Rec. 709 weights, scaled to the range 0 to 1.
        double lum = (0.2126 * r + 0.7152 * g + 0.0722 * b) / 255.0;
        if (lum > 0.55)
        {
            // A light colour is scaled so its luminance becomes 0.8 x 0.55 = 0.44, before
            // truncation. Example: white at 1.0 gives k = 0.44, and each channel becomes (int)(255
            // x 0.44) = 112.
            double k = 0.55 / lum * 0.8;
            r = (int)(r * k); g = (int)(g * k); b = (int)(b * k);
        }
        return Color.FromRGB((byte)r, (byte)g, (byte)b);
    }

    /// <summary>
    /// Reads four bytes at offset o as a big-endian signed integer; the caller must make sure o + 3
    /// is inside the array. A set top bit gives a negative result.
    /// </summary>
    internal static int Int32Oku(byte[] d, int o) =>
        (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];

    /// <summary>
    /// Rejects zero or negative sizes, including the negative values Int32Oku returns when the top
    /// bit is set.
    /// </summary>
    internal static (int en, int boy)? GecerliBoyut(int en, int boy) =>
        en > 0 && boy > 0 ? (en, boy) : null;

    /// <summary>
    /// Pixel size from a PNG header or a JPEG frame header; null for anything else or a cut-off file.
    /// </summary>
    internal static (int en, int boy)? GorselBoyutu(byte[] d)
    {
        if (d is null) return null;
        // PNG: the 8-byte signature, then the IHDR chunk with width and height at offsets 16 and 20.
        if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            return GecerliBoyut(Int32Oku(d, 16), Int32Oku(d, 20));
        // Anything that is not PNG must start with the JPEG start-of-image marker, or null is
        // returned.
        if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return null;
        // JPEG: segments are walked to the first frame header (SOF0–SOF15 but DHT, JPG and DAC),
        // which holds height then width.
        int i = 2;
        // The walk stops with null as soon as a segment does not begin with 0xFF, which also
        // covers the compressed data after the start-of-scan marker.
        while (i + 3 < d.Length && d[i] == 0xFF)
        {
            int isaret = d[i + 1];
            // Fill bytes (0xFF repeated) are skipped one at a time.
            if (isaret == 0xFF) { i++; continue; }
            // TEM, RST0-RST7, SOI and EOI markers have no length field, so only the two marker
            // bytes are skipped.
            if (isaret == 0x01 || isaret is >= 0xD0 and <= 0xD9) { i += 2; continue; }
            if (isaret is >= 0xC0 and <= 0xCF && isaret is not (0xC4 or 0xC8 or 0xCC))
                return i + 8 < d.Length ? GecerliBoyut((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]) : null;
            // Other segments are skipped by their big-endian length, which counts its own two
            // bytes but not the marker.
            i += 2 + ((d[i + 2] << 8) | d[i + 3]);
        }
        return null;
    }

    /// <summary>Logoyu bir kez çözer; çok sayfalı belgelerde her sayfada yeniden çözülmez.</summary>
    private static (Image resim, float genislik, float yukseklik)? LogoHazirla(FirmaBilgisi? firma)
    {
        // Embedded bytes take priority; the file path is read only when the bytes are null or
        // empty and the file exists.
        if (firma is null) return null;
        var veri = firma.LogoBaytlari;
        try
        {
            if ((veri is null || veri.Length == 0) && !string.IsNullOrWhiteSpace(firma.LogoYolu)
                && File.Exists(firma.LogoYolu))
                veri = File.ReadAllBytes(firma.LogoYolu);
            if (veri is null || veri.Length == 0) return null;

            var resim = Image.FromBinaryData(veri);
            // Without a readable PNG or JPEG size, the logo is assumed to be 2.5 times wider than
            // it is tall.
            float oran = GorselBoyutu(veri) is { } b ? (float)b.en / b.boy : 2.5f; // ~2,5:1 logo
            float boy = LogoYuksekligi, en = boy * oran;
            // Wide logos are held at 120 pt wide and their height is reduced. Example: a 4:1 logo
            // would be 184 pt wide at 46 high, so it becomes 120 x 30.
            if (en > LogoEnGenis) { en = LogoEnGenis; boy = en / oran; }
            // Very narrow or flat logos are raised to at least 16 pt wide and 12 pt high.
            return (resim, Math.Max(16f, en), Math.Max(12f, boy));
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Accepts only "#" followed by exactly 3 or 6 hex digits; surrounding text or an alpha channel
    /// fails the match.
    /// </summary>
    [GeneratedRegex("^#([0-9A-Fa-f]{3}|[0-9A-Fa-f]{6})$")]
    private static partial Regex RenkDeseni();
}
