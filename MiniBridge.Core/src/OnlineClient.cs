/*
 * Wraps the game server's REST API. Each API method sends one request to a fixed route, filling
 * URL segments or a JSON body, through a fresh client from GetClient. It then turns the reply's
 * HTTP status code into a result enum, a reply object, a parsed model, a bool or an exception.
 * Nothing is kept between calls, and every route carries the game, player, token or round ids it
 * needs. Task-returning methods run the blocking Execute on the thread pool, while the others
 * block their caller. GetStartRoundObject builds a JSON round description from the local game
 * model.
 */
using MiniBridge.Core.Model;
using MiniBridge.Core.Model.Online;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MiniBridge.Core
{
    public class OnlineClient
    {
        /// <summary>
        /// Default server root, used only when the environment variable read in GetClient is unset.
        /// </summary>
        private const string BaseUrl = "https://cardgame.example/minibridge";

        public OnlineClient() { }

        /// <summary>
        /// Builds a new client on every call, and each caller disposes it through its using block.
        /// MINIBRIDGE_SERVER_URL is read each time, so changing it affects the next request. Each
        /// request is capped at 10000 ms.
        /// </summary>
        private RestClient GetClient()
        {
            return new RestClient(new RestClientOptions { BaseUrl = new Uri(Environment.GetEnvironmentVariable("MINIBRIDGE_SERVER_URL") ?? BaseUrl), MaxTimeout = 10000 });
        }

        /// <summary>
        /// ReplyBase.GetReply alone decides how the status code is read, so this method does no
        /// checks of its own.
        /// </summary>
        public ReplyBase AbortGame(Guid gameId, Guid ownerToken)
        {
            using (var client = GetClient())
            {
                RestRequest request = new RestRequest("api/game/AbortGame/{gameId}/{ownerToken}");
                request.AddUrlSegment("gameId", gameId);
                request.AddUrlSegment("ownerToken", ownerToken);
                // Execute is synchronous, so this method blocks until the reply or the timeout.
                var response = client.Execute(request);
                return ReplyBase.GetReply((int)response.StatusCode);
            }
        }
        /// <summary>
        /// The codes 405 to 407 are route-specific. Here 405 means the round has a score, 406 that
        /// some hand still holds cards and 407 that a new round has started. The same numbers mean
        /// other things in CleanupBoard, PutCard and Bid, so any change to a code must be checked
        /// against each switch separately.
        /// </summary>
        public ClearNoScoreRoundResult ClearNoScoreRound(Guid gameId, int round, Guid player)
        {
            using (var client = GetClient())
            {
                RestRequest request = new RestRequest("api/game/ClearNoScoreRound/{gameId}/{round}/{player}");
                request.AddUrlSegment("gameId", gameId);
                request.AddUrlSegment("round", round);
                request.AddUrlSegment("player", player);
                var response = client.Execute(request);
                switch ((int)response.StatusCode)
                {
                    case 200: return ClearNoScoreRoundResult.Ok;
                    case 403: return ClearNoScoreRoundResult.Forbidden;
                    case 404: return ClearNoScoreRoundResult.NotFound;
                    case 405: return ClearNoScoreRoundResult.ThereIsScore;
                    case 406: return ClearNoScoreRoundResult.NotAllHandsAreEmpty;
                    case 407: return ClearNoScoreRoundResult.NewAlreadyRoundStarted;
                    case ReplyBase.AbortedGameStatusCode: return ClearNoScoreRoundResult.GameAborted;
                    case ReplyBase.FinishedGameStatusCode: return ClearNoScoreRoundResult.GameFinished;
                    default: return ClearNoScoreRoundResult.Unknown;
                }
            }
        }

        /// <summary>
        /// Here 405 means the board is not full. tricker is passed through as the last route
        /// segment.
        /// </summary>
        public CleanupBoardResultEnum CleanupBoard(Guid gameId, Guid player, int round, Guid tricker)
        {
            using (var client = GetClient())
            {
                RestRequest request = new RestRequest("api/game/CleanupBoard/{gameId}/{player}/{round}/{tricker}");
                request.AddUrlSegment("gameId", gameId);
                request.AddUrlSegment("player", player);
                request.AddUrlSegment("round", round);
                request.AddUrlSegment("tricker", tricker);
                var response = client.Execute(request);
                switch ((int)response.StatusCode)
                {
                    case 200: return CleanupBoardResultEnum.Ok;
                    case 403: return CleanupBoardResultEnum.Forbidden;
                    case 404: return CleanupBoardResultEnum.NotFound;
                    case 405: return CleanupBoardResultEnum.BoardNotFull;
                    case ReplyBase.AbortedGameStatusCode: return CleanupBoardResultEnum.GameAborted;
                    case ReplyBase.FinishedGameStatusCode: return CleanupBoardResultEnum.GameFinished;
                    default: return CleanupBoardResultEnum.Unknown;
                }
            }
        }

        public PutCardRequestResultEnum PutCard(Guid gameId, Guid playerId, int round, string cardSuite, string cardType)
        {
            using (var client = GetClient())
            {
                // URL segments are bound by name, not by call order, so gameId can be added before
                // playerId even though the route puts playerId first. Suit and type go into the
                // path as the strings the caller gives, and a 407 reply is read as InvalidCard.
                RestRequest request = new RestRequest("api/game/PutCard/{playerId}/{gameId}/{round}/{cardSuite}/{cardType}");
                request.AddUrlSegment("gameId", gameId);
                request.AddUrlSegment("playerId", playerId);
                request.AddUrlSegment("round", round);
                request.AddUrlSegment("cardSuite", cardSuite);
                request.AddUrlSegment("cardType", cardType);
                var response = client.Execute(request);
                switch ((int)response.StatusCode)
                {
                    case 200: return PutCardRequestResultEnum.Ok;
                    case 403: return PutCardRequestResultEnum.Forbidden;
                    case 404: return PutCardRequestResultEnum.NotFound;
                    // 408 is listed before 406 and 407, but a switch matches by value, so case
                    // order has no effect.
                    case 408: return PutCardRequestResultEnum.BidNotFinished;
                    case 406: return PutCardRequestResultEnum.NotYourTurn;
                    case 407: return PutCardRequestResultEnum.InvalidCard;
                    case ReplyBase.AbortedGameStatusCode: return PutCardRequestResultEnum.GameAborted;
                    case ReplyBase.FinishedGameStatusCode: return PutCardRequestResultEnum.GameFinished;
                    default: return PutCardRequestResultEnum.Unknown;
                }
            }
        }

        /// <summary>
        /// Sends one bid for the round. Here 405 means this player has already bid and 407 that the
        /// value is not allowed; both numbers mean other things on other routes.
        /// </summary>
        public BidRequestResultEnum Bid(Guid gameId, Guid playerId, int round, int bid)
        {
            using (var client = GetClient())
            {
                RestRequest request = new RestRequest("api/game/Bid/{playerId}/{gameId}/{round}/{bid}");
                request.AddUrlSegment("gameId", gameId);
                request.AddUrlSegment("playerId", playerId);
                request.AddUrlSegment("round", round);
                request.AddUrlSegment("bid", bid);
                var response = client.Execute(request);
                switch ((int)response.StatusCode)
                {
                    case 403: return BidRequestResultEnum.Forbidden;
                    case 200: return BidRequestResultEnum.Ok;
                    case 404: return BidRequestResultEnum.NotFound;
                    case 406: return BidRequestResultEnum.NotYourTurn;
                    case 407: return BidRequestResultEnum.BidNotAllowed;
                    case 405: return BidRequestResultEnum.BidAlreadyExists;
                    case ReplyBase.AbortedGameStatusCode: return BidRequestResultEnum.GameAborted;
                    case ReplyBase.FinishedGameStatusCode: return BidRequestResultEnum.GameFinished;
                    default: return BidRequestResultEnum.Unknown;
                }
            }
        }

        public async Task<RoundInfoResult> RoundInfo(Guid gameId, Guid playerId, int round)
        {
            // Task.Run moves the blocking Execute off the caller's thread, and awaiting it yields
            // the RoundInfoResult built inside.
            return await Task.Run(() =>
            {
                using (var client = GetClient())
                {
                    RestRequest request = new RestRequest("api/game/RoundInfo/{playerId}/{gameId}/{round}");
                    request.AddUrlSegment("gameId", gameId);
                    request.AddUrlSegment("playerId", playerId);
                    request.AddUrlSegment("round", round);
                    var response = client.Execute(request);
                    var r = new RoundInfoResult();
                    switch ((int)response.StatusCode)
                    {
                        case 200:
                            // Only a 200 reply carries data, and its JSON body is stored unparsed.
                            // Every other status fills only Status and leaves JsonData unset.
                            r.JsonData = response.Content;
                            r.Status = RoundInfoResultEnum.Ok;
                            break;
                        case 403: r.Status = RoundInfoResultEnum.Forbidden; break;
                        case 404: r.Status = RoundInfoResultEnum.NotFound; break;
                        case ReplyBase.AbortedGameStatusCode: r.Status = RoundInfoResultEnum.GameAborted; break;
                        case ReplyBase.FinishedGameStatusCode: r.Status = RoundInfoResultEnum.GameFinished; break;
                        default: r.Status = RoundInfoResultEnum.Unknown; break;
                    }
                    return r;
                }
            });
        }

        /// <summary>
        /// data is sent as its ToString JSON text, so any JObject works, including one from
        /// GetStartRoundObject. The reply is read by ReplyBase.GetReply, as in AbortGame.
        /// </summary>
        public ReplyBase StartRound(Guid gameId, Guid ownerToken, JObject data)
        {
            // JSonFormat
            using (var client = GetClient())
            {
                RestRequest request = new RestRequest("api/game/StartRound/{gameId}/{ownerToken}", Method.Post);
                request.RequestFormat = DataFormat.Json;
                request.AddUrlSegment("gameId", gameId);
                request.AddUrlSegment("ownerToken", ownerToken);
                request.AddBody(data.ToString());
                var response = client.Execute(request);
                return ReplyBase.GetReply((int)response.StatusCode);
            }
        }

        public async Task<GameStatusResult> GameStatus(Guid gameId, Guid playerId)
        {
            return await Task.Run(() =>
            {
                using (var client = GetClient())
                {
                    RestRequest request = new RestRequest("api/game/Status/{gameId}/{playerId}");
                    request.AddUrlSegment("gameId", gameId);
                    request.AddUrlSegment("playerId", playerId);
                    var response = client.Execute(request);
                    var r = new GameStatusResult();
                    switch ((int)response.StatusCode)
                    {
                        // Only 200 brings the player list, which must be a JSON array whose items
                        // give playerGuid, position, nickName and aiLevel. position and aiLevel
                        // may be JSON null and become null int values, while playerGuid must parse
                        // as a Guid or Guid.Parse throws.
                        case 200://Ok
                            r.Status = GameStatusResultEnum.Started;
                            r.Players = JArray.Parse(response.Content).Select(x => new JoinedOnlinePlayer
                            {
                                Id = Guid.Parse(x["playerGuid"].Value<string>()),
                                Position = x["position"].Value<int?>(),
                                Nickname = x["nickName"].Value<string>(),
                                AiLevel = x["aiLevel"].Value<int?>()
                            }).ToList();
                            break;
                        // 201 marks a game that exists but has not started, and 417 one that
                        // started without this player. Neither fills Players.
                        case 201://not started yet
                            r.Status = GameStatusResultEnum.NotStarted;
                            break;
                        case ReplyBase.AbortedGameStatusCode:
                            r.Status = GameStatusResultEnum.Aborted;
                            break;
                        case ReplyBase.FinishedGameStatusCode:
                            r.Status = GameStatusResultEnum.Finished;
                            break;
                        case 417:
                            r.Status = GameStatusResultEnum.StartedWithoutYou;
                            break;
                        default:
                            r.Status = GameStatusResultEnum.Other;
                            break;
                    }
                    return r;
                }
            });
        }

        /// <summary>
        /// Only 200 counts as success; any other status, including another 2xx, gives false, and
        /// the reason is not kept.
        /// </summary>
        public async Task<bool> LeaveGame(Guid gameId, Guid playerId)
        {
            return await Task.Run(() =>
            {
                using (var client = GetClient())
                {
                    RestRequest request = new RestRequest("api/game/Leave/{gameId}/{playerId}");
                    request.AddUrlSegment("gameId", gameId);
                    request.AddUrlSegment("playerId", playerId);
                    var response = client.Execute(request);
                    return response.StatusCode == HttpStatusCode.OK;
                }
            });
        }

        /// <summary>
        /// Same contract as LeaveGame: true only on a 200 reply.
        /// </summary>
        public async Task<bool> JoinGame(Guid gameId, Guid playerId)
        {
            return await Task.Run(() =>
            {
                using (var client = GetClient())
                {
                    RestRequest request = new RestRequest("api/game/Join/{gameId}/{playerId}");
                    request.AddUrlSegment("gameId", gameId);
                    request.AddUrlSegment("playerId", playerId);
                    var response = client.Execute(request);
                    return response.StatusCode == HttpStatusCode.OK;
                }
            });
        }
        /// <summary>
        /// Looks games up by the integer join code and returns RestSharp's deserialized Data as it
        /// stands.
        /// </summary>
        public async Task<List<AvailableOnlineGame>> GetGamesByJoinToken(int joinCode)
        {
            return await Task.Run(() =>
                {
                    using (var client = GetClient())
                    {
                        RestRequest request = new RestRequest("api/game/ByToken/{joinToken}");
                        request.AddUrlSegment("joinToken", joinCode);
                        return client.Execute<List<AvailableOnlineGame>>(request).Data;
                    }
                }
            );
        }


        /// <summary>
        /// Posts the whole OnlineGameStart serialized by Json.NET. Any status other than 200 throws
        /// ApplicationException with the numeric code in its message, for example "Bad start game
        /// status code 404". Because this runs inside Task.Run, the exception surfaces when the
        /// returned task is awaited.
        /// </summary>
        public async Task StartGame(OnlineGameStart ogs)
        {
            await Task.Run(
                () =>
                {
                    using (var client = GetClient())
                    {
                        RestRequest request = new RestRequest("api/game/StartGame", Method.Post);
                        request.RequestFormat = DataFormat.Json;
                        request.AddBody(JsonConvert.SerializeObject(ogs));
                        var response = client.Execute(request);
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            throw new ApplicationException("Bad start game status code " + ((int)response.StatusCode).ToString());
                        }
                        return;
                    }
                });
        }

        /// <summary>
        /// Lists the players joined to the game named in the route, using the owner token. The body
        /// is parsed as a JSON array and each item supplies playerGuid, joinTime, position and
        /// nickName; only position may be null.
        /// </summary>
        public async Task<List<JoinedOnlinePlayer>> GetJoinedPlayers(Guid gameId, Guid ownerToken)
        {
            return await Task.Run(
                () =>
                {
                    using (var client = GetClient())
                    {
                        RestRequest request = new RestRequest("api/game/JoinedPlayers/{gameId}/{ownerToken}");
                        request.AddUrlSegment("gameId", gameId);
                        request.AddUrlSegment("ownerToken", ownerToken);
                        var response = client.Execute(request);
                        JArray ja = JArray.Parse(response.Content);
                        return ja
                            .Select(x => new JoinedOnlinePlayer
                            {
                                Id = Guid.Parse(x["playerGuid"].Value<string>()),
                                JoinDateTime = x["joinTime"].Value<DateTime>(),
                                Position = x["position"].Value<int?>(),
                                Nickname = x["nickName"].Value<string>()
                            })
                            .ToList();
                    }
                });
        }

        public async Task<OnlineGame> GetGame(Guid gameId)
        {
            return await Task.Run(
                () =>
                {
                    using (var client = GetClient())
                    {
                        RestRequest request = new RestRequest("api/game/{gameId}");
                        request.AddUrlSegment("gameId", gameId);
                        var response = client.Execute(request);
                        // Any 4xx or 5xx status returns null rather than throwing, so a missing or
                        // failing game shows up as null.
                        if (response.StatusCode >= HttpStatusCode.BadRequest)
                        {
                            return null;
                        }

                        JObject jsonGame = JObject.Parse(response.Content);
                        // Only id and gameLength are read, and JoinToken and OwnerToken stay
                        // unset. An absent or null gameLength becomes GameLength.Normal; otherwise
                        // the integer is cast, so 2 becomes (GameLength)2.
                        var g = new OnlineGame { Id = Guid.Parse(jsonGame["id"].ToString()) };
                        // backward compatibility
                        g.GameLength = jsonGame.Value<int?>("gameLength") == null ? GameLength.Normal : (GameLength)jsonGame.Value<int>("gameLength");

                        return g;
                    }
                });
        }
        /// <summary>
        /// Posts the owner token and the game length as an int. The reply supplies gameGuid,
        /// joinToken and ownerToken, while GameLength is copied from the argument, not read back.
        /// </summary>
        public async Task<OnlineGame> CreateGame(Guid owner, GameLength gameLength)
        {
            return await Task.Run(
                () =>
                {
                    using (var client = GetClient())
                    {
                        RestRequest request = new RestRequest("api/game", Method.Post);
                        request.AddJsonBody(new { OwnerToken = owner, GameLength = (int)gameLength });
                        var response = client.Execute(request);
                        JObject newgame = JObject.Parse(response.Content);
                        return new OnlineGame
                        {
                            Id = Guid.Parse(newgame["gameGuid"].ToString()),
                            JoinToken = Convert.ToInt32(newgame["joinToken"].ToString()),
                            OwnerToken = Guid.Parse(newgame["ownerToken"].ToString()),
                            GameLength = gameLength
                        };
                    }
                });
        }

        /// <summary>
        /// If RestSharp recorded an ErrorException, it is rethrown before the status is looked at.
        /// Otherwise a non-200 status becomes an OnlineException named "CreatePlayer". Only after
        /// both checks is playerGuid read from the body.
        /// </summary>
        public async Task<Guid> CreatePlayer(string nickname)
        {
            return await Task.Run(
                () =>
                {
                    using (var client = GetClient())
                    {
                        RestRequest request = new RestRequest("api/player", Method.Post);
                        request.AddJsonBody(new { NickName = nickname });
                        var response = client.Execute(request);
                        if (response.ErrorException != null)
                        {
                            throw response.ErrorException;
                        }
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            throw new OnlineException("CreatePlayer", (int)response.StatusCode);
                        }
                        JObject jsonData = JObject.Parse(response.Content);
                        return Guid.Parse(jsonData["playerGuid"].ToString());
                    }
                });
        }


        /// <summary>
        /// Unlike CreatePlayer, a completed reply with a non-200 status gives null instead of an
        /// exception, so an unknown guid reads as null. The returned player takes its Id from the
        /// argument and only nickName from the body.
        /// </summary>
        public async Task<OnlinePlayer> GetPlayer(Guid playerGuid)
        {
            return await Task.Run(
                () =>
                {
                    RestRequest request = new RestRequest("api/player/{playerGuid}");
                    request.AddUrlSegment("playerGuid", playerGuid.ToString());
                    using (var client = GetClient())
                    {
                        var response = client.Execute(request);
                        // RestSharp also sets ErrorException for a completed reply that is not a
                        // success; only a transport failure throws here.
                        if (response.ErrorException != null && response.ResponseStatus != ResponseStatus.Completed)
                        {
                            throw response.ErrorException;
                        }
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            return null;
                        }
                        JObject jsonData = JObject.Parse(response.Content);
                        return new OnlinePlayer
                        {
                            Id = playerGuid,
                            Nickname = jsonData["nickName"].ToString()
                        };
                    }
                });
        }

        /// <summary>
        /// Round is g.Rounds.Count, so a game holding three rounds writes 3, and StartPosition is
        /// the round's current start index. TrumpCardSuite is always written, but TrumpCardType is
        /// added only when the round has a trump card. The result can be passed as StartRound's
        /// data.
        /// </summary>
        public static JObject GetStartRoundObject(Game g, Round r)
        {
            var sro = new JObject() {
                { "Round",(g.Rounds.Count) },
                { "StartPosition", (r.CurrentStartPlayerIndex) },
                { "TrumpCardSuite",(r.TrumpSuite.ToString()) }
            };
            if (r.TrumpCard != null)
            {
                sro["TrumpCardType"] = r.TrumpCard.Type.ToString();
            }
            sro["Players"] = new JArray();
            // Each hand becomes an object with PlayerId and a Hand array holding every card as
            // Type and Suite ToString text, in the order Hands and Cards enumerate. For example,
            // one hand of two cards gives a Players array of one item whose Hand holds two
            // objects.
            foreach (Hand h in r.Hands)
            {
                var ji = new JObject();
                ji["PlayerId"] = h.Player.Guid;
                ji["Hand"] = new JArray();
                foreach (Card c in h.Cards)
                {
                    ((JArray)ji["Hand"]).Add(new JObject
                    {
                        { "Type", (c.Type.ToString()) },
                        { "Suite", (c.Suite.ToString()) }
                    });
                }
                ((JArray)sro["Players"]).Add(ji);
            }
            return sro;
        }

    }

    /// <summary>
    /// Thrown by CreatePlayer for a non-200 reply; its message is the operation name passed in.
    /// </summary>
    public class OnlineException : ApplicationException
    {
        public OnlineException(string message, int statusCode) : base(message) { }
    }
}
