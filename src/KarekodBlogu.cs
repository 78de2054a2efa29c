/*
 * Sealed Blok record holding a string Svg, a float Boyut and a Hiza, all compared by value.
 */
namespace ALMERO.Belge;

internal sealed record KarekodBlogu(string Svg, float Boyut, Hiza Hiza) : Blok;
