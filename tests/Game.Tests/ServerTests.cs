/*
 * Runs the editor and game scenes against Play.server, reading what arrives through Play.Events,
 * server.events and the raw request log Play.requests. RoomAnalytics.API_SUCCESS is static, so
 * tests wait on it or on the events they expect rather than reading it at once. The publish test
 * restarts the server in a finally block, so a failing assert does not leave it stopped for later
 * tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Publishing, analytics events and quitting, against the server stand-in.</summary>
public class ServerTests
{
    [Fact]
    public void PublishSendsTheLevelOrSaysItCouldNotWhenTheServerIsDown()
    {
        Play.Start(Scenes.EDITOR);
        Scenes.texts.levelName.text = "Down, then up";
        Play.Until(() => RoomAnalytics.API_SUCCESS);
        Play.server.Stop();
        try
        {
            Play.Pick("Publish");
            // While the request is pending, the first alert option is disabled and PlaceTile
            // leaves the menu open, so the alert cannot be dismissed before the reply.
            Assert.True(Scenes.serialization.alertMenu.options[0].disabled);
            Assert.Equal("Publishing, please wait...", Scenes.texts.alertMessage.text);
            Play.Press("PlaceTile");
            Assert.True(MenuManager.getMenuOpen);
            // The wait is capped at one second; with the server stopped, the request must end in
            // the failure message within it.
            Play.Until(() => !Scenes.serialization.alertMenu.options[0].disabled, 1f);
            Assert.Equal("The level could not be published right now.", Scenes.texts.alertMessage.text);
        }
        finally
        {
            Play.server.Start();
        }
        // Closes the failure alert before publishing again.
        Play.Press("PlaceTile");
        Play.Pick("Publish");
        Play.Until(() => !Scenes.serialization.alertMenu.options[0].disabled);
        Assert.Equal("The level has been published.", Scenes.texts.alertMessage.text);
        // Stored data longer than 400 characters shows that a serialized level was sent, not an
        // empty one.
        Assert.Contains(Play.server.levels, l => l.title == "Down, then up" && l.data.Length > 400);
    }

    [Fact]
    public void GameSendsStartRoomAndDeathEventsWithTheSession()
    {
        Play.Start(Scenes.GAME, Play.Room("@o"));
        // Counts are taken before the presses, so the wait below looks only for new room and death
        // events.
        int rooms = Play.Events("room").Length, deaths = Play.Events("death").Length;
        Play.Until(() => Play.Events("start").Any(e => e["level"] == "main_game"));
        Assert.Equal("v1.0", Play.Events("start").Last()["version"]);
        Play.Press("Right");
        Play.Press("Down");
        Play.Press("Up");
        Play.Press("Down");
        Play.Until(() => Play.Events("death").Length > deaths && Play.Events("room").Length > rooms);
        var death = Play.Events("death").Last();
        Assert.Equal("BOMB", death["type"]);
        // The session id must be exactly 20 characters and the reported time at least 2.
        Assert.Equal(20, death["session"].Length);
        Assert.True(int.Parse(death["time"]) >= 2);
        // The world holds one room, so the last room event reports x as "0".
        Assert.Equal("0", Play.Events("room").Last()["x"]);
    }

    [Fact]
    public void EditorSendsItsEventsAndQuitSendsCloseThenEndsTheGame()
    {
        Play.Start(Scenes.EDITOR);
        int before = Play.server.events.Count;
        foreach (string option in new[] { "Save", "Load", "Test", "Edit" })
        {
            Play.Pick(option);
            // Some options leave a menu open; PlaceTile closes it so the next Pick reaches the
            // editor menu.
            if (MenuManager.getMenuOpen) { Play.Press("PlaceTile"); }
        }
        Play.Pick("Quit");
        Play.Until(() => Application.quitRequested);
        string[] names = Play.server.events.Skip(before).Select(e => e["event"]).ToArray();
        // Start events are dropped and the rest sorted, so arrival order does not matter: one
        // event for each of the four options plus close.
        Assert.Equal(new[] { "close", "edit", "load", "save", "test" }, names.Where(n => n != "start").Order());
        Assert.DoesNotContain(Play.Events("room"), e => e["session"] == RoomAnalytics.uuid);
    }

    [Fact]
    public void AReplyOtherThanOkayIsRetriedThenReportedAsFailure()
    {
        Play.Start(Scenes.EDITOR);
        // API_SUCCESS is shared, so the scene's start event is let finish first.
        Play.Until(() => RoomAnalytics.API_SUCCESS);
        WWWForm form = new WWWForm();
        form.AddField("vote_level", "no such level");
        form.AddField("vote_type", "up");
        bool done = false;
        System.Collections.IEnumerator Send()
        {
            yield return Scenes.analytics.API_SendMessage(form);
            done = true;
        }
        Scenes.analytics.StartCoroutine(Send());
        // Counts lines in the request log that begin with the URL-encoded vote fields, one per
        // attempt sent.
        int Tries() => Play.requests.ToString().Split('\n').Count(l => l.StartsWith("vote_level=no+such+level"));
        // The server does not know the level, so the reply is not okay; the sender retries to
        // exactly 10 attempts, then sets API_SUCCESS false and lets Send finish.
        Play.Until(() => Tries() == 10, 0.5f);
        Play.Until(() => done, 0.5f);
        Assert.False(RoomAnalytics.API_SUCCESS);
        Assert.Equal(10, Tries());
    }
}
