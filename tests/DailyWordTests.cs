/*
 * Drives the running player through the daily word feature. Each test launches, clicks through the
 * title and map, and then pops pieces with a tap chooser that favours groups beside letter pieces.
 * After every command it reads the returned screen text for banners and popups. Tap scans the live
 * board on each call, PlayUntil repeats taps until a wanted text appears, and Sprites parses a
 * screen dump for one menu's sprite names. State is shared through the DailyWordManager singleton
 * and Prefs: one test marks every letter collected before play, and another rewinds the stored
 * day.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 8: the word of the day as the player meets it: letters fed into a level and collected into
/// the banner, the reward once the word is complete, and the developer screen.
/// </summary>
public class DailyWordTests : BoardCase
{
    /// <summary>
    /// Layer index used for every board read in this class; Piece and Tap look only at cells on the
    /// Normal layer.
    /// </summary>
    const int Z = (int)GridLayers.Normal;
    /// <summary>
    /// Fetched on each access instead of held in a field, so each use after PlayerKit.Launch goes
    /// through GetInstance again.
    /// </summary>
    static DailyWordManager Words { get { return DailyWordManager.GetInstance(); } }

    static bool Piece(BoardState s, int x, int y)
    {
        // InBounds is checked first, and && stops there, so IsMasked and IsEmpty are not reached
        // for the out-of-range neighbour coordinates Tap passes at the board edges.
        return s.InBounds(new Int3(x, y)) && !s.IsMasked(x, y) && !s.IsEmpty(x, y, Z);
    }

    /// <summary>A tap on a group of two: next to a letter piece first, then of the wanted colour.</summary>
    static string Tap(Colors want)
    {
        BoardState s = Game.instance.board.state;
        // Returned when no cell scores above zero, so a board with no poppable pair just waits a
        // second.
        string best = "wait 1";
        int bestScore = 0;
        for (int y = 0; y < s.height; y++)
            for (int x = 0; x < s.width; x++)
            {
                if (!Piece(s, x, y) || !s.GetCell(x, y, Z).IsPoppable()) continue;
                int same = 0, letters = 0;
                foreach (var d in new[] { new Int3(1, 0), new Int3(-1, 0), new Int3(0, 1), new Int3(0, -1) })
                {
                    if (!Piece(s, x + d.x, y + d.y)) continue;
                    Cell n = s.GetCell(x + d.x, y + d.y, Z);
                    if (n.IsPoppable() && n.color == s.GetCell(x, y, Z).color) same++;
                    if (n.blockType == BlockType.Letter) letters++;
                }
                // Lone pieces score 0 and are never chosen. A letter neighbour (100) outweighs the
                // wanted colour (10), which outweighs the same-colour count. Example: a red cell
                // with one letter neighbour and two red neighbours scores 100 + 10 + 2 = 112,
                // while a red cell with three red neighbours and no letter scores 13.
                int score = same == 0 ? 0 : letters * 100 + (s.GetCell(x, y, Z).color == want ? 10 : 0) + same;
                // Strict > keeps the first cell found in the y-then-x scan when scores tie.
                if (score > bestScore) { bestScore = score; best = "tap " + x + " " + y; }
            }
        return best;
    }

    static bool LetterOnBoard()
    {
        return Kit.Count(Game.instance.board, c => c.blockType == BlockType.Letter) > 0;
    }

    /// <summary>Pops red groups (as level 1's tutorial asks) until the screen shows that text.</summary>
    static string PlayUntil(string text)
    {
        // Capped at 80 rounds; each round sends one tap, or a wait while commands are refused or
        // the game is over, followed by half a second.
        for (int i = 0; i < 80; i++)
        {
            string screen = PlayerKit.Run(Game.instance.receiveCommands && !Game.instance.isOver ? Tap(Colors.Red) : "wait 0.5", "wait 0.5");
            if (screen.Contains(text)) return screen;
            // Tutorial steps that wait for Continue are dismissed so they don't stall the taps.
            if (screen.Contains("[Tutorial_") && screen.Contains("<Button_Continue>")) PlayerKit.Run("click Button_Continue");
        }
        // Reached when the text never showed; the caller's assertion then fails against this last
        // screen.
        return PlayerKit.Run("wait 0.1");
    }

    /// <summary>The sprite names the screen lists inside that menu, in order.</summary>
    static string[] Sprites(string screen, string menu)
    {
        // Starts after the first line beginning with "[" plus the menu name and keeps the
        // following two-space-indented lines. It takes the token after ": sprite ", so a line like
        // "  A: sprite Full_X" yields "Full_X".
        return screen.Split('\n').SkipWhile(l => !l.StartsWith("[" + menu)).Skip(1).TakeWhile(l => l.StartsWith("  "))
            .Select(l => Regex.Match(l, @": sprite (\S+)")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
    }

    [Fact]
    public void ALevelFeedsALetterAndClearingItCollectsItIntoTheBanner()
    {
        PlayerKit.Launch();
        string word = Words.GetWord();
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_X", "wait 1");
        // Five presses of New Game open every level on the map, as FlowTests checks, so level 5
        // can be chosen.
        for (int i = 0; i < 5; i++) PlayerKit.Run("click Button_NewGame");
        PlayerKit.Run("click Buttons_Levels_Lv5", "wait 1", "click Button_Play", "wait 5");
        // Stays -1 until a letter piece is first seen, then holds the step count at that moment.
        int fedAfter = -1;
        string banner = null;
        // Up to 28 taps, each followed by up to twelve quarter-second waits (3 seconds) to see the
        // banner fill.
        for (int i = 0; i < 28 && banner == null; i++)
        {
            PlayerKit.Run(Tap(Colors.Red));
            for (int w = 0; w < 12 && banner == null; w++)
            {
                string screen = PlayerKit.Run("wait 0.25");
                if (fedAfter < 0 && LetterOnBoard()) fedAfter = Game.instance.board.state.goal.stepsMoved;
                if (screen.Contains("[Banner_Letters]") && screen.Contains("sprite Full_")) banner = screen;
            }
        }
        // The step at which the letter appeared must fall inside the server's configured range.
        Assert.InRange(fedAfter, ServerData.instance.minStepsForLetter, ServerData.instance.maxStepsForLetter);
        Assert.True(Words.IsLetterCollected(0));
        Assert.False(Words.IsLetterCollected(1));
        // The banner lists one sprite per letter of the word: the first collected (Full_ plus the
        // letter), the rest Empty_ plus their letter, in word order.
        Assert.Equal(word.Select((c, i) => (i == 0 ? "Full_" : "Empty_") + c), Sprites(banner, "Banner_Letters"));
    }

    [Fact]
    public void ACompleteWordPaysOnceAndTheNextDayStartsTheWordOver()
    {
        PlayerKit.Launch();
        // Every letter is marked collected before the level starts, so finishing a level completes
        // the word.
        for (int i = 0; i < Words.GetWord().Length; i++) Words.CollectedLetter(i);
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 5");
        // Gems are read before play so the payout can be measured as a difference.
        int gems = UserManager.instance.me.gems;
        Assert.Contains("[Panel_DailyFinish", PlayUntil("[Panel_DailyFinish"));
        // Two Continue clicks, with waits between, pass the finish panel and reach the win popup.
        string paid = PlayerKit.Run("wait 1", "click Button_Continue", "wait 6", "click Button_Continue", "wait 2");
        Assert.Contains("[Popup_WinLose]", paid);
        int reward = UserManager.instance.me.gems - gems;
        // The payout is accepted as any of the three listed amounts.
        Assert.Contains(reward, new[] { 10, 20, 30 });
        Assert.True(Words.IsRewardReceived());
        // A retried and won level must not pay again: the gem total stays at the first payout.
        PlayerKit.Run("click Button_Retry", "wait 5");
        Assert.Contains("[Popup_WinLose]", PlayUntil("[Popup_WinLose]"));
        Assert.Equal(gems + reward, UserManager.instance.me.gems);
        // A day later: the stored day is yesterday's, as after midnight.
        Prefs.SetInt("DailyWordDay", Prefs.GetInt("DailyWordDay") - 1);
        // After the day rewind, the developer screen shows no collected letters and the reward
        // flag is cleared.
        Assert.Contains("gui label: Lett : _____", PlayerKit.Run("open WordOfTheDayTest", "wait 0.5"));
        Assert.False(Words.IsRewardReceived());
    }

    [Fact]
    public void DeveloperScreenShowsTheWordAndCollectsALetterFromItsButton()
    {
        PlayerKit.Launch();
        string word = Words.GetWord();
        string screen = PlayerKit.Run("open WordOfTheDayTest", "wait 0.5");
        Assert.Contains("gui label: Word : " + word, screen);
        Assert.Contains("gui label: Lett : _____", screen);
        // The developer button's label carries the letter it collects, here the word's first.
        screen = PlayerKit.Run("gui Collect Letter " + word[0], "wait 0.1");
        Assert.True(Words.IsLetterCollected(0));
        // Only the first slot is filled; the remaining four stay as underscores.
        Assert.Contains("gui label: Lett : " + word[0] + "____", screen);
    }
}
