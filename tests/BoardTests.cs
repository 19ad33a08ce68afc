/*
 * Each test builds a level with Kit, gets the Board for its game type from BoardFactory, and
 * drives it with commands or a reshuffler. Kit.Settle runs the board until it is still where
 * needed, and the checks look at piece ids, empty cells, goals or score. Cells are named (x, y),
 * with y 0 the last row string. Tests that count what a special clears set stopFeed, so the
 * cleared cells stay empty.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The board's jobs, each through the classes the game joins for it.</summary>
public class BoardTests : BoardCase
{
    // A swap of (3,1) and (3,0) lines up three blue pieces on row 1.
    static readonly string[] Three = { "12121", "21212", "30043", "43201" };

    [Fact]
    public void LevelFileBecomesAFilledBoardWithAMove()
    {
        Board b = Kit.Board(Kit.Level(5, 20, "******", "******", "******", "******", "******", "******"));
        // Six rows of '*' leave every colour to Initialize, seeded with 42. All 36 cells must end
        // filled with colours below 5, the level's colour count, with no match standing and at
        // least one move.
        b.Initialize(42);
        Assert.Equal(0, Kit.Empties(b));
        Assert.Equal(36, Kit.Count(b, c => (int)c.color < 5));
        Assert.False(Kit.HasMatch(b));
        Assert.NotNull(Kit.Moves(b));
    }

    [Fact]
    public void SwapLiningUpThreeClearsDropsFeedsAndCountsOneMove()
    {
        BoardState s = Kit.Level(5, 20, Three);
        Kit.Goal(ref s, BlockType.Normal, Colors.Blue, 3);
        Board b = Kit.Board(s);
        // In Three the cleared cells are row y 1 from x 1 to 3, so the piece at (2,2) must fall
        // one cell to (2,1) and keep its id.
        ushort above = Kit.Piece(b, 2, 2).id;
        Assert.True(Kit.Swap(b, 3, 1, 3, 0));
        Kit.Settle(b);
        Assert.Equal(above, Kit.Piece(b, 2, 1).id);
        Assert.Equal(0, Kit.Empties(b));
        Assert.False(Kit.HasMatch(b));
        // The one swap counts as one step, and its three cleared pieces meet the goal of 3 Blue.
        Assert.Equal(1, b.state.goal.stepsMoved);
        Assert.True(b.state.goal.goalElements[0].completed);
        Assert.True(b.state.goal.score > 0);
    }

    [Fact]
    public void RefusedSwapsChangeNoPiece()
    {
        BoardState s = Kit.Level(5, 20, "x2121", "21212", "30043", "43201");
        Kit.Put(ref s, 3, 1, GridLayers.Cages, BlockType.Cage, Colors.Cage);
        Kit.Put(ref s, 1, 1, GridLayers.Masked, BlockType.BarrierLines, Colors.Empty, 4);
        Kit.Put(ref s, 4, 1, GridLayers.Normal, BlockType.Normal, Colors.Green, 0, 2);
        Board b = Kit.Board(s);
        // These swaps try, in turn, the caged piece at (3,1), which would otherwise line up three
        // as in Three; the cell under BarrierLines at (1,1); the Green piece with connections 2 at
        // (4,1); and the barrier at (0,3).
        int[][] swaps = { new[] { 3, 1, 3, 0 }, new[] { 1, 1, 1, 0 }, new[] { 4, 1, 4, 0 }, new[] { 0, 3, 1, 3 } };
        foreach (int[] w in swaps)
        {
            ushort a = Kit.Piece(b, w[0], w[1]).id, o = Kit.Piece(b, w[2], w[3]).id;
            // A refused swap returns false, and both pieces keep their ids.
            Assert.False(Kit.Swap(b, w[0], w[1], w[2], w[3]));
            Assert.Equal(a, Kit.Piece(b, w[0], w[1]).id);
            Assert.Equal(o, Kit.Piece(b, w[2], w[3]).id);
        }
    }

    [Theory]
    [InlineData(BlockType.VerticalStriped, "121212", "212121", "003043", "430434")]
    [InlineData(BlockType.Bomb, "12021", "21012", "00312", "34043")]
    [InlineData(BlockType.SuperCandy, "121212", "212121", "003004", "340434")]
    public void FourInARowLShapeAndFiveMakeTheirSpecial(BlockType made, params string[] rows)
    {
        // The swap brings colour 0 to (2,1). With the first rows this makes four in row y 1 (x 0
        // to 3); with the second, an L of column x 2 and row y 1; with the third, five in row y 1.
        Board b = Kit.Board(Kit.Level(5, 20, rows));
        Assert.True(Kit.Swap(b, 2, 1, 2, 0));
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateMatch()));
        // Right after the match, the special is found on the Cages layer at (2,1); once the board
        // settles, it is the piece there.
        Assert.Equal(made, b.state.GetCell(2, 1, (int)GridLayers.Cages).blockType);
        Kit.Settle(b);
        Assert.Equal(made, Kit.Piece(b, 2, 1).blockType);
    }

    // A blue special at (1,1) is matched with two blue pieces; nothing is fed, so what it clears
    // stays empty: a vertical stripe its column and the two pieces (7), a bomb 3x3 (9).
    [Theory]
    [InlineData("0v312", 7)]
    [InlineData("0b312", 9)]
    public void MatchedSpecialGoesOff(string row1, int cleared)
    {
        Board b = Kit.Board(Kit.Level(5, 20, "12121", "21212", "12121", row1, "34043"));
        b.state.stopFeed = true;
        // (2,0) holds colour 0, so the swap makes row y 1 read 0, special, 0.
        Assert.True(Kit.Swap(b, 2, 1, 2, 0));
        Kit.Settle(b);
        Assert.Equal(cleared, Kit.Empties(b));
    }

    [Fact]
    public void TwoStripesSwappedMixAndClearRowAndColumn()
    {
        Board b = Kit.Board(Kit.Level(5, 20, "12121", "21212", "12121", "3hv43", "34343"));
        b.state.stopFeed = true;
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateMix(Kit.Index(b, 1, 1), Kit.Index(b, 2, 1))));
        Kit.Settle(b);
        // The stripes at (1,1) and (2,1) clear a full row and a full column of this 5 by 5 board:
        // 5 + 5 - 1 shared cell = 9 empty cells.
        Assert.Equal(9, Kit.Empties(b));
    }

    [Fact]
    public void SuperCandySwappedWithAPieceClearsItsColour()
    {
        Board b = Kit.Board(Kit.Level(5, 20, "12121", "21312", "13121", "3S343", "34343"));
        b.state.stopFeed = true;
        // The super candy at (1,1) is mixed with the piece at (2,1); afterwards no Purple piece
        // and no super candy may be left.
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateMix(Kit.Index(b, 1, 1), Kit.Index(b, 2, 1))));
        Kit.Settle(b);
        Assert.Equal(0, Kit.Count(b, c => !c.IsEmpty() && c.color == Colors.Purple));
        Assert.Equal(0, Kit.Count(b, c => c.blockType == BlockType.SuperCandy));
    }

    [Fact]
    public void GoalsCountColoursJelliesAndDucksAndTheLevelIsWon()
    {
        // The level has five steps. The duck at (1,2) sits above its exit at (1,1), and a jelly
        // lies under (2,1), so clearing row y 1 from x 1 to 3 meets all three goals in one swap.
        BoardState s = Kit.Level(5, 5, "12121", "2D212", "30043", "43201");
        Kit.Put(ref s, 2, 1, GridLayers.Jelly, BlockType.Jelly, Colors.Jelly, 1);
        Kit.Put(ref s, 1, 1, GridLayers.Masked, BlockType.DuckExit, Colors.DuckExit);
        Kit.Goal(ref s, BlockType.Normal, Colors.Blue, 3);
        Kit.Goal(ref s, BlockType.Jelly, Colors.Jelly, 1);
        Kit.Goal(ref s, BlockType.Duck, Colors.Duck, 1);
        // The star scores are lowered so that the one swap can earn 3 stars.
        s.goal.SetScores(300, 600, 900);
        Board b = Kit.Board(s);
        Assert.False(b.isOver);
        Assert.True(Kit.Swap(b, 3, 1, 3, 0));
        Kit.Settle(b);
        // The 5 steps less the one swap leave 4.
        Assert.Equal(4, b.state.goal.stepsLeft);
        Assert.Equal(0, b.state.goal.numberOfGoalsLeft);
        Assert.Equal(3, b.state.goal.stars);
        Assert.True(b.isOver);
        Assert.Equal(Goal.GameType.Win, b.state.goal.GetGameType());
    }

    [Fact]
    public void LevelIsLostWhenTheMovesRunOut()
    {
        BoardState s = Kit.Level(5, 1, Three);
        // The level has one step and a goal of 10 Blue, which the swap's three pieces cannot meet,
        // so the level ends lost.
        Kit.Goal(ref s, BlockType.Normal, Colors.Blue, 10);
        Board b = Kit.Board(s);
        Assert.True(Kit.Swap(b, 3, 1, 3, 0));
        Kit.Settle(b);
        Assert.True(b.isOver);
        Assert.Equal(Goal.GameType.Lose, b.state.goal.GetGameType());
    }

    [Fact]
    public void BoardWithNoMoveIsReshuffled()
    {
        // Colours 0 to 3 alternate so that no neighbours along a row or column match, and no move
        // is found.
        Board b = Kit.Board(Kit.Level(4, 20, "0123", "2301", "0123", "2301"));
        Assert.Null(Kit.Moves(b));
        BoardCommandRandomize command = null;
        Reshuffler reshuffler = new GameObject("Reshuffler").AddComponent<Reshuffler>();
        // onCheck catches the randomize command that the check hands back; frames are stepped
        // until it arrives, up to 500 of them.
        reshuffler.onCheck = (alive, c) => command = c;
        reshuffler.CheckBoard(b);
        for (int i = 0; i < 500 && command == null; i++) Engine.Step(0.02f);
        Assert.NotNull(command);
        int n = 0;
        // IterateReshuffle is called with a 0.1 s frame between calls until inReshuffle clears,
        // for at most 50 rounds.
        do { b.IterateReshuffle(command); Engine.Step(0.1f); } while (b.state.inReshuffle && ++n < 50);
        // The reshuffler is destroyed and its static instance cleared here, since BoardCase's
        // Dispose resets neither.
        Object.DestroyImmediate(reshuffler.gameObject);
        Reshuffler.instance = null;
        Assert.False(b.state.inReshuffle);
        Assert.Equal(0, Kit.Empties(b));
        Assert.NotNull(Kit.Moves(b));
    }

    [Fact]
    public void PopGameTapsAGroupButNotALonePiece()
    {
        Board b = Kit.Board(Kit.Level(5, 20, "1212", "2121", "0012"), GameType.DinnerPop);
        Assert.IsType<BoardPop>(b);
        ushort lone = Kit.Piece(b, 3, 2).id;
        Assert.False(b.Execute(BoardCommandFactory.GetInstance().CreatePop(Kit.Index(b, 3, 2))));
        Assert.Equal(lone, Kit.Piece(b, 3, 2).id);
        ushort a = Kit.Piece(b, 0, 0).id, o = Kit.Piece(b, 1, 0).id;
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreatePop(Kit.Index(b, 0, 0))));
        Kit.Settle(b);
        Assert.Equal(0, Kit.Empties(b));
        Assert.Equal(0, Kit.Count(b, c => c.id == a || c.id == o));

        Board fresh = Kit.Board(Kit.Level(5, 20, "****", "****", "****", "****"), GameType.DinnerPop);
        fresh.Initialize(3);
        List<Option> pops = Kit.Moves(fresh);
        Assert.NotNull(pops);
        Assert.All(pops, p => Assert.True(p.matchType == Option.MatchType.Pop && p.resultMatchCount >= 2));
    }

    [Fact]
    public void FlaggedPieceRotatesAboutItsFirstCell()
    {
        BoardState s = Kit.Level(5, 20, ".123.", ".....", ".....", "12121", "21212");
        // The top row, y 4, gets flagged pieces of colours 1, 2 and 3 at x 1 to 3, with empty rows
        // below them.
        for (int x = 1; x <= 3; x++) Kit.Put(ref s, x, 4, GridLayers.Normal, BlockType.Normal, (Colors)x, 0, 0, true);
        Board b = Kit.Board(s);
        ushort[] ids = { Kit.Piece(b, 3, 4).id, Kit.Piece(b, 2, 4).id, Kit.Piece(b, 1, 4).id };
        Assert.True(b.Execute(new BoardCommandRotate { rotation = 90 }));
        // After turning 90, the pieces from (3,4), (2,4) and (1,4) must stand at (3,4), (3,3) and
        // (3,2): (3,4) stays put and the other two end up below it, leaving (1,4) empty.
        for (int i = 0; i < 3; i++) Assert.Equal(ids[i], Kit.Piece(b, 3, 4 - i).id);
        Assert.True(Kit.Piece(b, 1, 4).IsEmpty());
    }

    [Theory]
    [InlineData(Booster.BoosterType.Cross, 10)]
    [InlineData(Booster.BoosterType.SuperBomb, 25)]
    public void BoosterClearsItsShape(Booster.BoosterType booster, int cleared)
    {
        BoardState s = Kit.Level(5, 20, "121212", "212121", "121212", "212121", "121212");
        // On this 6 by 5 board the cage at (5,0) makes the booster refused there, and the refused
        // try uses no step.
        Kit.Put(ref s, 5, 0, GridLayers.Cages, BlockType.Cage, Colors.Cage);
        Board b = Kit.Board(s);
        b.state.stopFeed = true;
        Assert.False(b.Execute(BoardCommandFactory.GetInstance().CreateActivateBooster(booster, Kit.Index(b, 5, 0))));
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateActivateBooster(booster, Kit.Index(b, 2, 2))));
        Kit.Settle(b);
        Assert.Equal(1, b.state.goal.stepsMoved);
        // For Cross, 10 = a full row of 6 plus a full column of 5, less their shared cell; for
        // SuperBomb, 25 = 5 x 5.
        Assert.Equal(cleared, Kit.Empties(b));
    }

    [Fact]
    public void LevelEndSetsOffTheSpecialsLeftAndTurnsMovesLeftIntoBonuses()
    {
        // The level has three steps, a horizontal stripe at (1,2) and a bomb at (3,2).
        Board b = Kit.Board(Kit.Level(5, 3, "12121", "21212", "1h1b1", "21212", "12121"));
        b.state.stopFeed = true;
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateExplodeRemanining()));
        Kit.Settle(b);
        // ExplodeRemanining sets off the specials left, so none remain, and their explosions add
        // score.
        Assert.Equal(0, Kit.Count(b, c => c.IsSpecial()));
        Assert.True(b.state.goal.score > 0);
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateAddBonus()));
        // The first pass runs the bonus delays out, the second makes each bonus a special.
        for (int i = 0; i < 2; i++) b.Execute(BoardCommandFactory.GetInstance().CreateDrop());
        // The 3 unused steps become 3 specials waiting to explode, and no step is left.
        Assert.Equal(0, b.state.goal.stepsLeft);
        Assert.Equal(3, Kit.Count(b, c => c.IsSpecial() && c.action == CellActionType.ExplodeWait));
    }

    [Fact]
    public void SavedLevelReadsBackTheSame()
    {
        BoardState s = Kit.Level(4, 25, "1#21", "2102", "0h21");
        Kit.Put(ref s, 1, 0, GridLayers.Cages, BlockType.Ice, Colors.Ice, 2);
        Kit.Put(ref s, 2, 1, GridLayers.Jelly, BlockType.Jelly, Colors.Jelly, 2);
        Kit.Goal(ref s, BlockType.Jelly, Colors.Jelly, 1);
        s.feedElements = new[] { new LevelFeedElement { blockType = BlockType.Cheese, color = Colors.Cheese, percentage = 10, limit = true },
                                 new LevelFeedElement { blockType = BlockType.ExtraSteps, color = Colors.RandomColor, stepsInterval = 4, maxAmount = 2 } };
        MemoryStream saved = new MemoryStream();
        new BoardStateSerializer().Serialize(saved, s);
        // The level is loaded from a copy of the saved bytes and then saved again; both saves must
        // be equal byte for byte.
        BoardState read = new BoardStateSerializer().Load(new MemoryStream(saved.ToArray()));
        MemoryStream again = new MemoryStream();
        new BoardStateSerializer().Serialize(again, read);
        Assert.Equal(saved.ToArray(), again.ToArray());
        Assert.Equal(s.size, read.size);
        Assert.True(read.IsMasked(1, 2) && read.IsCaged(1, 0));
        Assert.Equal(BlockType.HorizontalStriped, read.GetCell(1, 0, 1).blockType);
        // The read feed list starts with the ExtraSteps element, though it was written second,
        // after the Cheese element.
        Assert.Equal(BlockType.ExtraSteps, read.feedElements[0].blockType);
        Assert.Equal(4, read.feedElements[0].stepsInterval);
        Assert.Equal(25, read.goal.stepsLimit);
        Assert.Equal(BlockType.Jelly, read.goal.goalElements[0].blockType);
    }
}
