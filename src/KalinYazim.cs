namespace ALMERO.Belge;

/// <summary>Metindeki <c>**kalın**</c> işaretleri: iki işaret arası kalın yazılır, işaretler basılmaz.</summary>
internal static class KalinYazim
{
    /// <summary>
    /// Pieces in order; an unpaired marker stays as text. Text without markers is one plain piece.
    /// </summary>
    public static IReadOnlyList<(string parca, bool kalin)> Ayristir(string metin)
    {
        var parcalar = (metin ?? string.Empty).Split("**");
        // An even count means the last marker has no pair, so it is put back into the last piece.
        if (parcalar.Length % 2 == 0)
            parcalar = [.. parcalar[..^2], parcalar[^2] + "**" + parcalar[^1]];
        var sonuc = parcalar.Select((p, i) => (parca: p, kalin: i % 2 == 1)).Where(p => p.parca.Length > 0).ToList();
        return sonuc.Count > 0 ? sonuc : [(metin ?? string.Empty, false)];
    }

    /// <summary>Metnin işaretsiz hâli.</summary>
    public static string DuzMetin(string metin) => string.Concat(Ayristir(metin).Select(p => p.parca));
}
