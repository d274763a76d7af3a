// Stand-in for the app's API server (/api, hub /hubs/chat) and for the mobile-money payment
// service (/paiement): in memory. A payment stays pending; only Settle, called in-process by a
// test, settles it. Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5000
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace Server;

public static class ServerApp
{
    // Pharmacies within this distance of a request answer it; the others when the search is extended.
    const double RadiusKm = 5;
    static IHubContext<ChatHub> hub;

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Starts the server in this process, e.g. on http://127.0.0.1:0 for a free port.</summary>
    public static WebApplication Start(string url)
    {
        var app = Build(new[] { "--urls", url });
        app.StartAsync().Wait();
        return app;
    }

    /// <summary>Settles a pending payment, paid or failed, and tells its user over the hub.</summary>
    public static async Task Settle(string paymentId, bool paid, string message)
    {
        Store.Payments[paymentId] = paid ? "SUCCESS" : "FAILED";
        var subscription = Store.Subscriptions.First(s => s.CodePaiement == paymentId);
        var user = Store.Users[subscription.Username];
        if (paid)
        {
            var type = Store.Types.First(t => t.Id == subscription.TypeAbonnementId);
            user.TypeAbonnement = type.Designation;
            user.DateAbonnement = DateTime.Now;
            user.DateFinAbonnement = DateTime.Now.AddDays(type.DureeValidite);
        }
        var abonnement = paid ? new { user.IsValid, user.TypeAbonnement, user.DateAbonnement, user.DateFinAbonnement } : null;
        await hub.Clients.Group(user.Username).SendAsync("ReceivePaiementNotification", user.Username, message, paid, abonnement);
    }

    static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSignalR();
        var app = builder.Build();
        hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();
        // Like an authorized hub, a connection without a known token is refused before it starts.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/hubs/chat") && Store.UserOf(context.Request) == null)
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            else
                await next();
        });
        app.MapHub<ChatHub>("/hubs/chat");

        app.MapPost("/api/Account/register", (Registration r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Username) || string.IsNullOrWhiteSpace(r.Password) || r.Password != r.PasswordConfirmation)
                return Results.BadRequest();
            var account = new Account
            {
                Username = r.Username, Firstname = r.Firstname, Lastname = r.Lastname, Email = r.Email,
                NumeroTel = r.PhoneNumber, Password = r.Password, Latitude = r.Latitude, Longitude = r.Longitude
            };
            return Store.Users.TryAdd(r.Username, account) ? Results.Ok(Store.NewToken(account)) : Results.NotFound();
        });
        app.MapPost("/api/Account/token", (Credentials c) =>
            Store.Users.TryGetValue(c.Username ?? "", out var account) && account.Password == c.Password
                ? Results.Ok(Store.NewToken(account)) : Results.NotFound());
        app.MapPost("/api/Account/refreshtoken", (HttpRequest request) =>
            Store.UserOf(request) is Account account ? Results.Ok(Store.NewToken(account)) : Results.Unauthorized());

        app.MapGet("/api/TypeAbonnements", () => Store.Types);
        app.MapGet("/api/PharmacieGardes/{ville}", (string ville) => Store.Gardes.GetValueOrDefault(ville) ?? new List<Pharmacie>());

        app.MapGet("/api/Ordonnances", (HttpRequest request) =>
            Store.UserOf(request) is Account account
                ? Results.Ok(Store.Ordonnances.Values.Where(o => o.Username == account.Username).OrderByDescending(o => o.Id))
                : Results.Unauthorized());
        app.MapPost("/api/Ordonnances", async (HttpRequest request) =>
        {
            var account = Store.UserOf(request);
            if (account == null) return Results.Unauthorized();
            // The purchase check: no request without a valid subscription.
            if (!account.IsValid) return Results.NotFound();
            var form = await request.ReadFormAsync();
            var ordonnance = JsonSerializer.Deserialize<Ordonnance>(form["json"].ToString(), JsonSerializerOptions.Web);
            ordonnance.Id = Store.NextId();
            ordonnance.Username = account.Username;
            ordonnance.Statut = 0;
            ordonnance.Reponses = new();
            var image = form.Files["image"];
            if (image != null)
            {
                var name = ordonnance.Id + "-" + Path.GetFileName(ordonnance.FileName ?? image.FileName);
                using (var file = File.Create(Path.Combine(Store.Uploads, name)))
                    await image.CopyToAsync(file);
                ordonnance.FileName = "./uploads/" + name;
            }
            Store.Ordonnances[ordonnance.Id] = ordonnance;
            await Answer(ordonnance, false);
            return Results.Ok(ordonnance);
        });
        app.MapPost("/api/Ordonnances/{id}", async (long id) =>
        {
            if (!Store.Ordonnances.TryGetValue(id, out var ordonnance)) return Results.NotFound();
            await Answer(ordonnance, true);
            return Results.Ok(ordonnance);
        });
        app.MapPut("/api/Ordonnances/{id}", (long id) =>
        {
            if (!Store.Ordonnances.TryGetValue(id, out var ordonnance)) return Results.NotFound();
            ordonnance.Statut = 1;
            return Results.Ok(ordonnance);
        });
        app.MapGet("/uploads/{name}", (string name) => Results.File(Path.Combine(Store.Uploads, Path.GetFileName(name)), "image/jpeg"));

        app.MapPost("/api/Abonnements", (HttpRequest request, Subscription s) =>
        {
            if (Store.UserOf(request) is not Account account) return Results.Unauthorized();
            s.Username = account.Username;
            Store.Subscriptions.Enqueue(s);
            return Results.Ok(s);
        });

        app.MapPost("/paiement/placePayment", (HttpRequest request, PaymentRequest p) =>
        {
            var id = Guid.NewGuid().ToString("N");
            Store.Payments[id] = "PENDING";
            var number = (p.Phonenumber ?? "").Replace(" ", "").Replace("+", "");
            if (number.StartsWith("237")) number = number.Substring(3);
            var orange = number.StartsWith("69") || (number.StartsWith("65") && number.Length > 2 && number[2] >= '5');
            return Results.Ok(new
            {
                paymentId = id,
                channel = orange ? "CM_ORANGEMONEY" : "CM_MTNMOBILEMONEY",
                channel_name = orange ? "Orange Money" : "MTN Mobile Money",
                channel_ussd = orange ? "#150*50#" : "*126#",
                message = "En attente de confirmation",
                payment_url = orange ? $"{request.Scheme}://{request.Host}/paiement/payments/{id}" : null
            });
        });
        app.MapGet("/paiement/payments/{id}", (string id) =>
            Store.Payments.TryGetValue(id, out var status) ? Results.Text($"Paiement {id} : {status}") : Results.NotFound());
        return app;
    }

    /// <summary>
    /// The pharmacies within the radius (or, extending, beyond it) answer with the requested
    /// products they stock; the user hears of it over the hub.
    /// </summary>
    static async Task Answer(Ordonnance ordonnance, bool beyond)
    {
        foreach (var pharmacie in Store.Gardes.Values.SelectMany(list => list))
        {
            if (Kilometers(ordonnance, pharmacie) > RadiusKm != beyond) continue;
            var offers = new List<ProductOffer>();
            foreach (var name in ordonnance.Products ?? new List<string>())
            {
                var stock = pharmacie.Stock.Where(s => s.Key.Contains(name.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                if (stock.Count > 0) offers.Add(new ProductOffer { ProductName = stock[0].Key, ProductPrice = stock[0].Value });
            }
            ordonnance.Reponses.Add(new Reponse
            {
                Designation = pharmacie.Designation, Adresse = pharmacie.Adresse,
                Latitude = pharmacie.Latitude, Longitude = pharmacie.Longitude,
                EstDisponible = offers.Count > 0,
                EstTotal = offers.Count > 0 && offers.Count == ordonnance.Products.Count,
                AvailableProducts = offers
            });
        }
        await hub.Clients.Group(ordonnance.Username).SendAsync("ReceiveMessage", "Evmetia", $"{ordonnance.Reponses.Count} réponse(s) à votre recherche");
    }

    static double Kilometers(Ordonnance o, Pharmacie p)
    {
        double Radians(double degrees) => degrees * Math.PI / 180;
        var h = Math.Pow(Math.Sin(Radians(p.Latitude - o.Latitude) / 2), 2)
            + Math.Cos(Radians(o.Latitude)) * Math.Cos(Radians(p.Latitude)) * Math.Pow(Math.Sin(Radians(p.Longitude - o.Longitude) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }
}

/// <summary>
/// The app's hub: a connection joins its user's group, known from the token it bears.
/// </summary>
public class ChatHub : Hub
{
    static readonly ConcurrentDictionary<HubCallerContext, string> connections = new();

    /// <summary>Closes the user's open connections, as a server restart would; called by a test.</summary>
    public static void Close(string username)
    {
        foreach (var connection in connections.Where(c => c.Value == username))
            connection.Key.Abort();
    }

    public override async Task OnConnectedAsync()
    {
        // Only a known token gets this far (see the refusal before MapHub).
        var account = Store.UserOf(Context.GetHttpContext().Request);
        connections[Context] = account.Username;
        await Groups.AddToGroupAsync(Context.ConnectionId, account.Username);
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        connections.TryRemove(Context, out _);
        return Task.CompletedTask;
    }

    public Task SendMessage(string user, string message) => Clients.All.SendAsync("ReceiveMessage", user, message);
}
