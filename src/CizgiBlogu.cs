/*
 * Sealed Blok record that adds no data of its own beyond what Blok holds.
 */
namespace ALMERO.Belge;

internal sealed record CizgiBlogu() : Blok;
