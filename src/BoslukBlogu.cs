/*
 * Sealed record deriving from Blok that carries one float, Yukseklik, set at construction and
 * compared by value.
 */
namespace ALMERO.Belge;

internal sealed record BoslukBlogu(float Yukseklik) : Blok;
