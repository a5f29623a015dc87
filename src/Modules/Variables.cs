/*
 * Holds one public static integer, starting at 10, shared by all code.
 */
using Discord.Commands;
using Discord.WebSocket;

namespace BananaBotApp.Modules
{
    public class Variables
    {
        public static int bananaStock = 10;
    }
}
