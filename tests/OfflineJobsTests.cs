/*
 * Drives the game's menus and offline match through Host, started against a loopback port where
 * these tests start no server. StartOffline sets the seat toggles and clicks the match button. The
 * tests then read the Screen() text or LudoClient.instance, with Unity Random seeded so the dice
 * are fixed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Host;

public class OfflineJobsTests
{
    /// <summary>
    /// seats[i] picks which toggle is on for seat i; the asserted types show that 0 gives an empty
    /// seat, 1 an active player and 2 a robot.
    /// </summary>
    static void StartOffline(params int[] seats)
    {
        var m = Host.menu;
        m.offlineMatch.gameObject.SetActive(true);
        Host.Run(0);
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 3; j++) m.seats[i, j].isOn = seats[i] == j;
        m.matchButton.onClick.Invoke();
        Host.Run(0);
    }

    [Fact]
    public void OfflineSetupLoadsTheGameSceneOrShowsThePopupAndExitRestarts()
    {
        Host.Start("127.0.0.1:1");
        StartOffline(1, 0, 0, 0);
        Assert.Contains("تنظیمات انتخابی شما نامعتبر است.", Screen());
        Assert.True(LudoClient.instance == null);

        var manager = MultiplayerManager.Instance;
        Host.menu.exitButton.onClick.Invoke();
        Assert.NotSame(manager, MultiplayerManager.Instance);
        Assert.False(Host.menu.offlineMatch.gameObject.activeSelf);

        StartOffline(1, 2, 0, 0);
        Assert.Equal(new[] { MatchData.PlayerType.active, MatchData.PlayerType.robot, MatchData.PlayerType.empty_user, MatchData.PlayerType.empty_user },
            LudoClient.instance.data.match_players.Select(p => p.type));
    }

    [Fact]
    public void TheRobotPlaysItsTurnAndTheWinSendsTheAnalyticsEvent()
    {
        Host.Start("127.0.0.1:1");
        UnityEngine.Random.InitState(1);
        StartOffline(1, 2, 0, 0);
        var client = LudoClient.instance;
        // Seed 1 rolls 2, 1 and 3, and with every piece at home none can move, so the three
        // selections pass the turn to the robot in seat 1; one Host.Run(0) lets it play back to
        // seat 0.
        Assert.Equal(new[] { 2, 1, 3 }, client.data.dice);
        for (int i = 0; i < 3; i++) client.SelectDice(i);
        Assert.Equal(1, client.data.turn);
        Host.Run(0);
        Assert.Equal(0, client.data.turn);

        var log = new StringWriter();
        Console.SetError(log);
        // Writing client.server.data directly puts three pieces on 41 to 43 and one on 40, so a
        // single 4 for piece 3 makes seat 0 the winner.
        client.server.data.match_players[0].pieces = new[] { 41, 42, 43, 40 };
        client.server.data.dice = new() { 4 };
        client.SelectDice(0);
        client.SelectPiece(3);
        Assert.Equal(0, client.data.winnerIndex);
        Assert.Contains("GameAnalytics progression Complete Match:ofline:robotCount1", log.ToString());
    }

    [Fact]
    public void ThePasswordOpensTheCustomDataPanelWhoseButtonAppliesTheData()
    {
        Host.Start("127.0.0.1:1");
        StartOffline(1, 1, 0, 0);
        var game = Host.game;
        game.password.text = "wrong";
        game.customData.Click();
        Assert.DoesNotContain("near_win", Screen());
        game.password.text = "PASSWORD_PLACEHOLDER";
        game.customData.Click();
        Assert.Contains("near_win", Screen());

        UnityEngine.Object.FindObjectsOfType<CustomDataButton>().Single().Click();
        Assert.Equal(new[] { 41, 42, 43, 40 }, LudoClient.instance.server.data.match_players[0].pieces);
        Assert.Equal(new[] { 41, 42, 43, 40 }, LudoClient.instance.data.match_players[0].pieces);
    }

    [Fact]
    public void TheDoorClosesThenRunsWhatComesNext()
    {
        Host.Start("127.0.0.1:1");
        // With transationTime at 0.5, done is still false after 0.1 and must turn true within the
        // 2 given to Host.Run.
        var door = Host.menu.door.Set("transationTime", 0.5f);
        bool done = false;
        door.CloseDoor(() => done = true);
        Assert.Contains("درب بسته است", Screen());
        Host.Run(0.1);
        Assert.False(done);
        Assert.True(Host.Run(2, () => done));
    }

    [Fact]
    public void TheFpsCounterAndErrorsShowOnTheScreen()
    {
        Host.Start("127.0.0.1:1");
        Host.Run(0);
        // FindObjectOfType returns the first Text it finds, which must be the FPS counter here for
        // the pattern to match.
        Assert.Matches("^[0-9]+FPS$", UnityEngine.Object.FindObjectOfType<UnityEngine.UI.Text>().text);

        ErrorHandler.Instance.ShowError(new ServerException(ServerException.ErrorCode.Login, "خطای آزمایشی"));
        Assert.Contains("خطای آزمایشی", Screen());
        Host.menu.popUpFirstButton.onClick.Invoke();
        Assert.DoesNotContain("خطای آزمایشی", Screen());
    }
}
