/*
 * Declares result records for calculations; as positional records they compare by value, and their
 * properties are set only through their constructors.
 */
using System.Collections.Generic;

namespace HukukPusula;

public sealed record Makbuz(decimal Brut, decimal Kdv, decimal Stopaj, decimal Net);

public sealed record AautDilim(decimal Tutar, decimal Oran, decimal Ucret);
/// <summary>
/// Record equality compares Dilimler by list reference, not by contents, and the list itself can
/// still be changed after construction.
/// </summary>
public sealed record TarifeUcreti(decimal Maktu, decimal Nispi, List<AautDilim> Dilimler, decimal Ucret);

public sealed record ZamanOzeti(decimal Saat, decimal AcikSaat, decimal AcikTutar, int Adet);
public sealed record FaturaSonucu(int Adet, decimal Saat, decimal Tutar);

public sealed record FaizSatiri(string Bas, string Bit, int Gun, decimal Anapara, decimal Oran, decimal Faiz);
public sealed record OncesiFaiz(string Aciklama, decimal Tutar, string Bas, decimal Faiz, List<FaizSatiri> Satirlar);
