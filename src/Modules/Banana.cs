using Discord;
using Discord.Commands;
using Discord.WebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace BananaBotApp.Modules
{
    public class Banana: ModuleBase<SocketCommandContext>
    {
        /// <summary>
        /// Each member's balance is a number in "&lt;name&gt;.txt" in the bananas folder. Returns
        /// null when the full path leaves that folder, for example with a name containing "..\",
        /// and callers then do nothing.
        /// </summary>
        private static string BananaPath(string user)
        {
            string folder = Path.GetFullPath(@"C:\Users\Pelrelor\Desktop\Bananas\");
            string path = Path.GetFullPath(Path.Combine(folder, user + ".txt"));
            return path.StartsWith(folder, StringComparison.OrdinalIgnoreCase) ? path : null;
        }

        [Command("clear")] //Command
        public async Task ClearList()
        {
            // Only these two account ids may run this; anyone else gets no reply.
            if(Context.User.Id == 144957995107745793 || Context.User.Id == 302519091506184192)
            {
                // Emptying Check.txt starts a new round so everyone can claim again; balances stay
                // as they are.
                File.WriteAllText(@"C:\Users\Pelrelor\Desktop\Bananas\Check.txt", ""); //Creates Text file
                await ReplyAsync("All clear!");
            }
        }

        [Command("mybananas")] //Command
        public async Task CheckBananas()
        {
            string user = Context.User.Username;
            string path = BananaPath(user);
            if (path == null) return;
            // A member who has never claimed has no file yet, and so no bananas.
            string contents = File.Exists(path) ? File.ReadAllText(path) : "0";
            await ReplyAsync($"{Context.User.Mention} you have {contents} bananas.");
        }
        

        [Command("Add")] 
        public async Task AddBananas(SocketGuildUser name, [Remainder] int amount)//Adds specified bananas when an admin calls the command
        {
            if(Context.User.Id == 144957995107745793 || Context.User.Id == 302519091506184192)
            {
                Console.WriteLine(name);

                // ToString gives "name#1234", or just "name" for a member without a discriminator;
                // dropping any '#' and four digits leaves "name", the same name !banana uses for the
                // file. Example: "Bob#0420" becomes "Bob".
                string original = name.ToString();
                int index = original.IndexOf("#");
                string username = index < 0 ? original : original.Remove(index, 5);
                string filePath = BananaPath(username);

                // Members who have never claimed have no file, so nothing is added and nothing is
                // replied.
                if (filePath != null && File.Exists(filePath))//Checks if the file at path exists
                {

              
                    int balance = Int32.Parse(File.ReadAllText(filePath));//Reads the contents of the file
                
                    balance = balance + amount;//Adds amount
                    File.WriteAllText(filePath, balance.ToString());//Resets the file
                    // Reads the file back so the reply shows the stored value.
                    string content = File.ReadAllText(filePath);

                    Console.WriteLine($"Contents of {username}.txt = {content}");

                    await ReplyAsync($"{name.Mention} now has {content} bananas.");
                }
            }
        }


        [Command("remove")]
        public async Task RemoveBananas(SocketGuildUser name, [Remainder] int amount)//Subtracts specified amount when an admin calls commad
        {
            if (Context.User.Id == 144957995107745793 || Context.User.Id == 302519091506184192)
            {
                Console.WriteLine(name);
                string original = name.ToString();
                int index = original.IndexOf("#");
                string username = index < 0 ? original : original.Remove(index, 5);
                string filePath = BananaPath(username);


                if (filePath != null && File.Exists(filePath))//Checks if the file at path exists
                {


                    int balance = Int32.Parse(File.ReadAllText(filePath));//Reads the contents of the file

                    balance = balance - amount; //Subtracts amount
                    File.WriteAllText(filePath, balance.ToString());//Resets the file
                    string content = File.ReadAllText(filePath);

                    Console.WriteLine($"Contents of {username}.txt = {content}");

                    await ReplyAsync($"{name.Mention} now has {content} bananas.");

                }

            }
        }

        public class WriteTextFile
        {
            public static void WriteText(int x, string path)
            {
                // Every claim after the first adds 140: a balance of 100 becomes 240.
                x += 140;
                string cont = x.ToString();
                File.WriteAllText(path, cont);
                Console.WriteLine(cont);
            }
        }

        [Command("banana")]
        public async Task BananaAsync()
        {
            string user = Context.User.Username;//Gets the user that uses the command
            string path = BananaPath(user);
            if (path == null) return;

            string Checkpath = @"C:\Users\Pelrelor\Desktop\Bananas\Check.txt";
           
            string original = File.ReadAllText(Checkpath);

            // Check.txt holds the names of everyone who has claimed this round, one a line; a
            // matching line means the member already claimed.
            if (original.Split('\n').Contains(user))//Compares if user is a line of the file
            {
                await ReplyAsync($"Sorry {Context.User.Mention}, but you have already got yo naners.");
            }
            else
            {
                // The name stays in the list until !clear empties it.
                original = original.Insert(0, user + "\n");//If not, writes the username in the file.
                File.WriteAllText(Checkpath, original);//Helps keep track of if user has used the command or not.
                // An existing file means the member claimed in an earlier round; otherwise this is
                // the first claim, which starts at 100.
                if (File.Exists(path))//Checks if user has used the command in the past, if so adds amount.
                {
                    WriteTextFile.WriteText(Int32.Parse(File.ReadAllText(path)), path);
                    string content = File.ReadAllText(path);

                    Console.WriteLine($"Contents of {user}.txt = {content}");
                    await ReplyAsync($"{Context.User.Mention} you now have {content} bananas!");
                }
                else //Creates the file and adds initial amount of bananas.
                {
                    // Create a file to write to.
                    using (FileStream fs = File.Create(path))
                    {
                        // GetBytes writes no byte-order mark, so the file holds only the digits
                        // that Int32.Parse reads later.
                        Byte[] text = new UTF8Encoding(true).GetBytes("100");
                        fs.Write(text, 0, text.Length);

                        await ReplyAsync($"{Context.User.Mention} you now have 100 bananas!");
                    }
                }
            }
        }
    }
}
