namespace BananaBotApp.Tests;

// Each test has its own members; ./start gives the member Admin the first admin id of src/Modules/Banana.cs.
public class BotTests(Chat chat) : IClassFixture<Chat>
{
    void Join(string name, ulong id, bool bot = false)
    {
        chat.Say($"join {name} {id}{(bot ? " bot" : "")}");
        Assert.Equal($"Welcome,<@{id}>", chat.Reply());
    }

    void Expect(string line, string reply)
    {
        chat.Say(line);
        Assert.Equal(reply, chat.Reply());
    }

    [Fact]
    public void JoiningMemberIsWelcomed() => Join("Wendy", 7001);

    [Fact]
    public void BananaGives100OncePerRound()
    {
        Join("Basil", 7002);
        Expect("Basil: !banana", "<@7002> you now have 100 bananas!");
        Expect("Basil: !banana", "Sorry <@7002>, but you have already got yo naners.");
        // A name that is part of a claimant's name has not claimed.
        Join("Bas", 7010);
        Expect("Bas: !banana", "<@7010> you now have 100 bananas!");
    }

    [Fact]
    public void ClearStartsNewRoundWhereBananaAdds140()
    {
        Join("Cyril", 7003);
        Expect("Cyril: !banana", "<@7003> you now have 100 bananas!");
        Expect("Admin: !clear", "All clear!");
        Expect("Cyril: !banana", "<@7003> you now have 240 bananas!");
    }

    [Fact]
    public void MyBananasShowsTheBalance()
    {
        Join("Milo", 7004);
        Expect("Milo: !mybananas", "<@7004> you have 0 bananas.");
        Expect("Milo: !banana", "<@7004> you now have 100 bananas!");
        Expect("Milo: !mybananas", "<@7004> you have 100 bananas.");
    }

    [Fact]
    public void AdminAddsAndRemoves()
    {
        Join("Olive", 7005);
        Expect("Olive: !banana", "<@7005> you now have 100 bananas!");
        Expect("Admin: !Add @Olive 50", "<@7005> now has 150 bananas.");
        Expect("Admin: !remove @Olive 20", "<@7005> now has 130 bananas.");
    }

    [Fact]
    public void AdminCommandsFromOthersChangeNothing()
    {
        Join("Quinn", 7006);
        Expect("Quinn: !banana", "<@7006> you now have 100 bananas!");
        // None of these three may post: the next Expect reads the next post, so any reply to them
        // would be compared against the !banana answer.
        chat.Say("Quinn: !Add @Quinn 50");
        chat.Say("Quinn: !remove @Quinn 20");
        chat.Say("Quinn: !clear");
        Expect("Quinn: !banana", "Sorry <@7006>, but you have already got yo naners.");
        Expect("Quinn: !mybananas", "<@7006> you have 100 bananas.");
    }

    [Fact]
    public void IgnoredMessagesGetNoReply()
    {
        Join("Tess", 7007);
        Join("Robo", 7008, bot: true);
        // The first post must be Tess's reward, so none of the three lines before it may post.
        // "Unknown command." must be among the log lines read before that post.
        chat.Say("Robo: !banana");
        chat.Say("Admin: !Add @Tess 50");
        chat.Say("Tess: !nosuchcommand");
        chat.Say("Tess: !banana");
        var log = new List<string>();
        Assert.Equal("<@7007> you now have 100 bananas!", chat.Reply(log));
        Assert.Contains("Unknown command.", log);
    }

    [Fact]
    public void CommandAfterMentionOfTheBotRuns()
    {
        Join("Xena", 7009);
        Expect("Xena: @BananaBot banana", "<@7009> you now have 100 bananas!");
    }
}
