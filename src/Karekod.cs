/*
 * Builds QR Code symbols from text without any outside package. Matris turns the UTF-8 bytes into
 * data codewords and appends Reed-Solomon error-correction codewords computed over GF(256). It
 * then draws the fixed function patterns, lays the bits out in zigzag order, tries all eight masks
 * and keeps the one with the lowest penalty score. A second grid, islev, marks the modules owned
 * by function patterns and format bits, so that data placement and masking skip them. Svg draws
 * the chosen matrix as one path inside a white four-module quiet zone.
 */
using System.Globalization;
using System.Text;

namespace ALMERO.Belge;

/// <summary>Karekod üretici düzeyi: okuma sağlamlığı karşılığında kapasite.</summary>
public enum KarekodDuzeyi
{
    /// <summary>
    /// The numeric order of these members indexes the rows of VeriKod, HataKod and DuzeyBitleri, so
    /// adding or reordering a level needs matching table rows.
    /// </summary>
    L, // ~%7 hata düzeltme
    M, // ~%15 hata düzeltme
}

/// <summary>
/// QR Code Model 2, bayt kodlama UTF-8, sürüm 1–5. Harici paket kullanmaz;
/// ISO 18004 kurallarına göre en uygun maske (ceza puanı) seçilir.
/// </summary>
public static class Karekod
{
    // Sürümlere göre [L, M] veri sözcüğü ve hata düzeltme sözcüğü tabloları (ISO 18004).
    private static readonly int[][] VeriKod =
    [
        [0, 19, 34, 55, 80, 108],   // L
        [0, 16, 28, 44],            // M
    ];
    /// <summary>
    /// Indexed like VeriKod, with index 0 unused because versions start at 1; the row lengths cap
    /// Matris at version 5 for L and version 3 for M.
    /// </summary>
    private static readonly int[][] HataKod =
    [
        [0, 7, 10, 15, 20, 26],     // L
        [0, 10, 16, 26],            // M
    ];
    // Düzey biçim bilgisi biti: L=01, M=00 (ISO 18004)
    private static readonly int[] DuzeyBitleri = [0b01, 0b00];

    /// <summary>Seçilen düzeyde kodlanabilecek en çok UTF-8 bayt sayısı.</summary>
    public static int EnCokBayt(KarekodDuzeyi duzey = KarekodDuzeyi.L)
    {
        // For L this gives 108 - 2 = 106 bytes, and for M it gives 44 - 2 = 42.
        return VeriKod[(int)duzey][^1] - 2; // 4 bit kip ve 8 bit uzunluk için 2 sözcük pay
    }

    /// <summary>Metni QR matrise dönüştürür; <c>true</c> = koyu modül.</summary>
    public static bool[,] Matris(string metin, KarekodDuzeyi duzey = KarekodDuzeyi.L)
    {
        // A null text becomes zero bytes, which still yields a version-1 symbol.
        var veri = Encoding.UTF8.GetBytes(metin ?? string.Empty);
        var kapasiteler = VeriKod[(int)duzey];
        // Picks the smallest version whose data capacity holds the bytes plus two header
        // codewords: 17 bytes at L need 19 and fit version 1, while 18 bytes move on to version 2.
        int sur = 1;
        while (sur < kapasiteler.Length && veri.Length + 2 > kapasiteler[sur]) sur++;
        if (sur >= kapasiteler.Length)
            throw new ArgumentException($"Karekod metni çok uzun (en çok {EnCokBayt(duzey)} bayt).", nameof(metin));

        var sozcukler = KodSozcukleri(veri, sur, duzey);
        // Version 1 gives 21×21 modules and version 5 gives 37×37.
        int boyut = 17 + 4 * sur;
        var m = new bool[boyut, boyut];
        var islev = new bool[boyut, boyut];
        IslevDesenleri(m, islev, boyut, sur);
        // The format strips are drawn before data so that islev already marks them as reserved
        // when VeriYerlestir walks the grid; each mask candidate later rewrites them.
        BicimYaz(m, islev, boyut, duzey, 0);
        VeriYerlestir(m, islev, boyut, sozcukler);

        // Cezaları karşılaştır, en iyi maskeyi al
        bool[,]? en = null;
        int enCeza = int.MaxValue;
        for (int maske = 0; maske < 8; maske++)
        {
            // Each candidate starts from a clone of the unmasked matrix, because masking toggles
            // modules and would compound if applied twice.
            var aday = (bool[,])m.Clone();
            MaskeUygula(aday, islev, boyut, maske);
            // The format bits encode the mask number, so they must be rewritten for each candidate
            // before scoring.
            BicimYaz(aday, islev, boyut, duzey, maske);
            int ceza = Ceza(aday, boyut);
            // The strict comparison keeps the lower mask number on ties.
            if (ceza < enCeza) { enCeza = ceza; en = aday; }
        }
        return en!;
    }

    /// <summary>Metni bağımsız SVG karekoda dönüştürür. <paramref name="modulPiksel"/> modül başına pikseldir.</summary>
    public static string Svg(string metin, int modulPiksel = 4, KarekodDuzeyi duzey = KarekodDuzeyi.L, string koyuRenk = "#000000")
    {
        var m = Matris(metin, duzey);
        int boyut = m.GetLength(0);
        // Version 1 at 4 px gives (21 + 8) × 4 = 116 px, while the viewBox stays in module units.
        int kenar = (boyut + 8) * Math.Max(1, modulPiksel); // 4 modül sessiz bölge
        var sb = new StringBuilder();
        sb.Append(CultureInfo.InvariantCulture, $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{kenar}\" height=\"{kenar}\" viewBox=\"0 0 {boyut + 8} {boyut + 8}\" shape-rendering=\"crispEdges\">");
        sb.Append(CultureInfo.InvariantCulture, $"<rect x=\"0\" y=\"0\" width=\"{boyut + 8}\" height=\"{boyut + 8}\" fill=\"#ffffff\"/><path fill=\"{koyuRenk}\" d=\"");
        for (int y = 0; y < boyut; y++)
            for (int x = 0; x < boyut; x++)
                if (m[y, x]) sb.Append(CultureInfo.InvariantCulture, $"M{x + 4},{y + 4}h1v1h-1z");
        sb.Append("\"/></svg>");
        return sb.ToString();
    }

    // ---------------- kodlama ----------------

    internal static byte[] KodSozcukleri(byte[] veri, int surum, KarekodDuzeyi duzey)
    {
        var bitler = new List<bool>();
        // Appends the lowest adet bits of deger, most significant bit first.
        void Ekle(int deger, int adet) { for (int k = adet - 1; k >= 0; k--) bitler.Add(((deger >> k) & 1) != 0); }

        Ekle(0b0100, 4);            // bayt kipi
        // Eight bits are enough because the largest capacity, 106 bytes, is below 256.
        Ekle(veri.Length, 8);       // sürüm ≤9: 8 bit uzunluk
        foreach (var b in veri) Ekle(b, 8);
        int toplam = VeriKod[(int)duzey][surum];
        int kapasite = toplam * 8;
        // Up to four zero bits; the count is zero when the data already fills the capacity.
        Ekle(0, Math.Min(4, kapasite - bitler.Count)); // sonlandırıcı
        while (bitler.Count % 8 != 0) bitler.Add(false);
        int pad = 0xEC;
        // XOR with 0xEC ^ 0x11 switches the pad byte between 0xEC and 0x11 each time.
        while (bitler.Count < kapasite) { Ekle(pad, 8); pad ^= 0xEC ^ 0x11; }

        var kod = new byte[toplam];
        // bitler now holds exactly toplam × 8 bits, which are packed most significant bit first.
        for (int i = 0; i < bitler.Count; i++)
            if (bitler[i]) kod[i >> 3] |= (byte)(1 << (7 - (i & 7)));

        // The error-correction codewords follow the data codewords as one block.
        var hata = Kalan(kod, Bolen(HataKod[(int)duzey][surum]));
        return kod.Concat(hata).ToArray();
    }

    private static void IslevDesenleri(bool[,] m, bool[,] islev, int boyut, int surum)
    {
        void Koy(int x, int y, bool koyu) { m[y, x] = koyu; islev[y, x] = true; }
        // bulucular + ayraçlar
        foreach (var (cx, cy) in new[] { (3, 3), (boyut - 4, 3), (3, boyut - 4) })
            for (int dy = -4; dy <= 4; dy++)
                for (int dx = -4; dx <= 4; dx++)
                {
                    int x = cx + dx, y = cy + dy;
                    if (x < 0 || y < 0 || x >= boyut || y >= boyut) continue;
                    int mesafe = Math.Max(Math.Abs(dx), Math.Abs(dy));
                    Koy(x, y, mesafe != 2 && mesafe != 4);
                }
        // zamanlama
        for (int i = 0; i < boyut; i++)
        {
            // Alternates dark and light starting dark at index 0, leaving cells the finders
            // already own.
            if (!islev[6, i]) Koy(i, 6, i % 2 == 0);
            if (!islev[i, 6]) Koy(6, i, i % 2 == 0);
        }
        // hizalama (sürüm ≥2)
        if (surum >= 2)
        {
            // Draws one alignment pattern centred at boyut - 7 (18 for version 2), dark except for
            // the ring at distance 1.
            int c = boyut - 7;
            for (int dy = -2; dy <= 2; dy++)
                for (int dx = -2; dx <= 2; dx++)
                    Koy(c + dx, c + dy, Math.Max(Math.Abs(dx), Math.Abs(dy)) != 1);
        }
    }

    private static void VeriYerlestir(bool[,] m, bool[,] islev, int boyut, byte[] tum)
    {
        // The counter advances only on free modules; those after the last data bit keep their
        // false value.
        int bit = 0;
        foreach (var (x, y) in Zikzak(boyut))
        {
            if (islev[y, x]) continue;
            if (bit < tum.Length * 8)
                m[y, x] = ((tum[bit >> 3] >> (7 - (bit & 7))) & 1) != 0;
            bit++;
        }
    }

    internal static IEnumerable<(int x, int y)> Zikzak(int boyut)
    {
        // Walks two-column strips from the right. Column 6 holds the vertical timing line, so sag
        // jumps to 5 and later strips are 3 and 1.
        for (int sag = boyut - 1; sag >= 1; sag -= 2)
        {
            if (sag == 6) sag = 5;
            for (int dikey = 0; dikey < boyut; dikey++)
                for (int j = 0; j < 2; j++)
                {
                    // The direction alternates per strip: at size 21, sag 20 runs upward and sag
                    // 18 downward.
                    bool yukari = ((sag + 1) & 2) == 0;
                    yield return (sag - j, yukari ? boyut - 1 - dikey : dikey);
                }
        }
    }

    internal static void MaskeUygula(bool[,] m, bool[,] islev, int boyut, int maske)
    {
        for (int y = 0; y < boyut; y++)
            for (int x = 0; x < boyut; x++)
                if (!islev[y, x] && MaskeKosulu(maske, x, y)) m[y, x] = !m[y, x];
    }

    /// <summary>
    /// x is the column and y is the row; any mask value above 6 uses pattern 7.
    /// </summary>
    private static bool MaskeKosulu(int maske, int x, int y) => maske switch
    {
        0 => (x + y) % 2 == 0,
        1 => y % 2 == 0,
        2 => x % 3 == 0,
        3 => (x + y) % 3 == 0,
        4 => (x / 3 + y / 2) % 2 == 0,
        5 => x * y % 2 + x * y % 3 == 0,
        6 => (x * y % 2 + x * y % 3) % 2 == 0,
        _ => ((x + y) % 2 + x * y % 3) % 2 == 0,
    };

    /// <summary>15 bitlik biçim bilgisi (düzey + maske); BCH ile korunur. Test: ISO örneği 0x77C4.</summary>
    internal static int BicimBitleri(KarekodDuzeyi duzey, int maske)
    {
        // The five data bits are two level bits followed by three mask bits. The loop leaves the
        // 10-bit BCH remainder, and 0x5412 is the standard format mask; M with mask 0 gives veri 0
        // and a remainder of 0, so the result is exactly 0x5412.
        int veri = (DuzeyBitleri[(int)duzey] << 3) | maske, kalan = veri;
        for (int i = 0; i < 10; i++) kalan = (kalan << 1) ^ ((kalan >> 9) * 0b10100110111);
        return ((veri << 10) | (kalan & 0x3FF)) ^ 0x5412;
    }

    private static void BicimYaz(bool[,] m, bool[,] islev, int boyut, KarekodDuzeyi duzey, int maske)
    {
        int bitler = BicimBitleri(duzey, maske);
        bool B(int i) => ((bitler >> i) & 1) != 0;
        void K(int x, int y, bool g) { m[y, x] = g; islev[y, x] = true; }
        // The first copy goes down column 8 and then along row 8 around the top-left finder,
        // skipping row 6 and column 6 where the timing line runs.
        for (int i = 0; i <= 5; i++) K(8, i, B(i));
        K(8, 7, B(6)); K(8, 8, B(7)); K(7, 8, B(8));
        for (int i = 9; i < 15; i++) K(14 - i, 8, B(i));
        // The second copy is split between row 8 near the right edge and column 8 near the bottom.
        for (int i = 0; i < 8; i++) K(boyut - 1 - i, 8, B(i));
        for (int i = 8; i < 15; i++) K(8, boyut - 15 + i, B(i));
        // Written after the format bits and also marked as a function module, so it is never
        // masked.
        K(8, boyut - 8, true); // sabit koyu modül
    }

    // ---------------- GF(256) ----------------

    internal static int Carp(int x, int y)
    {
        int z = 0;
        for (int i = 7; i >= 0; i--)
        {
            // Shift-and-add multiplication that reduces by x^8+x^4+x^3+x^2+1 whenever bit 8
            // appears; for example Carp(0x80, 2) gives 0x100 ^ 0x11D = 0x1D.
            z = (z << 1) ^ ((z >> 7) * 0b100011101);
            z ^= ((y >> i) & 1) * x;
        }
        return z & 0xFF;
    }

    internal static byte[] Bolen(int derece)
    {
        var k = new byte[derece];
        // Builds the product of (x - α^i) for i below derece, highest coefficients first, with the
        // leading 1 left out.
        k[derece - 1] = 1;
        int kok = 1;
        for (int i = 0; i < derece; i++)
        {
            for (int j = 0; j < k.Length; j++)
            {
                k[j] = (byte)Carp(k[j], kok);
                if (j + 1 < k.Length) k[j] ^= k[j + 1];
            }
            kok = Carp(kok, 0b10);
        }
        return k;
    }

    internal static byte[] Kalan(byte[] veri, byte[] bolen)
    {
        var r = new byte[bolen.Length];
        foreach (var b in veri)
        {
            // Long division in shift-register form: the leading term times the divisor is folded
            // into the remainder, which ends up as derece error-correction codewords.
            int baş = b ^ r[0];
            Array.Copy(r, 1, r, 0, r.Length - 1);
            r[^1] = 0;
            for (int i = 0; i < r.Length; i++) r[i] ^= (byte)Carp(bolen[i], baş);
        }
        return r;
    }

    // ---------------- maske cezası (ISO 18004) ----------------

    private static int Ceza(bool[,] m, int n)
    {
        int ceza = 0;
        // The first pass scans rows and the second scans columns.
        for (int dik = 0; dik < 2; dik++)
        {
            for (int i = 0; i < n; i++)
            {
                int seri = 0;
                bool son = false;
                var satir = new StringBuilder(n + 8);
                // Four light modules on each side let finder-like patterns at the edge count as
                // bordered by the quiet zone.
                satir.Append("0000");
                for (int j = 0; j < n; j++)
                {
                    bool a = dik == 0 ? m[i, j] : m[j, i];
                    satir.Append(a ? '1' : '0');
                    if (j > 0 && a == son) seri++;
                    else { if (seri >= 5) ceza += 3 + (seri - 5); seri = 1; }
                    son = a;
                }
                if (seri >= 5) ceza += 3 + (seri - 5);
                satir.Append("0000");
                string s = satir.ToString();
                int bul = s.IndexOf("1011101", StringComparison.Ordinal);
                while (bul >= 0)
                {
                    // Each 1011101 pattern with four light modules on either side adds 40.
                    if ((bul >= 4 && s.Substring(bul - 4, 4) == "0000") || (bul + 11 <= s.Length && s.Substring(bul + 7, 4) == "0000")) ceza += 40;
                    bul = s.IndexOf("1011101", bul + 1, StringComparison.Ordinal);
                }
            }
        }
        int koyu = 0;
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                if (m[y, x]) koyu++;
                // Every 2×2 block of one colour adds 3, and overlapping blocks count separately.
                if (x + 1 < n && y + 1 < n && m[y, x] == m[y, x + 1] && m[y, x] == m[y + 1, x] && m[y, x] == m[y + 1, x + 1]) ceza += 3;
            }
        // Integer percent of dark modules: 70% gives |70 - 50| / 5 × 10 = 40, and 52% gives 0.
        int oran = koyu * 100 / (n * n);
        ceza += Math.Abs(oran - 50) / 5 * 10;
        return ceza;
    }
}
