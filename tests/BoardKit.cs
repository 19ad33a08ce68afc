using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The board code keeps its game type, feeder and ids in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the test classes: puts back the game type and Game the kit sets, and leaves no scene
/// behind (the board tests take a feeder they find as theirs).
/// </summary>
public abstract class BoardCase : System.IDisposable
{
    public virtual void Dispose()
    {
        ServerData.gameType = GameType.PopSpinner;
        Game.instance = null;
        Engine.Reset();
    }
}

/// <summary>
/// Builds small levels for the board tests and drives them as the game does. Rows are given top
/// row first, one character a cell: '0'-'5' a piece of that colour, '*' a piece still to be
/// coloured, '.' an empty cell, '#' masked, 'x' a barrier, 'h'/'v'/'b' a blue striped piece or
/// bomb, 'S' a super candy, 'D' a duck. Every level goes through BoardStateSerializer.
/// </summary>
static class Kit
{
    static Game game;
    static int serial;

    public static BoardState Level(int colors, int steps, params string[] rows)
    {
        BoardState s = new BoardState();
        s.width = rows[0].Length;
        s.height = rows.Length;
        s.size = s.width * s.height * s.depth;
        s.colors = colors;
        s.feedElements = new LevelFeedElement[0];
        s.goal.stepsLimit = steps;
        s.goal.SetScores(1000, 2000, 3000);
        s.goal.goalElements = new GoalElement[3];
        s.goal.attempts = new int[0, 2];
        s.goal.feederSettings = new FeederSettings();
        for (int r = 0; r < rows.Length; r++)
        {
            for (int x = 0; x < s.width; x++)
            {
                int y = s.height - 1 - r;
                char c = rows[r][x];
                if (c >= '0' && c <= '5') Put(ref s, x, y, GridLayers.Normal, BlockType.Normal, (Colors)(c - '0'));
                else if (c == '*') Put(ref s, x, y, GridLayers.Normal, BlockType.Normal, Colors.RandomColor);
                else if (c == '#') Put(ref s, x, y, GridLayers.Masked, BlockType.Mask, Colors.Mask);
                else if (c == 'x') Put(ref s, x, y, GridLayers.Normal, BlockType.Barrier, Colors.Barrier);
                else if (c == 'h') Put(ref s, x, y, GridLayers.Normal, BlockType.HorizontalStriped, Colors.Blue);
                else if (c == 'v') Put(ref s, x, y, GridLayers.Normal, BlockType.VerticalStriped, Colors.Blue);
                else if (c == 'b') Put(ref s, x, y, GridLayers.Normal, BlockType.Bomb, Colors.Blue);
                else if (c == 'S') Put(ref s, x, y, GridLayers.Normal, BlockType.SuperCandy, Colors.SuperCandy);
                else if (c == 'D') Put(ref s, x, y, GridLayers.Normal, BlockType.Duck, Colors.Duck);
            }
        }
        return s;
    }

    public static void Put(ref BoardState s, int x, int y, GridLayers layer, BlockType type, Colors color, byte value = 0, byte connections = 0, bool flag = false)
    {
        Cell cell = new Cell(false);
        cell.id = CellIdGenerator.GetId();
        cell.blockType = type;
        cell.color = color;
        cell.value = value;
        cell.connections = connections;
        cell.flag = flag;
        s.SetCell(x, y, (int)layer, cell);
    }

    public static void Goal(ref BoardState s, BlockType type, Colors color, int count)
    {
        int i = s.goal.goalCount;
        s.goal.goalElements[i].blockType = type;
        s.goal.goalElements[i].color = color;
        s.goal.goalElements[i].toCollect = count;
    }

    /// <summary>Writes the level as a level file and reads it back.</summary>
    public static BoardState Reload(BoardState s)
    {
        MemoryStream stream = new MemoryStream();
        new BoardStateSerializer().Serialize(stream, s);
        return new BoardStateSerializer().Load(stream);
    }

    /// <summary>The board the game makes for the level: feeder seeded, game type set.</summary>
    public static Board Board(BoardState s, GameType type = GameType.Matching3)
    {
        ServerData.gameType = type;
        if (BoardFeeder.GetInstance() == null) new GameObject("Feeder").AddComponent<BoardFeeder>();
        BoardFeeder.GetInstance().CreateRandoms(7, 9);
        if (game == null)
        {
            // Only the level number is read (by the feed mode); an inactive Game never wakes.
            GameObject go = new GameObject("Game");
            go.SetActive(false);
            game = go.AddComponent<Game>();
        }
        Game.instance = game;
        return BoardFactory.CreateBoard(Reload(s));
    }

    public static Cell Piece(Board b, int x, int y)
    {
        return b.state.GetCell(x, y, (int)GridLayers.Normal);
    }

    public static int Index(Board b, int x, int y)
    {
        return b.state.CellIndex(x, y, (int)GridLayers.Normal);
    }

    public static bool Swap(Board b, int x1, int y1, int x2, int y2)
    {
        return b.Execute(BoardCommandFactory.GetInstance().CreateSwitch(Index(b, x1, y1), Index(b, x2, y2)));
    }

    /// <summary>Iterates as the game loop does until the board is still.</summary>
    public static void Settle(Board b)
    {
        int s = ++serial, n = 0;
        while (b.Iterate(s)) Assert.True(++n < 2000, "board never settles");
    }

    public static List<Option> Moves(Board b)
    {
        BoardCommandAnyMatches command = BoardCommandFactory.GetInstance().CreateAnyMatches();
        return b.Execute(command) ? command.options : null;
    }

    /// <summary>Unmasked cells with no piece.</summary>
    public static int Empties(Board b)
    {
        int n = 0;
        for (int x = 0; x < b.state.width; x++)
            for (int y = 0; y < b.state.height; y++)
                if (!b.state.IsMasked(x, y) && Piece(b, x, y).IsEmpty()) n++;
        return n;
    }

    public static int Count(Board b, System.Func<Cell, bool> test)
    {
        int n = 0;
        for (int x = 0; x < b.state.width; x++)
            for (int y = 0; y < b.state.height; y++)
                if (test(Piece(b, x, y))) n++;
        return n;
    }

    public static bool HasMatch(Board b)
    {
        for (int x = 0; x < b.state.width; x++)
            for (int y = 0; y < b.state.height; y++)
                if (!Piece(b, x, y).IsEmpty() && b.state.GetMatch(Index(b, x, y)).Count >= BoardSettings.MATCH_COUNT) return true;
        return false;
    }
}
