using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HukukPusula;

/// <summary>
/// Hukuk Pusula Demo.
/// </summary>
public static class HkpDemo
{
    /// <summary>
    /// Each call builds a fresh loader, so no state carries between loads.
    /// </summary>
    public static void Yukle(Uygulama app) => new HkpDemoYukleyici(app).Yukle();
}
