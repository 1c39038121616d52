using CY.Veri;

namespace HukukPusula;

// Erişim kuralları, vekâletname ve müvekkil durum özeti.
public static partial class Hkp
{
    // Yalnızca özel nitelikli dosyalar kısıtlıdır; oturumsuz (sistem) bağlam ve yönetici her şeyi görür.
    static bool Kisitsiz(Uygulama app) => !app.Kimlik.Girisli || app.Kimlik.Yonetici;

    public static bool DosyaGorebilir(Uygulama app, Kayit? dosya)
    {
        if (dosya == null || Kisitsiz(app) || dosya.Tam("ozel_nitelikli") != 1) return true;
        var ben = Ben(app);
        return dosya.Tam("sorumlu_avukat") == ben || dosya.Tam("yardimci_avukat") == ben || dosya.Tam("stajyer_id") == ben;
    }

    // DosyaGorebilir'in SQL karşılığı; çağıranlar sonucu değiştirdiği için her çağrıda yeni Kosul.
    // Dosyasız satırlar (ör. dosyasız görev) görünür kalır.
    public static Kosul ErisimKosulu(Uygulama app, string alan)
    {
        var k = new Kosul();
        if (Kisitsiz(app)) return k;
        var ben = Ben(app);
        k.Add($"(`{alan}` IS NULL OR `{alan}` IN (SELECT id FROM dosya WHERE COALESCE(ozel_nitelikli,0)=0 " +
              $"OR sorumlu_avukat={ben} OR yardimci_avukat={ben} OR stajyer_id={ben}))");
        return k;
    }

    // Liste süzgeci kimlikle doğrudan açmayı durdurmaz; bağlı kayıtların detayı da dosyanın kuralına uyar.
    public static void BagliKayitDenetle(Uygulama app, Kayit k)
    {
        long dosyaId = k.Tam("dosya_id");
        if (dosyaId == 0 && k.Tam("icra_takip_id") is > 0 and var t) dosyaId = app.Bul("icra_takip", t)?.Tam("dosya_id") ?? 0;
        if (dosyaId > 0 && app.Bul("dosya", dosyaId) is { } d && !DosyaGorebilir(app, d))
            throw new Hata("Bu kayıt özel nitelikli bir dosyaya bağlı; görüntüleme yetkiniz yok.");
    }

    // Durum yalnızca kayıt yeniden kaydedilince değişir; bitiş tarihi burada ayrıca denetlenir.
    public static bool GecerliVekaletname(Uygulama app, long muvekkilId) =>
        app.Listele("vekaletname", new Kosul { ["muvekkil_id"] = muvekkilId, ["durum"] = "gecerli" })
            .Any(v => v.Bos("sure_bitis") || Kars(v.Metin("sure_bitis"), Tr.Bugun()) >= 0);

    // Erişim süzgeci yok: sayfa da MetniOnayla da DosyaGorebilir ile süzer.
    public static List<DurumSatiri> DurumVerisi(Uygulama app, long muvekkilId, long? tekDosya)
    {
        var dosyalar = tekDosya is { } tek
            ? (app.Bul("dosya", tek) is { } td ? [td] : new List<Kayit>())
            : app.Listele("dosya", new Kosul { ["muvekkil_id"] = muvekkilId, ["durum"] = new[] { "acik", "beklemede" } }, "dosya_no ASC");
        // "> ''" leaves out both NULL and empty decisions ("!=" would keep NULL).
        return dosyalar.Select(d => new DurumSatiri(d,
            app.Listele("durusma", new Kosul { ["dosya_id"] = d.Id, ["ara_karar >"] = "", ["tarih_saat <="] = Tr.Simdi() }, "tarih_saat DESC", 1).FirstOrDefault(),
            app.Listele("durusma", new Kosul { ["dosya_id"] = d.Id, ["sonuc"] = "bekliyor", ["tarih_saat >="] = Tr.Bugun() }, "tarih_saat ASC", 1).FirstOrDefault(),
            app.Listele("icra_takip", new Kosul { ["dosya_id"] = d.Id }, "id ASC", 1).FirstOrDefault())).ToList();
    }

    // Müvekkile gidecek taslak; onaylanmadan gönderilmez. Özel nitelikli dosya ayrıntı vermez.
    public static string DurumMetni(Uygulama app, Kayit muvekkil, IReadOnlyList<DurumSatiri> durum)
    {
        var s = new List<string> { "Sayın " + muvekkil.Metin("ad_soyad_unvan") + ",", "", Tr.TarihBicim(Tr.Bugun()) + " itibarıyla dosyalarınızın durumu:" };
        if (durum.Count == 0) s.Add("Açık dosyanız bulunmamaktadır.");
        foreach (var x in durum)
        {
            var d = x.Dosya!;
            s.Add("");
            if (d.Tam("ozel_nitelikli") == 1) { s.Add(d.Metin("dosya_no") + ": Dosyanızda gelişme var, lütfen büromuzu arayınız."); continue; }
            var mahkeme = (d.Metin("mahkeme_adi") + " " + d.Metin("esas_no")).Trim();
            s.Add(d.Metin("dosya_no") + " — " + d.Metin("konu") + (mahkeme.Length > 0 ? " (" + mahkeme + ")" : ""));
            var asama = d.Metin("tur") == "icra" && x.Icra != null ? Etiket(IcraAsamalari, x.Icra.Metin("asama")) : app.Goster("dosya", "asama", d["asama"]);
            if (d.Metin("durum_ozeti").Trim() is { Length: > 0 } ozet) s.Add(ozet);
            else if (asama.Length > 0) s.Add("Aşama: " + asama);
            if (x.SonAraKarar is { } a)
                s.Add("Son ara karar (" + Tr.TarihBicim(a["tarih_saat"]) + "): " + Tr.Kisalt(a.Metin("ara_karar"), 200));
            if (x.Sonraki is { } n)
                s.Add("Sonraki duruşma: " + Tr.TarihSaatBicim(n["tarih_saat"]) + (n.Bos("yer_salon") ? "" : " · " + n.Metin("yer_salon")));
            if (x.Icra is { } i)
                s.Add("Takip " + i.Metin("takip_no") + ": tahsil edilen " + Tr.ParaBicim(i.Ondalik("tahsil_edilen")) + ", kalan " + Tr.ParaBicim(i.Ondalik("kalan_alacak")));
        }
        s.Add("");
        s.Add("Saygılarımızla,");
        s.Add(app.Ayar("firma_adi", null) ?? "");
        return string.Join("\n", s).TrimEnd();
    }
}
