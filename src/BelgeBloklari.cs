/*
 * Immutable content block records, each deriving from Blok and holding only the data needed to
 * draw one kind of document content.
 */
namespace ALMERO.Belge;

/// <summary>
/// Base of every content block; BelgeCizici switches on the concrete record.
/// </summary>
abstract record Blok;

sealed record BolumBlogu(string Baslik) : Blok;

sealed record ParagrafBlogu(string Metin, Hiza Hiza, bool Kucuk, float? Boyut) : Blok;

sealed record KutuBlogu(string? Baslik, BelgeIcerigi Icerik) : Blok;

/// <summary>
/// Holds KutuBlogu records directly, so its items are typed as that record rather than any Blok.
/// </summary>
sealed record KutularBlogu(IReadOnlyList<KutuBlogu> Kutular) : Blok;

sealed record SutunlarBlogu(IReadOnlyList<BelgeIcerigi> Sutunlar) : Blok;

sealed record TanimTablosuBlogu(IReadOnlyList<(string, string)> Ciftler, int Sutun) : Blok;

/// <summary>
/// Otomatik and EnAzSatirYuksekligi default to false and null, so callers may omit them.
/// </summary>
sealed record TabloBlogu(
	IReadOnlyList<string> Basliklar,
	IReadOnlyList<IReadOnlyList<string>> Satirlar,
	IReadOnlySet<int> SagaHizali,
	IReadOnlyList<string> ToplamSatiri,
	IReadOnlyList<float> Genislikler,
	bool Otomatik = false,
	float? EnAzSatirYuksekligi = null)
	: Blok;

sealed record ToplamlarBlogu(IReadOnlyList<(string, string)> Ciftler) : Blok;

sealed record NotBlogu(string Metin) : Blok;

sealed record BilgiKutusuBlogu(string Metin) : Blok;

sealed record UzunMetinBlogu(string Etiket, string Metin) : Blok;

sealed record ImzalarBlogu(IReadOnlyList<Imza> Imzalar) : Blok;

/// <summary>
/// Record equality compares Veri by array reference, so two blocks with identical bytes in separate
/// arrays are unequal.
/// </summary>
sealed record GorselBlogu(byte[] Veri, float Yukseklik, float? Genislik, Hiza Hiza) : Blok;

sealed record SvgBlogu(string Svg, float? Yukseklik) : Blok;
