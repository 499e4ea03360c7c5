// The host's console: one typed command a button or field, then what the screen shows.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    const string Help = "login ID | clear | server N | leaderboard | global | news | offline [A B C D] (each seat: 0 empty, 1 person, 2 robot) | online 2|4 | dice N | piece N | panel PASSWORD | custom N | ok | exit | quit | help | (empty: look again)";

    public static void Main(string[] args)
    {
        var address = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("NAKAMA_ADDRESS") ?? "127.0.0.1:7350";
        var second = args.Skip(1).FirstOrDefault() ?? address.Split(':')[0] + ":" + (int.Parse(address.Split(':')[1]) + 1);
        Host.Start(address, second);
        Console.WriteLine(Help);
        Show();
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (words.Length > 0) Press(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            Host.Run(1);
            Show();
        }
    }

    static void Press(string[] words)
    {
        var m = Host.menu;
        int Number(int i) => int.Parse(words[i]);
        switch (words[0])
        {
            case "login": m.loginField.text = words.Length > 1 ? words[1] : ""; m.connect.Connect(); break;
            case "clear": m.connect.ClearPlayerPrefs(); break;
            case "server": m.serverChoice.ApplyNewConnection(Number(1)); break;
            case "leaderboard": Open(m.leaderboard.gameObject); break;
            case "global": m.globalTab.onClick.Invoke(); break;
            case "news": Open(m.news.gameObject); break;
            case "offline":
                Open(m.offlineMatch.gameObject);
                Host.Run(0);
                if (words.Length == 1) break;
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 3; j++) m.seats[i, j].isOn = Number(i + 1) == j;
                m.matchButton.onClick.Invoke();
                break;
            case "online": m.multiplayer.FindMatch(Number(1) == 4 ? MultiplayerManager.MatchType.fourPlayer : MultiplayerManager.MatchType.twoPlayer); break;
            case "dice": LudoClient.instance.SelectDice(Number(1)); break;
            case "piece": LudoClient.instance.SelectPiece(Number(1)); break;
            case "panel": Host.game.password.text = words.Length > 1 ? words[1] : ""; Host.game.customData.Click(); break;
            case "custom": UnityEngine.Object.FindObjectsOfType<CustomDataButton>()[Number(1)].Click(); break;
            case "ok": m.popUpFirstButton.onClick.Invoke(); break;
            case "exit":
                if (!m.exitButton.gameObject.activeInHierarchy) throw new InvalidOperationException("no exit button on the screen");
                m.exitButton.onClick.Invoke();
                break;
            default: Console.WriteLine(Help); break;
        }
    }

    /// <summary>Opens a menu panel as its menu button would, closing the others.</summary>
    static void Open(GameObject panel)
    {
        foreach (var other in new[] { Host.menu.offlineMatch.gameObject, Host.menu.leaderboard.gameObject, Host.menu.news.gameObject }) other.SetActive(false);
        panel.SetActive(true);
    }

    static void Show()
    {
        Console.WriteLine("----- screen -----");
        Console.WriteLine(Host.Screen());
        var client = LudoClient.instance;
        if (client != null && client.data != null)
        {
            var data = client.data;
            for (int i = 0; i < 4; i++)
                Console.WriteLine($"seat {i} {data.match_players[i].type} {data.match_players[i].player_name}: pieces {string.Join(" ", data.match_players[i].pieces)}");
            Console.WriteLine($"dice {string.Join(" ", data.dice)} (chosen {data.diceIndex}), turn {data.turn}, state {data.match_state}, winner {data.winnerIndex}" + (client.myTurn ? ", your turn" : ""));
        }
    }
}
