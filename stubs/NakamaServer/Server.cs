// Stand-in for the game's Nakama server, written for this project (not Heroic Labs' server): the
// part of Nakama's HTTP and realtime protocol that NakamaClient 3.23.0 uses here, in its wire
// format. Custom-id accounts, RPCs answered from <data folder>/<id>.json, a matchmaker, and
// matches whose moves are applied by the project's own LudoServer rules. Loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using UnityEngine;

public class NakamaServer
{
    public const string ServerKey = "defaultkey";

    public static void Main(string[] args)
    {
        var url = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("NAKAMA_URL") ?? "http://127.0.0.1:7350";
        var app = Start(url, Path.Combine(AppContext.BaseDirectory, "data"));
        Console.WriteLine("Nakama stand-in listening on " + string.Join(", ", app.Urls));
        app.WaitForShutdown();
    }

    /// <summary>Starts a server on the URL (port 0: a free one, see app.Urls) that answers RPCs from dataFolder.</summary>
    public static WebApplication Start(string url, string dataFolder)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var server = new NakamaServer { dataFolder = dataFolder };
        // Must come before the /ws endpoint, or IsWebSocketRequest stays false and every socket
        // gets 401.
        app.UseWebSockets();
        app.MapPost("/v2/account/authenticate/custom", server.Authenticate);
        app.MapMethods("/v2/rpc/{id}", new[] { "GET", "POST" }, server.Rpc);
        app.Map("/ws", server.Realtime);
        app.Start();
        return app;
    }

    class Account { public string userId, username; }
    class Connection
    {
        public WebSocket socket;
        public Account account;
        public string sessionId = Guid.NewGuid().ToString();
        Task sending = Task.CompletedTask;

        public void Send(JsonObject envelope)
        {
            var bytes = Encoding.UTF8.GetBytes(envelope.ToJsonString());
            // Each send waits for the last, as WebSocket allows one SendAsync at a time.
            // ContinueWith runs on any outcome, so one failed send does not block later ones.
            lock (this) sending = sending.ContinueWith(_ => socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
        }

        public JsonObject Presence() => new JsonObject { ["user_id"] = account.userId, ["session_id"] = sessionId, ["username"] = account.username };
    }
    class Match
    {
        public string id = Guid.NewGuid() + ".", token = Guid.NewGuid().ToString();
        public int size;
        public List<Connection> players = new List<Connection>();
        public LudoServer ludo = new LudoServer();
    }

    string dataFolder;
    readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    /// <summary>
    /// Queues are keyed by max_count alone; min_count and the query do not affect grouping.
    /// </summary>
    readonly Dictionary<int, List<(Connection, string)>> waiting = new Dictionary<int, List<(Connection, string)>>();
    readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();

    static IResult Json(Dictionary<string, object> value, int status = 200) => Results.Content(JsonSerializer.Serialize(value), "application/json", Encoding.UTF8, status);

    /// <summary>
    /// Codes are gRPC status codes (16 Unauthenticated, 3 InvalidArgument, 5 NotFound); the text
    /// goes in both error and message.
    /// </summary>
    static IResult Error(int status, int code, string message) => Json(new Dictionary<string, object> { ["error"] = message, ["code"] = code, ["message"] = message }, status);

    async Task<IResult> Authenticate(HttpRequest request)
    {
        // Clients send Basic auth with the server key as the user and an empty password.
        if (request.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(ServerKey + ":")))
        {
            return Error(401, 16, "Server key invalid");
        }
        var id = (string)(await JsonNode.ParseAsync(request.Body))?["id"];
        if (string.IsNullOrEmpty(id))
        {
            return Error(400, 3, "Custom ID is required.");
        }
        bool created = false;
        Account account;
        lock (accounts)
        {
            if (!accounts.TryGetValue(id, out account))
            {
                string username = request.Query["username"];
                // Only a new account reads the username query. Count is read before the entry is
                // stored, so the first unnamed account is user0.
                account = accounts[id] = new Account { userId = Guid.NewGuid().ToString(), username = string.IsNullOrEmpty(username) ? "user" + accounts.Count : username };
                created = true;
            }
        }
        // The token is JWT-shaped: header alg none, a base64url payload and an empty signature.
        // FromToken reads only uid, not exp.
        var payload = JsonSerializer.Serialize(new Dictionary<string, object> { ["uid"] = account.userId, ["usn"] = account.username, ["exp"] = DateTimeOffset.UtcNow.AddHours(2).ToUnixTimeSeconds() });
        string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return Json(new Dictionary<string, object> { ["token"] = Part("{\"alg\":\"none\"}") + "." + Part(payload) + ".", ["created"] = created });
    }

    /// <summary>The account of an unsigned token that this server gave, or null.</summary>
    Account FromToken(string token)
    {
        try
        {
            var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // Restores the padding that Part trimmed: a 10-character payload pads to 12 with two
            // '='.
            var uid = (string)JsonNode.Parse(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '=')))["uid"];
            lock (accounts) return accounts.Values.FirstOrDefault(a => a.userId == uid);
        }
        catch (Exception)
        {
            // A null, short, non-base64 or non-JSON token all end here as null, which callers
            // answer with 401.
            return null;
        }
    }

    IResult Rpc(string id, HttpRequest request)
    {
        if (FromToken(request.Headers.Authorization.ToString().Replace("Bearer ", "")) == null)
        {
            return Error(401, 16, "Auth token invalid");
        }
        var file = Path.Combine(dataFolder, id + ".json");
        if (!File.Exists(file))
        {
            return Error(404, 5, "RPC function not found");
        }
        return Json(new Dictionary<string, object> { ["id"] = id, ["payload"] = File.ReadAllText(file) });
    }

    async Task Realtime(HttpContext context)
    {
        var account = FromToken(context.Request.Query["token"]);
        if (!context.WebSockets.IsWebSocketRequest || account == null)
        {
            context.Response.StatusCode = 401;
            return;
        }
        var connection = new Connection { socket = await context.WebSockets.AcceptWebSocketAsync(), account = account };
        var buffer = new byte[64 * 1024];
        // A message can span several reads of the 64 KiB buffer, so frames build up here until
        // EndOfMessage.
        var message = new MemoryStream();
        while (connection.socket.State == WebSocketState.Open)
        {
            var received = await connection.socket.ReceiveAsync(buffer, CancellationToken.None);
            if (received.MessageType == WebSocketMessageType.Close)
            {
                await connection.socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                break;
            }
            message.Write(buffer, 0, received.Count);
            if (received.EndOfMessage)
            {
                // Handled on this socket's receive loop, so one connection's messages are applied
                // in order. An exception here ends the loop.
                Handle(connection, JsonNode.Parse(message.ToArray()).AsObject());
                message.SetLength(0);
            }
        }
    }

    void Handle(Connection from, JsonObject envelope)
    {
        var cid = (string)envelope["cid"];
        if (envelope["matchmaker_add"] is JsonObject add)
        {
            var ticket = Guid.NewGuid().ToString();
            from.Send(new JsonObject { ["cid"] = cid, ["matchmaker_ticket"] = new JsonObject { ["ticket"] = ticket } });
            int size = (int)add["max_count"];
            List<(Connection connection, string ticket)> group = null;
            lock (waiting)
            {
                if (!waiting.TryGetValue(size, out var queue)) waiting[size] = queue = new List<(Connection, string)>();
                queue.Add((from, ticket));
                // First come, first grouped. The group leaves the queue under the same lock, so no
                // player lands in two matches.
                if (queue.Count >= size)
                {
                    group = queue.Take(size).ToList();
                    queue.RemoveRange(0, size);
                }
            }
            if (group == null) return;
            var match = new Match { size = size };
            // Both token and id key the same match. A GUID string has no '.', so id never equals a
            // token.
            lock (matches) matches[match.token] = matches[match.id] = match;
            foreach (var (connection, playerTicket) in group)
            {
                var users = new JsonArray(group.Select(g => (JsonNode)new JsonObject { ["presence"] = g.connection.Presence() }).ToArray());
                connection.Send(new JsonObject { ["matchmaker_matched"] = new JsonObject { ["ticket"] = playerTicket, ["token"] = match.token, ["users"] = users, ["self"] = new JsonObject { ["presence"] = connection.Presence() } } });
            }
        }
        else if (envelope["match_join"] is JsonObject join)
        {
            Match match;
            // A player joins by matchmaker token or by match id. An unknown key throws
            // KeyNotFoundException.
            lock (matches) match = matches[(string)(join["token"] ?? join["match_id"])];
            lock (match)
            {
                match.players.Add(from);
                var presences = new JsonArray(match.players.Select(p => (JsonNode)p.Presence()).ToArray());
                from.Send(new JsonObject { ["cid"] = cid, ["match"] = new JsonObject { ["match_id"] = match.id, ["authoritative"] = true, ["size"] = match.players.Count, ["presences"] = presences, ["self"] = from.Presence() } });
                // Only the join that fills the match seats the players and starts it. Earlier
                // joiners get no match_data until then.
                if (match.players.Count < match.size) return;
                // Seats in join order; the first seat rolls as for pieces at home.
                var data = match.ludo.data;
                for (int i = 0; i < match.size; i++)
                {
                    data.match_players[i].player_id = match.players[i].account.userId;
                    data.match_players[i].player_name = match.players[i].account.username;
                    data.match_players[i].type = MatchData.PlayerType.active;
                }
                data.dice = match.ludo.RollDice(3);
                Broadcast(match);
            }
        }
        else if (envelope["match_data_send"] is JsonObject send)
        {
            Match match;
            lock (matches) match = matches[(string)send["match_id"]];
            var json = Encoding.UTF8.GetString(Convert.FromBase64String((string)send["data"]));
            lock (match)
            {
                // op_code arrives as a JSON string, as int64 does in protobuf JSON, so it is
                // parsed.
                if (long.Parse(send["op_code"].ToString()) == MultiplayerManager.MoveOpCode)
                {
                    match.ludo.Calcualte(JsonUtility.FromJson<MoveMessage>(json));
                }
                else
                {
                    // As LudoServer.ApplyCustomData does, without its send back through MultiplayerManager.
                    var data = JsonUtility.FromJson<MatchData>(json);
                    // Player ids stay those set at the start, whatever the sent data holds. The
                    // sent data needs four seats or this throws.
                    for (int i = 0; i < 4; i++)
                    {
                        data.match_players[i].player_id = match.ludo.data.match_players[i].player_id;
                    }
                    match.ludo.data = data;
                }
                Broadcast(match);
            }
        }
    }

    static void Broadcast(Match match)
    {
        // Every change sends the whole state to every player, the sender too, always under
        // MatchDataOpCode.
        var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonUtility.ToJson(match.ludo.data)));
        foreach (var player in match.players)
        {
            player.Send(new JsonObject { ["match_data"] = new JsonObject { ["match_id"] = match.id, ["op_code"] = MultiplayerManager.MatchDataOpCode.ToString(), ["data"] = data } });
        }
    }
}
