using System;
using System.Collections.Generic;
using System.Linq;

namespace ALMERO.Belge;

/// <summary>Tabloda hücrelerin sığması gereken <b>en dar</b> genişlik: ölçümlenen en uzun sözcük /
/// satırın önceden açılmamış hâli + iki yanına konacak boşluk. Böylece sütun metnin üzerine bindirmez,
/// rakam sütunu satır satır alta sarmaz ve düzen belgede hep aynıdır.</summary>
static class TabloOlcusu
{
    /// <summary>Hücrenin iki yanındaki toplam doldurma.</summary>
    public const float HucreBoslugu = 13;

    /// <summary>Bir sütunun en uzun sözcüğünün ve en uzun satırının genişliği.</summary>
    struct Olcu
    {
        public float Sozcuk;
        public float Satir;
    }

    /// <summary>Tüm sütunların asgari genişlikleri + istenen/kullanılabilir — gerekirse daraltılmış halleri.</summary>
    public static (float[] Genislikler, bool Sigiyor) Hesapla(IReadOnlyList<string> basliklar,
        IReadOnlyList<IReadOnlyList<string>> satirlar, IReadOnlyList<string> toplam, float genislik)
    {
        // Column count is the widest of the header and every row, so short rows simply leave later
        // columns unmeasured; with no headers and no rows the result is an empty array that counts
        // as fitting.
        var sutunSayisi = Math.Max(basliklar.Count, satirlar.Count == 0 ? 0 : satirlar.Max(s => s.Count));
        if (sutunSayisi == 0)
            return ([], true);

        // Widths below 20 pt are treated as 20, so a zero or negative width never divides the
        // space into nothing.
        var w = Math.Max(20, genislik);
        var enAz = new float[sutunSayisi];
        var tercih = new float[sutunSayisi];
        for (var i = 0; i < sutunSayisi; i++)
        {
            Olcu olcu = new();
            if (i < basliklar.Count) Olc(basliklar[i], 8.5f, true, ref olcu);
            foreach (var satir in satirlar)
                if (i < satir.Count) Olc(satir[i], 9, false, ref olcu);
            if (toplam is not null && i < toplam.Count) Olc(toplam[i], 9, true, ref olcu);
            // En az sözcük + hücre boşluğu; hiç sarmadan sığdırılmak istenen genişlik ise, çok sütunda sayfa genişliğini
            // aşmasın diye genişliğin %45'ini geçmez (sığıyorsa dağıtmada büyür).
            enAz[i] = Math.Max(olcu.Sozcuk, 6) + HucreBoslugu;
            // Preferred width is the longest line plus padding, never below the minimum and capped
            // at 45% of the width unless the minimum is larger: at w = 500 a 300 pt line is capped
            // at 225.
            tercih[i] = Math.Min(Math.Max(olcu.Satir + HucreBoslugu, enAz[i]), Math.Max(enAz[i], w * 0.45f));
        }

        var toplamEnAz = enAz.Sum();
        // Even the longest words do not fit, so minimums are scaled down in proportion and the
        // result is reported as not fitting.
        if (toplamEnAz > w)
            return (enAz.Select(m => w * m / toplamEnAz).ToArray(), false);

        var toplamTercih = tercih.Sum();
        if (toplamTercih <= w)
        {
            var artan = w - toplamTercih;
            // Spare space is shared in proportion to each preference: preferences 100 and 200 with
            // 90 spare become 130 and 260.
            return (tercih.Select(t => t + artan * t / toplamTercih).ToArray(), true);
        }

        // Tercihler sığmıyor: önce en az sözcük genişliklerine çekilir, artan alan her sütuna tercihine kadar
        // doğru orantıyla dağıtılır; hiçbir sütunun fazlası yoksa kalan yer her sütuna eşit verilir.
        var fazla = tercih.Zip(enAz, (a, b) => a - b).ToArray();
        var fazlaToplam = fazla.Sum();
        var kalan = w - toplamEnAz;
        // Each column gets its minimum plus a share of the rest in proportion to how far its
        // preference exceeds that minimum.
        return (enAz.Select((m, i) => m + (fazlaToplam <= 0 ? kalan / sutunSayisi : kalan * fazla[i] / fazlaToplam))
            .ToArray(), true);
    }

    /// <summary>Göreli genişlikleri verilen toplam genişliğe oranlar; dar kalan sütunlar en az değere çekilir.</summary>
    public static float[] Koru(IReadOnlyList<float> goreli, float genislik)
    {
        var n = goreli.Count;
        if (n == 0)
            return [];

        // Zero, negative, NaN and infinite ratios count as 1, so the sum is always positive.
        var oranlar = goreli.Select(x => x > 0 && !float.IsNaN(x) && !float.IsInfinity(x) ? x : 1).ToArray();
        var toplam = oranlar.Sum();
        var w = Math.Max(20, genislik);
        var hedef = oranlar.Select(x => w * x / toplam).ToArray();
        // The floor is 20 pt, or an equal share when n columns cannot each get 20.
        var enAz = Math.Min(20, w / n);
        if (hedef.All(x => x >= enAz))
            return hedef;

        var dar = hedef.Select(x => x < enAz).ToArray();
        var genisToplam = hedef.Where((_, i) => !dar[i]).Sum();
        var kalan = w - enAz * dar.Count(d => d);
        // Narrow columns are raised to the floor and the remaining width is taken from the wide
        // ones in proportion to their size.
        return hedef.Select((x, i) => dar[i] ? enAz : genisToplam <= 0 ? enAz : x * kalan / genisToplam)
            .ToArray();
    }

    /// <summary>Bir hücrenin metnini satır satır ölçer: her satırın kalın / normal parçalarının
    /// toplam genişliği + en uzun sözcüğü.</summary>
    static void Olc(string? metin, float boyut, bool hepsiKalin, ref Olcu olcu)
    {
        if (string.IsNullOrEmpty(metin))
            return;
        // Each line is measured on its own; the longest line sets the preferred width.
        foreach (var satir in metin.Split('\n'))
        {
            var parcalar = KalinYazim.Ayristir(satir);
            float genislik = 0;
            foreach (var (parca, kalin) in parcalar)
            {
                // Header and total cells are measured bold throughout, because bold text is wider.
                var k = hepsiKalin || kalin;
                genislik += MetinOlcer.Genislik(parca, boyut, k);
                // En uzun sözcük = tireli / noktalı adlar tek öbek sayılsın diye ayraçta değil, yalnız boşlukta bölünür.
                foreach (var soz in parca.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    olcu.Sozcuk = Math.Max(olcu.Sozcuk, MetinOlcer.Genislik(soz, boyut, k));
            }
            olcu.Satir = Math.Max(olcu.Satir, genislik);
        }
    }
}
