// Stand-in for the API server's data: in memory, seeded from seed.json.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Server;

public class TypeAbonnement
{
    public int Id { get; set; }
    public string Designation { get; set; }
    public int Prix { get; set; }
    public string Comments { get; set; }
    public int DureeValidite { get; set; }
}

public class Pharmacie
{
    public string Designation { get; set; }
    public string Adresse { get; set; }
    public string Telephone { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }

    /// <summary>Product name → price (null: price not communicated).</summary>
    public Dictionary<string, decimal?> Stock { get; set; }
}

public class Seed
{
    public List<TypeAbonnement> TypeAbonnements { get; set; }
    public Dictionary<string, List<Pharmacie>> PharmacieGardes { get; set; }
}

/// <summary>A registered user, as the app reads it.</summary>
public class Account
{
    public string Token { get; set; }
    public string Username { get; set; }
    public string Firstname { get; set; }
    public string Lastname { get; set; }
    public string Email { get; set; }
    public string NumeroTel { get; set; }
    public string TypeAbonnement { get; set; }
    public DateTime? DateAbonnement { get; set; }
    public DateTime? DateFinAbonnement { get; set; }
    public bool IsValid => DateFinAbonnement > DateTime.Now;
    [JsonIgnore] public string Password { get; set; }
    [JsonIgnore] public double Latitude { get; set; }
    [JsonIgnore] public double Longitude { get; set; }
}

public class Registration
{
    public string Username { get; set; }
    public string Firstname { get; set; }
    public string Lastname { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string Password { get; set; }
    public string PasswordConfirmation { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public class Credentials
{
    public string Username { get; set; }
    public string Password { get; set; }
}

public class Ordonnance
{
    public long Id { get; set; }
    public DateTime DateOrdonnance { get; set; }
    public string Comments { get; set; }
    public bool NeedAllProducts { get; set; }
    public string FileName { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public List<string> Products { get; set; }
    public int Statut { get; set; }
    public List<Reponse> Reponses { get; set; } = new();
    [JsonIgnore] public string Username { get; set; }
}

/// <summary>One pharmacy's answer to a request.</summary>
public class Reponse
{
    public string Designation { get; set; }
    public string Adresse { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public bool EstDisponible { get; set; }
    public bool EstTotal { get; set; }
    public List<ProductOffer> AvailableProducts { get; set; }
}

public class ProductOffer
{
    public string ProductName { get; set; }
    public decimal? ProductPrice { get; set; }
}

public class Subscription
{
    public int TypeAbonnementId { get; set; }
    public string MoyenPaiement { get; set; }
    public string NumeroTel { get; set; }
    public string CodePaiement { get; set; }
    [JsonIgnore] public string Username { get; set; }
}

public class PaymentRequest
{
    public string Amount { get; set; }
    public string Phonenumber { get; set; }
    public int Item_ref { get; set; }
}

public static class Store
{
    static readonly Seed seed = JsonSerializer.Deserialize<Seed>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), JsonSerializerOptions.Web);
    static long lastId;

    public static List<TypeAbonnement> Types => seed.TypeAbonnements;
    public static Dictionary<string, List<Pharmacie>> Gardes => seed.PharmacieGardes;
    public static ConcurrentDictionary<string, Account> Users { get; } = new();
    public static ConcurrentDictionary<string, Account> Tokens { get; } = new();
    public static ConcurrentDictionary<long, Ordonnance> Ordonnances { get; } = new();
    public static ConcurrentQueue<Subscription> Subscriptions { get; } = new();
    /// <summary>Payment id → "PENDING", "SUCCESS" or "FAILED".</summary>
    public static ConcurrentDictionary<string, string> Payments { get; } = new();
    public static string Uploads { get; } = Directory.CreateTempSubdirectory("uploads").FullName;

    public static long NextId() => Interlocked.Increment(ref lastId);

    public static Account NewToken(Account account)
    {
        account.Token = Guid.NewGuid().ToString("N");
        Tokens[account.Token] = account;
        return account;
    }

    /// <summary>The user whose token the request bears, in its Authorization header or its query.</summary>
    public static Account UserOf(HttpRequest request)
    {
        var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
        if (string.IsNullOrEmpty(token)) token = request.Query["access_token"];
        return token != null && Tokens.TryGetValue(token, out var account) ? account : null;
    }
}
