// Stand-in for the MiniBridge game's online server. It is not the real server: a small ASP.NET Core
// minimal API that keeps players, games, seats and rounds in memory, listens on 127.0.0.1 only and
// answers the routes, status codes and JSON that MiniBridge.Core/src/OnlineClient.cs reads.
//   dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:5080
// Clients reach it with MINIBRIDGE_SERVER_URL=http://127.0.0.1:5080/minibridge; every route is also
// served at the root. Tests start it in-process with GameServerApp.Build(args).
using System.Text.Json;

namespace MiniBridge.GameServer
{
    public static class Program
    {
        public static void Main(string[] args) => GameServerApp.Build(args).Run();
    }

    public static class GameServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        public const string PathBase = "/minibridge";

        /// <summary>Builds the stand-in (not started). Without --urls it listens on DefaultUrl;
        /// any address other than a loopback one is refused.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(GameServerApp).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            var urls = builder.Configuration["urls"];
            if (string.IsNullOrWhiteSpace(urls)) builder.WebHost.UseUrls(urls = DefaultUrl);
            foreach (var u in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var host = new Uri(u).Host;
                if (host != "127.0.0.1" && host != "localhost" && host != "[::1]")
                    throw new ArgumentException("The game-server stand-in listens on 127.0.0.1 only, not " + u);
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var app = builder.Build();
            app.UsePathBase(PathBase);
            app.UseRouting();
            Routes.Map(app, new Store());
            return app;
        }
    }

    // ---------------------------------------------------------------- state

    internal sealed class PlayerRec { public Guid Id; public string NickName; public int? AiLevel; }

    internal sealed class JoinRec { public Guid PlayerId; public DateTime JoinTime; }

    internal sealed class CardRec { public string Suite; public string Type; }

    internal sealed class SeatHand { public Guid PlayerId; public int? Bid; public List<CardRec> Hand; }

    internal sealed class RoundRec
    {
        public int StartPosition, CurrentStartPosition, CardCount;
        public string TrumpSuite, TrumpType;
        public List<SeatHand> Players;
        public List<CardRec> Board = new(), OldBoard = new();
    }

    internal sealed class GameRec
    {
        public Guid Id, OwnerId, OwnerToken;
        public int JoinToken, GameLength;
        public DateTime CreatedOn;
        public bool Started, Aborted;
        public List<JoinRec> Joined = new();
        public Dictionary<Guid, int> Seats = new();          // player id -> position 0..3
        public Dictionary<int, RoundRec> Rounds = new();
    }

    internal sealed class Store
    {
        public readonly object Gate = new();
        public readonly Dictionary<Guid, PlayerRec> Players = new();
        public readonly Dictionary<Guid, GameRec> Games = new();
        public readonly Random Rnd = new();
    }

    // ---------------------------------------------------------------- request bodies

    internal sealed class NewPlayerBody { public string NickName { get; set; } }
    internal sealed class NewGameBody { public Guid OwnerToken { get; set; } public int GameLength { get; set; } }
    internal sealed class StartSeatBody { public Guid PlayerId { get; set; } public int Position { get; set; } public int? AILevel { get; set; } }
    internal sealed class StartGameBody
    {
        public Guid GameId { get; set; } public Guid OwnerToken { get; set; }
        public List<StartSeatBody> Players { get; set; } public int GameLength { get; set; }
    }
    internal sealed class CardBody { public string Type { get; set; } public string Suite { get; set; } }
    internal sealed class RoundPlayerBody { public Guid PlayerId { get; set; } public List<CardBody> Hand { get; set; } }
    internal sealed class StartRoundBody
    {
        public int Round { get; set; } public int StartPosition { get; set; }
        public string TrumpCardSuite { get; set; } public string TrumpCardType { get; set; }
        public List<RoundPlayerBody> Players { get; set; }
    }

    // ---------------------------------------------------------------- routes

    internal static class Routes
    {
        static readonly string[] Suites = { "Spades", "Hearts", "Diamonds", "Clubs" };
        static readonly string[] Types = { "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King", "Ace" };
        static readonly string[] AiNames = { "Simple", "Advanced", "Super" };
        static readonly JsonSerializerOptions BodyOptions = new() { PropertyNameCaseInsensitive = true };

        static IResult Code(int status) => Results.StatusCode(status);

        /// <summary>Card names as the client sends them (enum names, any case; numbers accepted).</summary>
        static string Suite(string s) => int.TryParse(s, out var n) ? (n >= 0 && n < 4 ? Suites[n] : null)
            : Suites.FirstOrDefault(x => string.Equals(x, s, StringComparison.OrdinalIgnoreCase));
        static string Type(string s) => int.TryParse(s, out var n) ? (n >= 2 && n <= 14 ? Types[n - 2] : null)
            : Types.FirstOrDefault(x => string.Equals(x, s, StringComparison.OrdinalIgnoreCase));

        /// <summary>Reads the raw body whatever its content type; a JSON string holding JSON is unwrapped.</summary>
        static async Task<T> Body<T>(HttpRequest req) where T : class
        {
            var text = await new StreamReader(req.Body).ReadToEndAsync();
            try
            {
                if (text.TrimStart().StartsWith('"')) text = JsonSerializer.Deserialize<string>(text);
                return string.IsNullOrWhiteSpace(text) ? null : JsonSerializer.Deserialize<T>(text, BodyOptions);
            }
            catch (JsonException) { return null; }
        }

        static Dictionary<string, object> Indexed(IEnumerable<object> items)
            => items.Select((x, i) => (x, i)).ToDictionary(t => t.i.ToString(), t => t.x);

        static object CardJson(CardRec c) => new { suite = c.Suite, type = c.Type };

        public static void Map(WebApplication app, Store s)
        {
            // Runs f under the lock on a known, not aborted game.
            IResult OnGame(Guid gameId, Func<GameRec, IResult> f)
            {
                lock (s.Gate)
                {
                    if (!s.Games.TryGetValue(gameId, out var g)) return Code(404);
                    if (g.Aborted) return Code(415);
                    return f(g);
                }
            }
            IResult OnRound(Guid gameId, int round, Func<GameRec, RoundRec, IResult> f)
                => OnGame(gameId, g => g.Rounds.TryGetValue(round, out var r) ? f(g, r) : Code(404));

            // -------- players
            app.MapPost("/api/player", async (HttpRequest req) =>
            {
                var b = await Body<NewPlayerBody>(req);
                if (string.IsNullOrWhiteSpace(b?.NickName)) return Code(400);
                lock (s.Gate)
                {
                    var p = new PlayerRec { Id = Guid.NewGuid(), NickName = b.NickName.Trim() };
                    s.Players[p.Id] = p;
                    return Results.Json(new { playerGuid = p.Id });
                }
            });

            app.MapGet("/api/player/{id:guid}", (Guid id) =>
            {
                lock (s.Gate)
                    return s.Players.TryGetValue(id, out var p) ? Results.Json(new { nickName = p.NickName }) : Code(404);
            });

            // -------- games before the start
            app.MapPost("/api/game", async (HttpRequest req) =>
            {
                var b = await Body<NewGameBody>(req);
                if (b == null) return Code(400);
                lock (s.Gate)
                {
                    if (!s.Players.ContainsKey(b.OwnerToken)) return Code(404);
                    int token;
                    do token = s.Rnd.Next(10000, 100000);
                    while (s.Games.Values.Any(x => x.JoinToken == token && !x.Started && !x.Aborted));
                    var g = new GameRec
                    {
                        Id = Guid.NewGuid(), OwnerId = b.OwnerToken, OwnerToken = Guid.NewGuid(), JoinToken = token,
                        GameLength = b.GameLength > 0 ? b.GameLength : 28, CreatedOn = DateTime.UtcNow
                    };
                    s.Games[g.Id] = g;
                    return Results.Json(new { gameGuid = g.Id, joinToken = g.JoinToken, ownerToken = g.OwnerToken });
                }
            });

            app.MapGet("/api/game/{gameId:guid}", (Guid gameId) =>
                OnGame(gameId, g => Results.Json(new { id = g.Id, gameLength = g.GameLength })));

            app.MapGet("/api/game/ByToken/{joinToken:int}", (int joinToken) =>
            {
                lock (s.Gate)
                    return Results.Json(s.Games.Values
                        .Where(g => g.JoinToken == joinToken && !g.Started && !g.Aborted)
                        .OrderBy(g => g.CreatedOn)
                        .Select(g => new { id = g.Id, createdOn = g.CreatedOn, ownerNickName = s.Players[g.OwnerId].NickName, gameLength = g.GameLength })
                        .ToList());
            });

            app.MapGet("/api/game/Join/{gameId:guid}/{playerId:guid}", (Guid gameId, Guid playerId) => OnGame(gameId, g =>
            {
                if (!s.Players.ContainsKey(playerId)) return Code(404);
                bool known = playerId == g.OwnerId || g.Joined.Any(j => j.PlayerId == playerId);
                if (g.Started && !known) return Code(403);
                if (!known) g.Joined.Add(new JoinRec { PlayerId = playerId, JoinTime = DateTime.UtcNow });
                return Results.Ok();
            }));

            app.MapGet("/api/game/Leave/{gameId:guid}/{playerId:guid}", (Guid gameId, Guid playerId) => OnGame(gameId, g =>
            {
                if (!s.Players.ContainsKey(playerId)) return Code(404);
                g.Joined.RemoveAll(j => j.PlayerId == playerId);
                return Results.Ok();
            }));

            app.MapGet("/api/game/JoinedPlayers/{gameId:guid}/{ownerToken:guid}", (Guid gameId, Guid ownerToken) => OnGame(gameId, g =>
            {
                if (g.OwnerToken != ownerToken) return Code(403);
                return Results.Json(g.Joined.Select(j => new
                {
                    playerGuid = j.PlayerId,
                    joinTime = j.JoinTime,
                    position = g.Seats.TryGetValue(j.PlayerId, out var pos) ? pos : (int?)null,
                    nickName = s.Players[j.PlayerId].NickName
                }).ToList());
            }));

            app.MapPost("/api/game/StartGame", async (HttpRequest req) =>
            {
                var b = await Body<StartGameBody>(req);
                if (b?.Players == null) return Code(400);
                return OnGame(b.GameId, g =>
                {
                    if (g.OwnerToken != b.OwnerToken) return Code(403);
                    if (g.Started) return Code(409);
                    var positions = b.Players.Select(p => p.Position).ToList();
                    if (b.Players.Count != 3 || positions.Distinct().Count() != 3 || positions.Any(p => p < 1 || p > 3)
                        || b.Players.Any(p => p.PlayerId == g.OwnerId) || b.Players.Select(p => p.PlayerId).Distinct().Count() != 3)
                        return Code(400);
                    if (b.Players.Any(p => p.AILevel == null && !s.Players.ContainsKey(p.PlayerId))) return Code(404);
                    g.Seats = new Dictionary<Guid, int> { [g.OwnerId] = 0 };
                    foreach (var p in b.Players.OrderBy(p => p.Position))
                    {
                        if (p.AILevel is int level)
                        {
                            var name = "CPU (" + (level >= 0 && level < AiNames.Length ? AiNames[level] : level.ToString()) + ")";
                            int same = g.Seats.Keys.Count(id => s.Players[id].AiLevel != null && s.Players[id].NickName.StartsWith(name));
                            s.Players[p.PlayerId] = new PlayerRec { Id = p.PlayerId, AiLevel = level, NickName = same == 0 ? name : name + " " + (same + 1) };
                        }
                        g.Seats[p.PlayerId] = p.Position;
                    }
                    if (b.GameLength > 0) g.GameLength = b.GameLength;
                    g.Started = true;
                    return Results.Ok();
                });
            });

            app.MapGet("/api/game/Status/{gameId:guid}/{playerId:guid}", (Guid gameId, Guid playerId) => OnGame(gameId, g =>
            {
                if (!g.Started) return Code(201);
                if (!g.Seats.ContainsKey(playerId)) return Code(417);
                return Results.Json(g.Seats.OrderBy(x => x.Value).Select(x => new
                {
                    playerGuid = x.Key, position = x.Value, nickName = s.Players[x.Key].NickName, aiLevel = s.Players[x.Key].AiLevel
                }).ToList());
            }));

            app.MapGet("/api/game/AbortGame/{gameId:guid}/{ownerToken:guid}", (Guid gameId, Guid ownerToken) => OnGame(gameId, g =>
            {
                if (g.OwnerToken != ownerToken) return Code(403);
                g.Aborted = true;
                return Results.Ok();
            }));

            // -------- rounds
            app.MapPost("/api/game/StartRound/{gameId:guid}/{ownerToken:guid}", async (Guid gameId, Guid ownerToken, HttpRequest req) =>
            {
                var b = await Body<StartRoundBody>(req);
                return OnGame(gameId, g =>
                {
                    if (g.OwnerToken != ownerToken) return Code(403);
                    if (!g.Started) return Code(409);
                    if (b?.Players == null || b.Round < 1 || b.Players.Count != g.Seats.Count || b.StartPosition < 0 || b.StartPosition >= b.Players.Count
                        || b.Players.Any(p => !g.Seats.ContainsKey(p.PlayerId)) || b.Players.Select(p => p.PlayerId).Distinct().Count() != b.Players.Count
                        || Suite(b.TrumpCardSuite) == null || (!string.IsNullOrEmpty(b.TrumpCardType) && Type(b.TrumpCardType) == null))
                        return Code(400);
                    var hands = new List<SeatHand>();
                    foreach (var p in b.Players)
                    {
                        var cards = (p.Hand ?? new List<CardBody>()).Select(c => new CardRec { Suite = Suite(c.Suite), Type = Type(c.Type) }).ToList();
                        if (cards.Any(c => c.Suite == null || c.Type == null)) return Code(400);
                        hands.Add(new SeatHand { PlayerId = p.PlayerId, Hand = cards });
                    }
                    g.Rounds[b.Round] = new RoundRec
                    {
                        StartPosition = b.StartPosition, CurrentStartPosition = b.StartPosition, CardCount = hands.Max(h => h.Hand.Count),
                        TrumpSuite = Suite(b.TrumpCardSuite), TrumpType = string.IsNullOrEmpty(b.TrumpCardType) ? "" : Type(b.TrumpCardType),
                        Players = hands
                    };
                    return Results.Ok();
                });
            });

            app.MapGet("/api/game/RoundInfo/{playerId:guid}/{gameId:guid}/{round:int}", (Guid playerId, Guid gameId, int round) =>
                OnRound(gameId, round, (g, r) => Results.Json(new
                {
                    startPosition = r.StartPosition,
                    currentStartPosition = r.CurrentStartPosition,
                    trumpCardSuite = r.TrumpSuite,
                    trumpCardType = r.TrumpType,
                    players = Indexed(r.Players.Select(p => (object)new { playerId = p.PlayerId, bid = p.Bid, hand = Indexed(p.Hand.Select(CardJson)) })),
                    board = Indexed(r.Board.Select(CardJson)),
                    oldBoard = Indexed(r.OldBoard.Select(CardJson))
                })));

            app.MapGet("/api/game/Bid/{playerId:guid}/{gameId:guid}/{round:int}/{bid:int}", (Guid playerId, Guid gameId, int round, int bid) =>
                OnRound(gameId, round, (g, r) =>
                {
                    var h = r.Players.FirstOrDefault(p => p.PlayerId == playerId);
                    if (h == null) return Code(404);
                    if (bid < 0 || bid > r.CardCount) return Code(407);
                    h.Bid = bid;
                    return Results.Ok();
                }));

            app.MapGet("/api/game/PutCard/{playerId:guid}/{gameId:guid}/{round:int}/{suite}/{type}", (Guid playerId, Guid gameId, int round, string suite, string type) =>
                OnRound(gameId, round, (g, r) =>
                {
                    var h = r.Players.FirstOrDefault(p => p.PlayerId == playerId);
                    if (h == null) return Code(404);
                    var card = h.Hand.FirstOrDefault(c => c.Suite == Suite(suite) && c.Type == Type(type));
                    if (card == null) return Code(407);
                    if (r.Board.Count >= r.Players.Count) { r.OldBoard = r.Board; r.Board = new List<CardRec>(); }
                    h.Hand.Remove(card);
                    r.Board.Add(card);
                    return Results.Ok();
                }));

            app.MapGet("/api/game/CleanupBoard/{gameId:guid}/{player:guid}/{round:int}/{tricker:guid}", (Guid gameId, Guid player, int round, Guid tricker) =>
                OnRound(gameId, round, (g, r) =>
                {
                    if (!g.Seats.ContainsKey(player)) return Code(403);
                    int seat = r.Players.FindIndex(p => p.PlayerId == tricker);
                    if (seat < 0) return Code(404);
                    if (r.Board.Count == r.Players.Count)     // the first device to report the trick moves it
                    {
                        r.OldBoard = r.Board;
                        r.Board = new List<CardRec>();
                        r.CurrentStartPosition = seat;
                    }
                    return Results.Ok();
                }));

            app.MapGet("/api/game/ClearNoScoreRound/{gameId:guid}/{round:int}/{player:guid}", (Guid gameId, int round, Guid player) =>
                OnGame(gameId, g =>
                {
                    if (!g.Seats.ContainsKey(player)) return Code(403);
                    g.Rounds.Remove(round);
                    return Results.Ok();
                }));
        }
    }
}
