/*
 * Sealed Blok record with no members of its own, so only its type sets it apart.
 */
namespace ALMERO.Belge;

internal sealed record SayfaSonuBlogu() : Blok;
