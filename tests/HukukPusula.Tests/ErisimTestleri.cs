/*
 * Checks three things: row access for a trainee, approval of the client status text, and sending
 * it by e-mail. The helpers save a client, a file and a hearing a given number of days from today,
 * all silently. The access test switches to a trainee with Hkp.Olarak and checks every listing
 * path. The e-mail test first sends with no SMTP settings, then points the settings at a local
 * listener. It checks what the listener received and both entries in the action log.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using CY.Veri;
using Xunit;

namespace HukukPusula.Tests;

// Erişim kuralı, durum özetinin onayı ve e-postası.
public class ErisimTestleri
{
    static long Kaydet(Uygulama app, string tablo, Kayit k) => app.Kaydet(tablo, k, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>
    /// eposta_bilgilendirme is set to 1 only when an address is given.
    /// </summary>
    static long Muvekkil(Uygulama app, string? eposta = null) => Kaydet(app, "muvekkil", new Kayit
        { ["ad_soyad_unvan"] = "Ayşe Deniz", ["tur"] = "gercek_kisi", ["eposta"] = eposta, ["eposta_bilgilendirme"] = eposta != null ? 1 : 0 });

    static long Dosya(Uygulama app, long muv, long avukat, int ozel, string konu) => Kaydet(app, "dosya", new Kayit
        { ["tur"] = "hukuk", ["muvekkil_id"] = muv, ["konu"] = konu, ["durum"] = "acik", ["sorumlu_avukat"] = avukat, ["ozel_nitelikli"] = ozel });

    /// <summary>
    /// Hearings always sit at 10:00 in the same room, so the draft's next-hearing line can be
    /// rebuilt exactly.
    /// </summary>
    static long Durusma(Uygulama app, long dosya, int gun) => Kaydet(app, "durusma", new Kayit
        { ["dosya_id"] = dosya, ["tur"] = "durusma", ["tarih_saat"] = Tr.TarihEkle(Tr.Bugun(), gun, "day") + " 10:00:00", ["yer_salon"] = "Salon 3" });

    [Fact]
    public void StajyerBaskaAvukatinOzelNitelikliDosyasiniGormez()
    {
        var app = Ortak.YeniUygulama();
        var av = Ortak.Kullanici(app, "avukat");
        var muv = Muvekkil(app);
        // Both files share the client and lawyer and differ only in ozel_nitelikli, so any
        // difference in what is visible comes from that flag alone.
        long ozel = Dosya(app, muv, av.Id, 1, "Sağlık verisi"), olagan = Dosya(app, muv, av.Id, 0, "Kira alacağı");
        long ozelDurusma = Durusma(app, ozel, 10), olaganDurusma = Durusma(app, olagan, 11);
        // A follow-up tied to the private file, to check that its listing is filtered too.
        long ozelTakip = Kaydet(app, "icra_takip", new Kayit { ["muvekkil_id"] = muv, ["dosya_id"] = ozel, ["borclu_ozet"] = "Borçlu", ["takip_turu"] = "ilamsiz_ornek7", ["takip_tarihi"] = "2026-01-01" });
        Hkp.Olarak(app, Ortak.Kullanici(app, "stajyer"), () =>
        {
            // ErisimKosulu is given the column that holds the file id: "id" for files themselves
            // and "dosya_id" for child tables.
            var dosyalar = app.Listele("dosya", Hkp.ErisimKosulu(app, "id")).Select(k => k.Id).ToList();
            Assert.Contains(olagan, dosyalar);
            Assert.DoesNotContain(ozel, dosyalar);
            var durusmalar = app.Listele("durusma", Hkp.ErisimKosulu(app, "dosya_id")).Select(k => k.Id).ToList();
            Assert.Contains(olaganDurusma, durusmalar);
            Assert.DoesNotContain(ozelDurusma, durusmalar);
            Assert.False(Hkp.DosyaGorebilir(app, app.Bul("dosya", ozel)));
            Assert.True(Hkp.DosyaGorebilir(app, app.Bul("dosya", olagan)));
            // A record whose parent file is hidden is rejected with Hata instead of being
            // returned.
            Assert.Throws<Hata>(() => Hkp.BagliKayitDenetle(app, app.Bul("durusma", ozelDurusma)!));
            // Platformun ekran listesi de sektörün ListeKosul süzgecini uygular.
            Assert.DoesNotContain(ozel, app.EkranListesi("dosya", new Kosul()).Select(k => k.Id));
            // The enforcement portfolio's rows open this list.
            Assert.DoesNotContain(ozelTakip, app.EkranListesi("icra_takip", new Kosul()).Select(k => k.Id));
        });
        Assert.True(Hkp.DosyaGorebilir(app, app.Bul("dosya", ozel)));   // yönetici oturumu geri geldi
    }

    [Fact]
    public void MetniOnaylaMetniSaklarSonrakiDurusmayiIsaretlerBosMetniReddeder()
    {
        var app = Ortak.YeniUygulama();
        var av = Ortak.Kullanici(app, "avukat");
        var muv = Muvekkil(app);
        var dosya = Dosya(app, muv, av.Id, 0, "Kira alacağı");
        // A hearing of the client's private file, which the trainee's approval below must leave
        // unflagged.
        var ozelDurusma = Durusma(app, Dosya(app, muv, av.Id, 1, "Sağlık verisi"), 14);
        var durusma = Durusma(app, dosya, 12);
        // The last past hearing with a decision is reported; a later one without a decision is not.
        app.Kaydet("durusma", new Kayit { ["ara_karar"] = "Bilirkişi incelemesine karar verildi." }, Durusma(app, dosya, -20));
        // A later past hearing that has no decision; the draft must still report the earlier one,
        // from 20 days ago.
        Durusma(app, dosya, -5);

        // A text made only of whitespace is rejected with an error notice, and nothing is stored
        // or flagged.
        Assert.False(DurumOzetiSayfasi.MetniOnayla(app, muv, null, " \r\n "));
        Assert.Contains(app.BildirimleriAl(), b => b.Tur == "hata");
        Assert.True(app.Bul("muvekkil", muv)!.Bos("son_bilgilendirme_metni"));
        Assert.Equal(0, app.Bul("durusma", durusma)!.Tam("muvekkil_bilgilendirildi"));

        var taslak = Hkp.DurumMetni(app, app.Bul("muvekkil", muv)!, Hkp.DurumVerisi(app, muv, null));
        Assert.Contains("Sonraki duruşma: " + Tr.TarihSaatBicim(app.Bul("durusma", durusma)!["tarih_saat"]) + " · Salon 3", taslak);
        Assert.Contains("Dosyanızda gelişme var, lütfen büromuzu arayınız.", taslak);
        Assert.DoesNotContain("Sağlık verisi", taslak);
        Assert.Contains("Son ara karar (" + Tr.TarihBicim(Tr.TarihEkle(Tr.Bugun(), -20)) + "): Bilirkişi incelemesine karar verildi.", taslak);
        // The file was saved without a stage, so no stage line is expected.
        Assert.DoesNotContain("Aşama:", taslak);   // the file has no stage

        // A trainee approves: only the hearings of the files the trainee sees are flagged.
        Hkp.Olarak(app, Ortak.Kullanici(app, "stajyer"), () =>
            Assert.True(DurumOzetiSayfasi.MetniOnayla(app, muv, null, taslak.Replace("\n", "\r\n"))));
        Assert.Equal(taslak, app.Bul("muvekkil", muv)!.Metin("son_bilgilendirme_metni"));
        Assert.Equal(1, app.Bul("durusma", durusma)!.Tam("muvekkil_bilgilendirildi"));
        Assert.Equal(0, app.Bul("durusma", ozelDurusma)!.Tam("muvekkil_bilgilendirildi"));
        // The approval writes exactly one entry to islem_gunlugu under the client's id.
        Assert.Equal(1, app.Db.DegerTam("SELECT COUNT(*) FROM islem_gunlugu WHERE islem = ? AND kayit_id = ?", "Bilgilendirme onayladı", muv));
    }

    [Fact]
    public void EpostaGonderSmtpSunucusunaTeslimEderVeDenemeyiGunlugeYazar()
    {
        var app = Ortak.YeniUygulama();
        var muv = Muvekkil(app, "ayse@example.com");
        // The notices from the approval are drained so that only those from sending are checked
        // afterwards.
        Assert.True(DurumOzetiSayfasi.MetniOnayla(app, muv, null, "Dosyanızda bilirkişi raporu geldi."));
        app.BildirimleriAl();

        DurumOzetiSayfasi.EpostaGonder(app, muv);   // sunucu ayarı yok
        Assert.Contains(app.BildirimleriAl(), b => b.Tur == "uyari" && b.Metin.Contains("E-posta ayarları eksik"));

        // Port 0 makes the system pick a free port, which is then read back for smtp_port.
        var dinleyici = new TcpListener(IPAddress.Loopback, 0);
        dinleyici.Start();
        var alinan = SmtpDinle(dinleyici);
        app.AyarYaz("smtp_sunucu", "127.0.0.1");
        app.AyarYaz("smtp_port", ((IPEndPoint)dinleyici.LocalEndpoint).Port.ToString());
        app.AyarYaz("smtp_gonderen", "buro@example.com");
        DurumOzetiSayfasi.EpostaGonder(app, muv);
        // Sending runs in the same thread, but the listener runs as a task, so its transcript is
        // awaited with a 20-second limit.
        Assert.True(alinan.Wait(TimeSpan.FromSeconds(20)));
        dinleyici.Stop();
        Assert.Contains("RCPT TO:<ayse@example.com>", alinan.Result);
        Assert.Contains("Dosyanızda bilirkişi raporu geldi.", Govde(alinan.Result));

        // Sorted by id so that the failed attempt comes first and the successful one second.
        var gunluk = app.Db.Satirlar("SELECT aciklama FROM islem_gunlugu WHERE islem = ? AND kayit_id = ? ORDER BY id", "Bilgilendirme e-postası", muv)
            .Select(k => k.Metin("aciklama")).ToList();
        Assert.Equal(2, gunluk.Count);
        Assert.StartsWith("Gönderilemedi: ayse@example.com", gunluk[0]);
        Assert.Equal("Gönderildi: ayse@example.com", gunluk[1]);
    }

    // En küçük SMTP sunucusu: tek bağlantı, her komuta olumlu yanıt; konuşmanın tamamını döndürür.
    static Task<string> SmtpDinle(TcpListener dinleyici) => Task.Run(() =>
    {
        // Accepts one connection only, so a second send would not be answered.
        using var baglanti = dinleyici.AcceptTcpClient();
        using var akim = baglanti.GetStream();
        var oku = new StreamReader(akim, Encoding.ASCII);
        var yaz = new StreamWriter(akim, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
        var konusma = new StringBuilder();
        yaz.WriteLine("220 test");
        bool veri = false;
        // The client may close right after QUIT, before the goodbye can be written.
        try
        {
            // Lines are logged before they are handled. In data mode only "." ends the body and
            // gets 250. A command is its first word, compared in upper case. DATA gets 354 and
            // turns data mode on, QUIT gets 221 and ends the loop, and any other command gets 250.
            for (string? satir; (satir = oku.ReadLine()) != null;)
            {
                konusma.Append(satir).Append('\n');
                if (veri) { if (satir == ".") { veri = false; yaz.WriteLine("250 OK"); } continue; }
                var komut = satir.Split(' ')[0].ToUpperInvariant();
                if (komut == "QUIT") { yaz.WriteLine("221 bye"); break; }
                veri = komut == "DATA";
                yaz.WriteLine(veri ? "354 devam" : "250 OK");
            }
        }
        catch (IOException) { }
        return konusma.ToString();
    });

    // HTML gövdesi Türkçe karakter içerdiğinden base64 gelir; çözülmüş hâli döner.
    static string Govde(string konusma)
    {
        // Without a base64 part, the whole transcript is returned unchanged.
        var i = konusma.IndexOf("Content-Transfer-Encoding: base64", StringComparison.OrdinalIgnoreCase);
        if (i < 0) return konusma;
        // The body starts after the first blank line following the header and runs until the "."
        // terminator or an empty line; its pieces are joined before decoding.
        var satirlar = konusma[(konusma.IndexOf("\n\n", i) + 2)..].Split('\n').TakeWhile(s => s != "." && s.Length > 0);
        return Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(satirlar)));
    }
}
