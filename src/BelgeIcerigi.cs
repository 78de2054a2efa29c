namespace ALMERO.Belge;

/// <summary>Belgenin sıralı içerik blokları. Bloklar yalnız bu yöntemlerle eklenir; her biri zincirleme
/// için nesnenin kendisini döndürür. Kutu ve sütunların içeriği de birer <see cref="BelgeIcerigi"/>'dir.</summary>
public class BelgeIcerigi
{
    private readonly List<Blok> bloklar = [];

    internal IReadOnlyList<Blok> Bloklar => bloklar;

    private BelgeIcerigi Ekle(Blok blok)
    {
        bloklar.Add(blok);
        return this;
    }

    public BelgeIcerigi Bolum(string baslik) => Ekle(new BolumBlogu(baslik));

    public BelgeIcerigi Paragraf(string metin, Hiza hiza = Hiza.Sol, bool kucuk = false, float? boyut = null) =>
        Ekle(new ParagrafBlogu(metin, hiza, kucuk, boyut));

    public BelgeIcerigi Not(string metin) => Ekle(new NotBlogu(metin));

    public BelgeIcerigi BilgiKutusu(string metin) => Ekle(new BilgiKutusuBlogu(metin));

    public BelgeIcerigi UzunMetin(string etiket, string metin) => Ekle(new UzunMetinBlogu(etiket, metin));

    /// <summary>Çerçeveli kutu; her satır bir paragraf olur.</summary>
    public BelgeIcerigi Kutu(KutuIcerigi icerik) => Ekle(KutuBlogu(icerik));

    /// <summary>Çerçeveli kutu; içeriğini verilen işlev yeni bir <see cref="BelgeIcerigi"/>'ne doldurur.</summary>
    public BelgeIcerigi Kutu(string? baslik, Action<BelgeIcerigi> doldur) => Ekle(new KutuBlogu(baslik, Doldur(doldur)));

    /// <summary>Yan yana kutular.</summary>
    public BelgeIcerigi Kutular(params KutuIcerigi[] kutular) => Ekle(new KutularBlogu(kutular.Select(KutuBlogu).ToList()));

    /// <summary>Yan yana sütunlar; her işlev bir sütunu doldurur.</summary>
    public BelgeIcerigi Sutunlar(params Action<BelgeIcerigi>[] sutunlar) => Ekle(new SutunlarBlogu(sutunlar.Select(Doldur).ToList()));

    /// <summary>Etiket–değer çiftleri, bir ya da iki sütunda.</summary>
    public BelgeIcerigi TanimTablosu(IEnumerable<(string, string)> ciftler, int sutun = 1) =>
        Ekle(new TanimTablosuBlogu(ciftler.ToList(), sutun));

    /// <summary>Genişlikler verilmezse sütunlar eşit paylaşılır; <paramref name="otomatik"/> genişlikleri metinden hesaplar.</summary>
    public BelgeIcerigi Tablo(IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar,
        IEnumerable<int>? sagaHizali = null, IReadOnlyList<string>? toplamSatiri = null,
        IReadOnlyList<float>? genislikler = null, bool otomatik = false, float? enAzSatirYuksekligi = null) =>
        Ekle(new TabloBlogu(basliklar, satirlar.ToList(), new HashSet<int>(sagaHizali ?? []), toplamSatiri!,
            genislikler ?? Enumerable.Repeat(1f, basliklar.Count).ToList(), otomatik, enAzSatirYuksekligi));

    /// <summary>Ara toplamlar ve genel toplam; son çift genel toplamdır.</summary>
    public BelgeIcerigi Toplamlar(params (string, string)[] ciftler) => Ekle(new ToplamlarBlogu(ciftler));

    public BelgeIcerigi Imzalar(params Imza[] imzalar) => Ekle(new ImzalarBlogu(imzalar));

    /// <summary>PNG/JPEG görsel; genişlik verilirse en çok o kadar yer kaplar.</summary>
    public BelgeIcerigi Gorsel(byte[] veri, float yukseklik, float? genislik = null, Hiza hiza = Hiza.Sol) =>
        Ekle(new GorselBlogu(veri, yukseklik, genislik, hiza));

    public BelgeIcerigi Svg(string svg, float? yukseklik = null) => Ekle(new SvgBlogu(svg, yukseklik));

    /// <summary>Metni karekod olarak çizer; <paramref name="boyut"/> kenar uzunluğudur (pt).</summary>
    public BelgeIcerigi Karekod(string metin, float boyut, Hiza hiza = Hiza.Sol) =>
        Ekle(new KarekodBlogu(ALMERO.Belge.Karekod.Svg(metin), boyut, hiza));

    public BelgeIcerigi Bosluk(float yukseklik) => Ekle(new BoslukBlogu(yukseklik));

    public BelgeIcerigi Cizgi() => Ekle(new CizgiBlogu());

    public BelgeIcerigi SayfaSonu() => Ekle(new SayfaSonuBlogu());

    private static KutuBlogu KutuBlogu(KutuIcerigi kutu)
    {
        var icerik = new BelgeIcerigi();
        foreach (var satir in kutu.Satirlar) icerik.Paragraf(satir);
        return new KutuBlogu(kutu.Baslik, icerik);
    }

    private static BelgeIcerigi Doldur(Action<BelgeIcerigi> doldur)
    {
        var icerik = new BelgeIcerigi();
        doldur(icerik);
        return icerik;
    }
}
