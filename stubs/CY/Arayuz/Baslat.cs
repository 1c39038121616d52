// Stands in for the missing CY platform: the program entry that opens the database and shows the window.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

public static class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        var dosya = args.Length > 0 ? args[0] : Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            sektor.Marka.AsciiAd, sektor.Marka.AsciiAd.ToLowerInvariant() + ".db");
        Uygulama.Ac(dosya, sektor);
        var pencere = new Window
        {
            Title = sektor.Marka.Ad, Width = 640, Height = 360,
            Content = new TextBlock { Text = "Ana pencere henüz hazır değil.", Margin = new Thickness(24) },
        };
        return new Application().Run(pencere);
    }
}
