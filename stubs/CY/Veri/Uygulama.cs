// Stands in for the missing CY platform: the application context, records on SQLite, settings, users and messages.
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using CY.Arayuz;

namespace CY.Veri;

/// <summary>The application context that the sector code works on.</summary>
public class Uygulama
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    readonly List<(string Tur, string Metin)> bildirimler = [];

    internal static Uygulama? Etkin { get; private set; }
    internal ArayuzSektoru Sektor { get; }
    internal Davranis Davranis { get; } = new();
    internal Sema Sema { get; }
    internal event Action<string, string>? Bildirildi;

    public Veritabani Db { get; }
    public Kimlik Kimlik { get; }
    public PostaServisi Posta { get; }
    public Motor Motor { get; } = new();

    Uygulama(string dosya, ArayuzSektoru sektor)
    {
        Sektor = sektor;
        Sema = Sema.Oku(Path.Combine(AppContext.BaseDirectory, "sema.json"));
        Db = new Veritabani(dosya);
        Kimlik = new Kimlik(this);
        Posta = new PostaServisi(this);
        TablolariKur();
        sektor.Davranislar(Davranis);
    }

    /// <summary>Opens (or creates) the database for the sector and runs its start-up registrations.</summary>
    internal static Uygulama Ac(string dosya, ArayuzSektoru sektor)
    {
        var klasor = Path.GetDirectoryName(Path.GetFullPath(dosya));
        if (klasor != null) Directory.CreateDirectory(klasor);
        var app = new Uygulama(dosya, sektor);
        foreach (var b in app.Davranis.Baslangiclar) b(app);
        return Etkin = app;
    }

    void TablolariKur()
    {
        Db.Sorgu("CREATE TABLE IF NOT EXISTS sistem_kullanici (id INTEGER PRIMARY KEY, ad_soyad TEXT NOT NULL, eposta TEXT, sifre_ozeti TEXT, rol TEXT NOT NULL, telefon TEXT, aktif INTEGER NOT NULL DEFAULT 1)");
        Db.Sorgu("CREATE TABLE IF NOT EXISTS ayar (anahtar TEXT PRIMARY KEY, deger TEXT)");
        Db.Sorgu("CREATE TABLE IF NOT EXISTS islem_gunlugu (id INTEGER PRIMARY KEY, zaman TEXT, kullanici_id INTEGER, islem TEXT, tablo TEXT, kayit_id INTEGER, aciklama TEXT)");
        foreach (var t in Sema.Tablolar.Values)
        {
            var kolonlar = t.Alanlar.Values.Select(a => $"`{a.Ad}` {a.SqlTuru}" + Varsayilan(a) + (a.Benzersiz ? " UNIQUE" : ""))
                .Append("`olusturan_id` INTEGER").Append("`olusturma_zamani` TEXT");
            Db.Sorgu($"CREATE TABLE IF NOT EXISTS `{t.Ad}` (id INTEGER PRIMARY KEY, {string.Join(", ", kolonlar)})");
        }

        static string Varsayilan(Alan a) => a.Varsayilan switch
        {
            null => a.Tur == "bayrak" ? " NOT NULL DEFAULT 0" : "",
            string s => " DEFAULT '" + s.Replace("'", "''") + "'",
            var v => (a.Tur == "bayrak" ? " NOT NULL" : "") + " DEFAULT " + Convert.ToString(v, Inv),
        };
    }

    // ---------------------------------------------------------------- settings

    public string? Ayar(string anahtar, string? varsayilan) =>
        Db.DegerMetin("SELECT deger FROM ayar WHERE anahtar = ?", anahtar) ?? varsayilan;

    public void AyarYaz(string anahtar, string deger) =>
        Db.Sorgu("INSERT INTO ayar (anahtar, deger) VALUES (?, ?) ON CONFLICT(anahtar) DO UPDATE SET deger = excluded.deger", anahtar, deger);

    public object? SektorAyar(string anahtar, object? varsayilan) => Ayar(anahtar, null) ?? varsayilan;

    public long SektorAyarTam(string anahtar, long varsayilan) =>
        long.TryParse(Ayar(anahtar, null), NumberStyles.Integer, Inv, out var v) ? v : varsayilan;

    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) =>
        Ayar(anahtar, null) is { } m && Tr.SayiCoz(m) is { } v ? v : varsayilan;

    // ---------------------------------------------------------------- records

    internal Tablo Tablo(string varlik) => Sema.Tablo(varlik);

    /// <summary>Adds the sector's virtual fields to rows read from the table.</summary>
    List<Kayit> Sanallastir(string varlik, List<Kayit> satirlar)
    {
        if (Davranis.Sanallar.TryGetValue(varlik, out var sanallar))
            foreach (var s in satirlar)
                foreach (var (alan, hesap) in sanallar) s[alan] = hesap(s, this);
        return satirlar;
    }

    string Where(Kosul? kosul, List<object?> p)
    {
        var sql = kosul?.Sql(p, Kimlik.KullaniciId) ?? "";
        return sql.Length > 0 ? " WHERE " + sql : "";
    }

    public Kayit? Bul(string varlik, long id)
    {
        Tablo(varlik);
        return Sanallastir(varlik, Db.Satirlar($"SELECT * FROM `{varlik}` WHERE id = ?", id)).FirstOrDefault();
    }

    public List<Kayit> Listele(string varlik, Kosul kosul, string? sira = null, int? limit = null, int atla = 0)
    {
        Tablo(varlik);
        var p = new List<object?>();
        var sql = $"SELECT * FROM `{varlik}`" + Where(kosul, p) + " ORDER BY " + (string.IsNullOrWhiteSpace(sira) ? "id" : sira);
        if (limit != null || atla > 0) sql += $" LIMIT {limit ?? -1} OFFSET {atla}";
        return Sanallastir(varlik, Db.Satirlar(sql, [.. p]));
    }

    /// <summary>What a screen list shows: the rows with the sector's list filters applied.</summary>
    internal List<Kayit> EkranListesi(string varlik, Kosul kosul)
    {
        if (Davranis.ListeKosullari.TryGetValue(varlik, out var suzgecler))
            foreach (var s in suzgecler) kosul += s(this);
        return Listele(varlik, kosul);
    }

    public List<Kayit> Kalemler(string varlik, long id)
    {
        var t = Tablo(varlik);
        return t.KalemTablo == null ? [] : Db.Satirlar($"SELECT * FROM `{t.KalemTablo}` WHERE `{t.KalemBag}` = ? ORDER BY id", id);
    }

    public int Say(string varlik, Kosul kosul)
    {
        var p = new List<object?>();
        return (int)Db.DegerTam($"SELECT COUNT(*) FROM `{varlik}`" + Where(kosul, p), [.. p]);
    }

    public decimal Topla(string varlik, string alan, Kosul kosul)
    {
        var p = new List<object?>();
        return Cevir.Ondalik(Db.Deger($"SELECT SUM(`{alan}`) FROM `{varlik}`" + Where(kosul, p), [.. p]));
    }

    /// <summary>Inserts or partly updates a record through the sector's hooks and returns its id.</summary>
    public long Kaydet(string varlik, Kayit kayit, long? id = null, List<Kayit>? kalemler = null, KaydetSecenek? secenek = null)
    {
        var t = Tablo(varlik);
        long sonuc = 0;
        Db.Islem(() =>
        {
            var eski = id is long i ? Db.Satir($"SELECT * FROM `{varlik}` WHERE id = ?", i) ?? throw new Hata($"{t.Etiket} kaydı bulunamadı (#{i}).") : null;
            var k = eski != null ? new Kayit(eski) : new Kayit();
            if (eski == null)
            {
                foreach (var a in t.Alanlar.Values.Where(a => a.Varsayilan != null)) k[a.Ad] = a.Varsayilan;
                foreach (var (alan, f) in Davranis.Varsayilanlar.GetValueOrDefault(varlik, []))
                    if (kayit[alan] == null) k[alan] = f(this);
            }
            foreach (var (a, v) in kayit) k[a] = v;
            foreach (var f in Davranis.KaydetOnceler.GetValueOrDefault(varlik, [])) k = f(k, eski, this, kalemler);
            // After the hooks: every required field of a new record (those passed on an update) and the unique values.
            var hatalar = new Dictionary<string, string>();
            foreach (var a in t.Alanlar.Values)
                if (a.Zorunlu && (eski == null || kayit.ContainsKey(a.Ad)) && string.IsNullOrWhiteSpace(k.Metin(a.Ad)))
                    hatalar[a.Ad] = a.Etiket + " boş bırakılamaz.";
                else if (a.Benzersiz && !k.Bos(a.Ad) && Db.DegerTam($"SELECT COUNT(*) FROM `{varlik}` WHERE `{a.Ad}` = ? AND id <> ?", k[a.Ad], eski?.Id ?? 0) > 0)
                    hatalar[a.Ad] = a.Etiket + " \"" + k.Metin(a.Ad) + "\" başka bir kayıtta kullanılıyor.";
            if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);

            var yazilacak = new Kayit();
            foreach (var (a, v) in k)
                if (t.Alanlar.ContainsKey(a) && (eski == null || !Equals(Veritabani.SqlDegeri(v), Veritabani.SqlDegeri(eski[a]))))
                    yazilacak[a] = v;
            if (eski == null)
            {
                if (t.NumaraAlani is { } no && k.Bos(no)) k[no] = yazilacak[no] = YeniNumara(t);
                if (Kimlik.Girisli) k["olusturan_id"] = yazilacak["olusturan_id"] = Kimlik.KullaniciId;
                k["olusturma_zamani"] = yazilacak["olusturma_zamani"] = Tr.Simdi();
                sonuc = Db.Ekle(varlik, yazilacak);
            }
            else
            {
                sonuc = eski.Id;
                Db.Guncelle(varlik, yazilacak, sonuc);
            }
            k["id"] = sonuc;
            if (kalemler != null && t.KalemTablo != null) KalemleriYaz(t, sonuc, kalemler);
            foreach (var f in Davranis.KaydetSonralar.GetValueOrDefault(varlik, [])) f(k, eski, this, kalemler);
        });
        if (secenek?.Sessiz != true) Bildir("basari", t.Etiket + " kaydedildi.");
        return sonuc;
    }

    /// <summary>The given items become the record's whole item list: kept ids are updated, the rest replaced.</summary>
    void KalemleriYaz(Tablo t, long id, List<Kayit> kalemler)
    {
        var kt = Tablo(t.KalemTablo!);
        var kalanlar = new HashSet<long>();
        foreach (var kalem in kalemler)
        {
            var d = new Kayit();
            foreach (var (a, v) in kalem) if (kt.Alanlar.ContainsKey(a)) d[a] = v;
            d[t.KalemBag!] = id;
            var kid = kalem.Tam("id");
            if (kid > 0 && Db.DegerTam($"SELECT COUNT(*) FROM `{kt.Ad}` WHERE id = ? AND `{t.KalemBag}` = ?", kid, id) > 0)
                Db.Guncelle(kt.Ad, d, kid);
            else kid = Db.Ekle(kt.Ad, d);
            kalem["id"] = kid;
            kalanlar.Add(kid);
        }
        foreach (var eskiId in Db.KolonTam($"SELECT id FROM `{kt.Ad}` WHERE `{t.KalemBag}` = ?", id).Where(x => !kalanlar.Contains(x)))
            Db.Sorgu($"DELETE FROM `{kt.Ad}` WHERE id = ?", eskiId);
    }

    /// <summary>The next number of the table: prefix, year and a four-digit sequence.</summary>
    string YeniNumara(Tablo t)
    {
        var onek = t.NumaraOnek + Saat.Bugun.Year.ToString(Inv) + "-";
        var son = Db.Kolon($"SELECT `{t.NumaraAlani}` FROM `{t.Ad}` WHERE `{t.NumaraAlani}` LIKE ?", onek + "%")
            .Select(v => Cevir.Tam(Cevir.Metin(v)[onek.Length..])).DefaultIfEmpty(0).Max();
        return onek + (son + 1).ToString("0000", Inv);
    }

    public void Sil(string varlik, long id)
    {
        var t = Tablo(varlik);
        var k = Bul(varlik, id) ?? throw new Hata($"{t.Etiket} kaydı bulunamadı (#{id}).");
        Db.Islem(() =>
        {
            foreach (var f in Davranis.SilOnceler.GetValueOrDefault(varlik, [])) f(k, this);
            if (t.KalemTablo != null) Db.Sorgu($"DELETE FROM `{t.KalemTablo}` WHERE `{t.KalemBag}` = ?", id);
            Db.Sorgu($"DELETE FROM `{varlik}` WHERE id = ?", id);
            foreach (var f in Davranis.SilSonralar.GetValueOrDefault(varlik, [])) f(k, this);
        });
    }

    // ---------------------------------------------------------------- schema and display

    public VarlikTanimi Varlik(string varlik) => new(Sema.Tablolar.GetValueOrDefault(varlik));

    public string Goster(string varlik, string alan, object? deger)
    {
        var metin = Cevir.Metin(deger);
        var a = Varlik(varlik).Alan(alan);
        if (a?.Secenekler is { } s)
            return string.Join(", ", metin.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => s.GetValueOrDefault(x.Trim(), x.Trim())));
        if (a?.Tur == "baglanti" && Cevir.Tam(deger) is > 0 and var id)
            return a.Hedef == "sistem_kullanici" ? KullaniciAdi(id) : GorunumAdi(a.Hedef!, id);
        return metin;
    }

    public string GorunumAdi(string varlik, long id) =>
        Db.Satir($"SELECT * FROM `{varlik}` WHERE id = ?", id) is { } k ? GorunumAdi(varlik, k) : "";

    public string GorunumAdi(string varlik, Kayit kayit)
    {
        var sablon = Tablo(varlik).Gorunum;
        var ad = Regex.Replace(sablon, @"\{(\w+)\}", m => Goster(varlik, m.Groups[1].Value, kayit[m.Groups[1].Value])).Trim(' ', '—', '-', '·');
        return ad.Length > 0 ? ad : "#" + kayit.Id.ToString(Inv);
    }

    // ---------------------------------------------------------------- users

    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol, string? telefon = null)
    {
        var tuz = RandomNumberGenerator.GetBytes(16);
        var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, 100_000, HashAlgorithmName.SHA256, 32);
        return Db.Ekle("sistem_kullanici", new Kayit
        {
            ["ad_soyad"] = adSoyad, ["eposta"] = eposta, ["rol"] = rol, ["telefon"] = telefon,
            ["sifre_ozeti"] = "pbkdf2-sha256$100000$" + Convert.ToBase64String(tuz) + "$" + Convert.ToBase64String(ozet),
        });
    }

    public OrderedDictionary<long, string> Kullanicilar(bool pasifDahil)
    {
        var d = new OrderedDictionary<long, string>();
        foreach (var s in Db.Satirlar("SELECT id, ad_soyad FROM sistem_kullanici WHERE aktif = 1 OR ? ORDER BY ad_soyad", pasifDahil))
            d[s.Id] = s.Metin("ad_soyad");
        return d;
    }

    public string KullaniciAdi(long? id) =>
        id is long i ? Db.DegerMetin("SELECT ad_soyad FROM sistem_kullanici WHERE id = ?", i) ?? "" : "";

    // ---------------------------------------------------------------- messages, audit, tests

    public void Bildir(string tur, string mesaj)
    {
        bildirimler.Add((tur, mesaj));
        Bildirildi?.Invoke(tur, mesaj);
    }

    /// <summary>Hands over the queued messages and empties the queue.</summary>
    public List<(string Tur, string Metin)> BildirimleriAl()
    {
        var liste = bildirimler.ToList();
        bildirimler.Clear();
        return liste;
    }

    public void KayitEkle(string islem, string varlik, long? kayitId, string aciklama) =>
        Db.Sorgu("INSERT INTO islem_gunlugu (zaman, kullanici_id, islem, tablo, kayit_id, aciklama) VALUES (?, ?, ?, ?, ?, ?)",
            Tr.Simdi(), Kimlik.Girisli ? Kimlik.KullaniciId : null, islem, varlik, kayitId, aciklama);

    /// <summary>The behaviour tests' assertion.</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new Hata(mesaj);
    }

    /// <summary>Runs each sector test on a new temporary database holding the sample data; a null message is a pass.</summary>
    internal List<(string Ad, string? Hata)> TestleriCalistir()
    {
        var sonuclar = new List<(string, string?)>();
        foreach (var ad in Davranis.Testler.Keys)
            try
            {
                var t = Ac(Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N") + ".db"), Sektor);
                // The sample data takes the first administrator as the office's owner, as on a new database.
                t.Kimlik.Kullanici = t.Kimlik.KullaniciSatiri(t.KullaniciOlustur("Test Yönetici", "", "", "yonetici"));
                foreach (var demo in t.Davranis.Demolar) demo(t);
                t.Davranis.Testler[ad](t);
                sonuclar.Add((ad, null));
            }
            catch (Exception e) { sonuclar.Add((ad, e.Message)); }
        // Ac made each test database the active one; the office's goes back.
        Etkin = this;
        return sonuclar;
    }
}
