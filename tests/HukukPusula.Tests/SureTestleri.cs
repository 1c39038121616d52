/*
 * Takes one deadline through the four-eyes steps. A trainee's bulk approval is refused and
 * reported as an error. The responsible lawyer cannot hand responsibility over and approve in the
 * same save. A second lawyer approves, and "tamamla" closes the deadline. Each step changes the
 * session with Hkp.OturumAyarla before acting.
 */
using CY.Veri;
using Xunit;

namespace HukukPusula.Tests;

public class SureTestleri
{
    [Fact]
    public void TopluIslemYap_dort_goz_onayi_ve_tamamlama()
    {
        var app = Ortak.YeniUygulama();
        // Picks the lowest-id user with the role, skipping the id given in atla, so av2 is always
        // a different lawyer from av1.
        Kayit Kullanici(string rol, long atla = 0) =>
            app.Db.Satir("SELECT * FROM sistem_kullanici WHERE rol = ? AND id <> ? ORDER BY id LIMIT 1", rol, atla)!;
        var av1 = Kullanici("avukat");
        var av2 = Kullanici("avukat", av1.Id);
        var muv = app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Toplu Onay Müvekkili", ["tur"] = "gercek_kisi" });
        var dosya = app.Kaydet("dosya", new Kayit
            { ["tur"] = "hukuk", ["muvekkil_id"] = muv, ["konu"] = "Toplu onay", ["durum"] = "acik", ["sorumlu_avukat"] = av1.Id });
        var sid = app.Kaydet("sure_takip", new Kayit
            { ["dosya_id"] = dosya, ["sure_tanimi_id"] = Hkp.SureTanimiKod(app, "HMK_CEVAP")!.Id, ["baslangic_tarihi"] = "2026-10-05" });
        // Notices from the setup are drained so that the error check below sees only the trainee's
        // attempt.
        app.BildirimleriAl();

        // Stajyer onay veremez; hata Bildir ile raporlanır.
        Hkp.OturumAyarla(app, Kullanici("stajyer"));
        // A refusal is not thrown here; the bulk action returns 0 and posts an error notice.
        Assert.Equal(0, SureHesaplayiciSayfasi.TopluIslemYap(app, "onayla", [sid], false));
        Assert.Contains(app.BildirimleriAl(), b => b.Tur == "hata");
        Assert.Equal(0, app.Bul("sure_takip", sid)!.Tam("kontrol_onayi"));

        // Sorumlu, sorumluyu başkasına verip aynı kayıtta kendi süresini onaylayamaz.
        Hkp.OturumAyarla(app, av1);
        // Changing sorumlu to av2 while also approving in the same save still counts as av1
        // approving their own deadline, so Hata is thrown.
        Assert.Throws<Hata>(() => app.Kaydet("sure_takip", new Kayit
            { ["sorumlu"] = av2.Id, ["kontrol_eden"] = Kullanici("yonetici").Id, ["kontrol_onayi"] = 1 }, sid));

        // Sorumlu olmayan avukat onaylar; "tamamla" süreyi kapatır.
        Hkp.OturumAyarla(app, av2);
        Assert.Equal(1, SureHesaplayiciSayfasi.TopluIslemYap(app, "onayla", [sid], false));
        var sure = app.Bul("sure_takip", sid)!;
        // The approver is recorded as the session user.
        Assert.True(sure.Tam("kontrol_onayi") == 1 && sure.Tam("onaylayan") == av2.Id);
        Assert.Equal(1, SureHesaplayiciSayfasi.TopluIslemYap(app, "tamamla", [sid], false));
        Assert.Equal("tamamlandi", app.Bul("sure_takip", sid)!.Metin("durum"));
    }
}
