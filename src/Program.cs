using Discord;
using Discord.Commands;
using Discord.Rest;
using Discord.WebSocket;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using System.Reflection;

namespace BananaBotApp
{
    class Program
    {
        //Global variables
        private DiscordSocketClient _client;
        private CommandService _commands;
        private IServiceProvider _services;

        static void Main(string[] args)
        =>  new Program().RunBotAsync().GetAwaiter().GetResult();

        public async Task RunBotAsync()
        {
            _client = new DiscordSocketClient(new DiscordSocketConfig
            {
                // DISCORD_API_URL, when set, points the bot at another server, such as the stand-in in stubs/.
                RestClientProvider = url =>
                    Discord.Net.Rest.DefaultRestClientProvider.Create()(Environment.GetEnvironmentVariable("DISCORD_API_URL") ?? url),
                // The commands read message text, and AnnounceUserJoined needs member events.
                GatewayIntents = GatewayIntents.AllUnprivileged | GatewayIntents.MessageContent | GatewayIntents.GuildMembers,
                // Keeps Unicode direction marks out of ToString(), which Banana.cs turns into file names.
                FormatUsersInBidirectionalUnicode = false
            });
            _commands = new CommandService();
            // Registering the same client and command service instances lets modules built through
            // _services receive them.
            _services = new ServiceCollection()
                .AddSingleton(_client)
                .AddSingleton(_commands)
                .BuildServiceProvider();

            //Bot Token
            string botToken = "YOUR_BOT_TOKEN";

            _client.Log += Log;
            _client.UserJoined += AnnounceUserJoined;
            await RegisterCommandsAsync();

            await _client.LoginAsync(Discord.TokenType.Bot, botToken);//Token Type
            await _client.StartAsync();//Start bot

            // Waits forever; if this returned, Main would finish and the process would exit,
            // taking the bot offline.
            await Task.Delay(-1);//To keep the bot from turning off
        }



        //List or private functions & methods.
        private async Task AnnounceUserJoined(SocketGuildUser user)
        {

            await user.Guild.DefaultChannel.SendMessageAsync($"Welcome,{user.Mention}");

        }
        private Task Log(LogMessage arg)
        {
            Console.WriteLine(arg);
            return Task.CompletedTask;
        }



        public async Task RegisterCommandsAsync()
        {
            _client.MessageReceived += HandleCommandAsync;
            // Picks up every public ModuleBase class in this program, such as Banana, as command
            // handlers.
            await _commands.AddModulesAsync(System.Reflection.Assembly.GetEntryAssembly(), _services);//Adds commands in specific class assemblies

        }

        private async Task HandleCommandAsync(SocketMessage arg)
        {
            var message = arg as SocketUserMessage;
            // Ignores system messages and messages from bots, so the bot never answers itself or
            // another bot.
            if (message == null || message.Author.IsBot) return;

            int argpos = 0;
            // argpos ends just past the prefix: for "!mybananas" it is 1, so parsing starts at
            // "mybananas".
            if (message.HasStringPrefix("!", ref argpos) || message.HasMentionPrefix(_client.CurrentUser, ref argpos))
            {
                SocketCommandContext context = new SocketCommandContext(_client, message);

                IResult result = await _commands.ExecuteAsync(context, argpos, _services);
                // Failures include unknown commands; they are only logged, and nothing is sent to
                // the channel.
                if (!result.IsSuccess)//Check for success of command
                {
                    Console.WriteLine(result.ErrorReason);
                }
            }
        }
    }
}
