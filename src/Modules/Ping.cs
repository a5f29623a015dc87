/*
 * Command module that holds a random-number generator but defines no commands.
 */
using System;
using Discord.Commands;

namespace BananaBotApp.Modules
{
    public class Ping : ModuleBase<SocketCommandContext>
    {
        Random rnd = new Random();
    }
}
