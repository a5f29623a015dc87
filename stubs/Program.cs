// A plain stand-in for Discord's server: not Discord, only the REST calls and gateway events that the bot's
// Discord.Net 3.20.1 needs, for one guild with one text channel, its members and the bot user. It listens on
// 127.0.0.1 only. Usage: DiscordStandIn [port, default 5099] [typed line ...]
// Typed lines, from the arguments first and then from standard input, are the chat of the guild's members:
//   Name: text             Name posts text in #general; @Name in it mentions that member, @BananaBot the bot.
//                          A member who has not joined is taken to be in the guild already.
//   join Name [id] [bot]   Name joins the guild, with a fixed account id if given, as a bot if "bot" is given.
// Each message that the bot posts is printed as "#channel BananaBot: text".
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

int port = args.Length > 0 ? int.Parse(args[0]) : 5099;
string gatewayUrl = $"ws://127.0.0.1:{port}/gateway";
const string GuildId = "10", ChannelId = "11", ChannelName = "general";
ulong nextId = 100, sequence = 0;
int intents = 0;
var members = new Dictionary<string, Member>();
var bot = members["BananaBot"] = new Member("BananaBot", 12, true);
WebSocket? gateway = null;
var sendGate = new SemaphoreSlim(1);

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{port}");
app.UseWebSockets();

app.MapGet("/api/v10/gateway/bot", () => new
{
    url = gatewayUrl, shards = 1,
    session_start_limit = new { total = 1000, remaining = 1000, reset_after = 0, max_concurrency = 1 }
});

app.MapPost("/api/v10/channels/{id}/messages", async (string id, HttpRequest request) =>
{
    var body = await JsonNode.ParseAsync(request.Body);
    string content = (string?)body?["content"] ?? "";
    Console.WriteLine($"#{(id == ChannelId ? ChannelName : id)} {bot.Name}: {content}");
    return Message(bot, id, content, new List<Member>());
});

app.Map("/gateway", async context =>
{
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    gateway = socket;
    await Send(new { op = 10, d = new { heartbeat_interval = 41250 } });
    var buffer = new byte[1 << 16];
    while (socket.State == WebSocketState.Open)
    {
        int length = 0;
        ValueWebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer.AsMemory(length), app.Lifetime.ApplicationStopping);
            length += result.Count;
        } while (!result.EndOfMessage);
        if (result.MessageType == WebSocketMessageType.Close) break;
        var payload = JsonNode.Parse(buffer.AsSpan(0, length))!;
        switch ((int?)payload["op"])
        {
            case 1:
                await Send(new { op = 11 });
                break;
            case 2:
                intents = (int?)payload["d"]?["intents"] ?? 0;
                await Dispatch("READY", new
                {
                    v = 10, user = bot.User, session_id = "stand-in", resume_gateway_url = gatewayUrl,
                    guilds = new[] { new { id = GuildId, unavailable = true } }, private_channels = Array.Empty<object>()
                });
                List<Member> all;
                lock (members) all = members.Values.ToList();
                await Dispatch("GUILD_CREATE", new
                {
                    id = GuildId, name = "Bananas", owner_id = "1", unavailable = false, member_count = all.Count,
                    roles = new[] { new { id = GuildId, name = "@everyone", permissions = "68608", position = 0 } },
                    channels = new[] { new { id = ChannelId, type = 0, name = ChannelName, position = 0 } },
                    members = all.Select(m => m.GuildMember), threads = Array.Empty<object>(),
                    presences = Array.Empty<object>(), voice_states = Array.Empty<object>(),
                    guild_scheduled_events = Array.Empty<object>()
                });
                break;
            default:
                Console.Error.WriteLine($"gateway op not served: {payload.ToJsonString()}");
                break;
        }
    }
    gateway = null;
});

app.MapFallback((HttpContext context) =>
{
    Console.Error.WriteLine($"not served: {context.Request.Method} {context.Request.Path}");
    return Results.NotFound();
});

// The chat is read beside the server, so that heartbeats never wait on it, and Ctrl-C stops the server.
_ = Task.Run(Chat);
await app.RunAsync();

async Task Chat()
{
    foreach (string line in args.Skip(1).Concat(ReadLines()))
    {
        var join = Regex.Match(line, @"^join (\S+)(?: (\d+))?( bot)?$");
        var post = Regex.Match(line, @"^([^:\s]+): ?(.*)$");
        if (join.Success)
        {
            var member = Add(join.Groups[1].Value, join.Groups[2].Success ? ulong.Parse(join.Groups[2].Value) : 0, join.Groups[3].Success);
            if ((intents & (1 << 1)) != 0)
                await Dispatch("GUILD_MEMBER_ADD", new { guild_id = GuildId, user = member.User, roles = Array.Empty<string>(), joined_at = DateTimeOffset.UtcNow });
        }
        else if (post.Success)
        {
            Member author;
            lock (members) author = members.GetValueOrDefault(post.Groups[1].Value) ?? Add(post.Groups[1].Value, 0, false);
            var mentions = new List<Member>();
            string text = Regex.Replace(post.Groups[2].Value, @"@(\w+)", mention =>
            {
                Member? mentioned;
                lock (members) mentioned = members.GetValueOrDefault(mention.Groups[1].Value);
                if (mentioned == null) return mention.Value;
                mentions.Add(mentioned);
                return $"<@{mentioned.Id}>";
            });
            // Like Discord, the text reaches a bot without the MessageContent intent only when it mentions that bot.
            bool readable = (intents & (1 << 15)) != 0 || mentions.Contains(bot);
            await Dispatch("MESSAGE_CREATE", Message(author, ChannelId, readable ? text : "", mentions));
        }
        else Console.Error.WriteLine("type \"Name: text\" or \"join Name [id] [bot]\"");
    }
}

Member Add(string name, ulong id, bool isBot)
{
    lock (members) return members[name] = new Member(name, id != 0 ? id : Interlocked.Increment(ref nextId), isBot);
}

object Message(Member author, string channelId, string content, List<Member> mentions) => new
{
    id = Interlocked.Increment(ref nextId).ToString(), channel_id = channelId, guild_id = GuildId,
    author = author.User, member = author.GuildMember, content, timestamp = DateTimeOffset.UtcNow, type = 0,
    mentions = mentions.Select(m => m.User), mention_roles = Array.Empty<string>(), tts = false, mention_everyone = false
};

async Task Send(object payload)
{
    await sendGate.WaitAsync();
    try
    {
        if (payload is JsonObject dispatch) dispatch["s"] = ++sequence;
        if (gateway?.State == WebSocketState.Open)
            await gateway.SendAsync(JsonSerializer.SerializeToUtf8Bytes(payload), WebSocketMessageType.Text, true, default);
    }
    finally { sendGate.Release(); }
}

Task Dispatch(string type, object data) =>
    Send(new JsonObject { ["op"] = 0, ["t"] = type, ["d"] = JsonSerializer.SerializeToNode(data) });

static IEnumerable<string> ReadLines()
{
    while (Console.ReadLine() is { } line) yield return line;
}

record Member(string Name, ulong Id, bool Bot)
{
    // Like Discord now, members have the discriminator "0" and only bots a four-digit one.
    public object User => new { id = Id.ToString(), username = Name, discriminator = Bot ? (Id % 9000 + 1000).ToString() : "0", bot = Bot };
    public object GuildMember => new { user = User, roles = Array.Empty<string>(), joined_at = DateTimeOffset.UtcNow, deaf = false, mute = false };
}
