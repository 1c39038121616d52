using CY.Veri;

namespace HukukPusula.Tests;

/// <summary>Opens the program on a new database the way Baslat.Calistir does.</summary>
internal static class Ortak
{
    /// <summary>
    /// A fresh app with the users the sector's own tests look for (as the sample data makes them),
    /// signed in as the administrator.
    /// </summary>
    public static Uygulama YeniUygulama()
    {
        var yol = Path.Combine(Path.GetTempPath(), "hkp-test-" + Guid.NewGuid().ToString("N") + ".db");
        var app = Uygulama.Ac(yol, new HukukPusulaSektoru());
        var yon = app.KullaniciOlustur("Test Yönetici", "yonetici@test.local", "Test1234", "yonetici");
        app.KullaniciOlustur("Test Avukat Bir", "avukat1@test.local", "Test1234", "avukat");
        app.KullaniciOlustur("Test Avukat İki", "avukat2@test.local", "Test1234", "avukat");
        app.KullaniciOlustur("Test Stajyer", "stajyer@test.local", "Test1234", "stajyer");
        Hkp.OturumAyarla(app, app.Kimlik.KullaniciSatiri(yon));
        return app;
    }

    /// <summary>The first user of the role.</summary>
    public static Kayit Kullanici(Uygulama app, string rol) =>
        app.Db.Satir("SELECT * FROM sistem_kullanici WHERE rol = ? ORDER BY id LIMIT 1", rol)!;
}
