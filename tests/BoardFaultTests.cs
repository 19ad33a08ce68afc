/*
 * Each test builds a small level with Kit and runs one board job through the commands, feeder,
 * reshufflers or path mapper that the game uses, then asserts one rule that job keeps. Rows are
 * read top first, so the last row string is y 0, and cells below are named (x, y). BoardCase's
 * Dispose puts back the game type, the Game instance and the engine after each test.
 */
using UnityEngine;
using Xunit;

/// <summary>Rules the board's jobs rest on, each of which was broken in the first commit.</summary>
public class BoardFaultTests : BoardCase
{
    [Fact]
    public void SameSwapFoundByTwoPatternsIsOneOptionOfFour()
    {
        // After the swap, (2,1) holds colour 0. Row y 1 then reads 0 0 0 from x 0 to 2, and column
        // x 2 reads 0 0 0 from y 1 to 3, so two patterns share that cell; Assert.Single demands
        // that they yield one Option for the pair, with resultMatchCount 4.
        Board b = Kit.Board(Kit.Level(5, 20, "12021", "21012", "00312", "34043"));
        Option option = Assert.Single(Kit.Moves(b), o => o.index == Kit.Index(b, 2, 1) && o.otherIndex == Kit.Index(b, 2, 0));
        Assert.Equal(4, option.resultMatchCount);
    }

    [Fact]
    public void LevelWithoutGoalsPlaysUntilTheMovesRunOut()
    {
        // Kit.Goal is never called, so only the one-step limit can end the level: it is not over
        // before the swap of (3,1) and (3,0), and it is over once the board settles after that
        // swap.
        Board b = Kit.Board(Kit.Level(5, 1, "12121", "21212", "30043", "43201"));
        Assert.False(b.isOver);
        Assert.True(Kit.Swap(b, 3, 1, 3, 0));
        Kit.Settle(b);
        Assert.True(b.isOver);
    }

    [Fact]
    public void JamThatIsBreakingDoesNotSpread()
    {
        BoardState s = Kit.Level(5, 20, "12121", "21212", "12121");
        // The jam is an ExpandingIce with value 1 on the Cages layer at (2,1), on a board of
        // alternating colours that holds no match.
        Kit.Put(ref s, 2, 1, GridLayers.Cages, BlockType.ExpandingIce, Colors.ExpandingIce, 1);
        Board b = Kit.Board(s);
        // The first pass runs with the jam marked as exploding and the second with no action;
        // expandIce is set again before each DoExpand.
        foreach (CellActionType action in new[] { CellActionType.ExplodeMatch, CellActionType.None })
        {
            Cell jam = b.state.GetCell(2, 1, (int)GridLayers.Cages);
            jam.action = action;
            b.state.SetCell(2, 1, (int)GridLayers.Cages, jam);
            b.state.expandIce = true;
            b.DoExpand();
        }
        // The count runs over every cell of every layer. A total of 2 leaves room for the jam and
        // one spread, from the idle pass, so the breaking pass must add none.
        int count = 0;
        for (int i = 0; i < b.state.size; i++) if (b.state.GetCell(i).blockType == BlockType.ExpandingIce) count++;
        Assert.Equal(2, count);
    }

    [Fact]
    public void DuckAtItsExitReopensItsSpawnerOnANarrowBoard()
    {
        BoardState s = Kit.Level(5, 20, "121", "212", "121", "212", "12.");
        // The spawner is on the Jelly layer at the top of column 2 with its flag set. The duck
        // sits at the bottom of that column, in the cell the level left empty, on top of its exit
        // on the Masked layer.
        Kit.Put(ref s, 2, 4, GridLayers.Jelly, BlockType.Spawner, Colors.Duck, 1, 0, true);
        Kit.Put(ref s, 2, 0, GridLayers.Normal, BlockType.Duck, Colors.Duck, 2 * 5 + 4 + 15);
        Kit.Put(ref s, 2, 0, GridLayers.Masked, BlockType.DuckExit, Colors.DuckExit);
        Board b = Kit.Board(s);
        // On this board, three columns wide, one drop must mark the duck as arrived and clear the
        // spawner's flag.
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateDrop()));
        Assert.Equal(CellActionType.DuckReachedGoal, Kit.Piece(b, 2, 0).action);
        Assert.False(b.state.GetCell(2, 4, (int)GridLayers.Jelly).flag);
    }

    [Fact]
    public void PoppedRowOfFiveMakesAStripeAcrossIt()
    {
        // The pop at (2,0) takes the whole bottom row of five colour-0 pieces; right after the
        // command, the special it makes is read from the Cages layer at the tapped cell.
        Board b = Kit.Board(Kit.Level(5, 20, "12121", "21212", "00000"), GameType.DinnerPop);
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreatePop(Kit.Index(b, 2, 0))));
        Assert.Equal(BlockType.VerticalStriped, b.state.GetCell(2, 0, (int)GridLayers.Cages).blockType);
    }

    [Fact]
    public void SpecialBesideAMaskedCellStillFindsItsOtherMoves()
    {
        // Column x 0 is masked on both boards. On the first board, the vertical stripe at (1,2)
        // and the bomb at (1,1) are neighbours, so a Mix option must be found in both game types.
        foreach (GameType type in new[] { GameType.Matching3, GameType.DinnerPop })
        {
            Board b = Kit.Board(Kit.Level(5, 20, "#v1", "#b2", "#21"), type);
            Assert.Contains(Kit.Moves(b), o => o.matchType == Option.MatchType.Mix);
        }
        // Swapping the stripe at (1,1) with the colour-1 piece above it brings that piece down
        // into row y 1, which then reads 1 1 1 from x 1 to 3.
        Board m = Kit.Board(Kit.Level(5, 20, "#134", "#h11", "#342"));
        Assert.Contains(Kit.Moves(m), o => o.index == Kit.Index(m, 1, 1) && o.otherIndex == Kit.Index(m, 1, 2));
    }

    [Fact]
    public void CagedPieceMadeStripedBySuperCandyExplodesWhenFreed()
    {
        // The super candy at (0,0) is mixed with the Blue horizontal stripe at (1,0). The piece
        // under the cage at (4,1) is made Blue, the stripe's colour. Once the board settles, no
        // special may remain on the Normal layer.
        BoardState s = Kit.Level(5, 20, "12121", "21212", "Sh343");
        Kit.Put(ref s, 4, 1, GridLayers.Cages, BlockType.Cage, Colors.Cage);
        Kit.Put(ref s, 4, 1, GridLayers.Normal, BlockType.Normal, Colors.Blue);
        Board b = Kit.Board(s);
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateMix(Kit.Index(b, 0, 0), Kit.Index(b, 1, 0))));
        Kit.Settle(b);
        Assert.Equal(0, Kit.Count(b, c => c.IsSpecial()));
    }

    [Fact]
    public void ReshuffleOfALonePieceRuns()
    {
        // A 2 by 2 board holds a single piece, at (0,1), with the other three cells empty.
        Board b = Kit.Board(Kit.Level(5, 20, "1.", ".."));
        Assert.True(b.IterateReshuffle(BoardCommandFactory.GetInstance().CreateRandomize(1)));
    }

    [Fact]
    public void SwapFromAnEmptyCellOnAShownBoardMovesThePiece()
    {
        // (0,1) is empty and (1,1) holds a piece. With visual on, the swap must succeed and give
        // the piece now at (0,1) a goal position with x 0 and y 1.
        Board b = Kit.Board(Kit.Level(5, 20, ".1", "21"));
        b.state.visual = true;
        Assert.True(Kit.Swap(b, 0, 1, 1, 1));
        Assert.Equal(new Vector3(0, 1, 1), Kit.Piece(b, 0, 1).visualData.goalPosition);
    }

    [Fact]
    public void WrappedRunOfFourPutsBothPiecesAboveTheRun()
    {
        BoardState s = Kit.Level(5, 20, "1212", "2121", "1121");
        // Row y 0 gets wrapped pieces of the same cast colour at x 0, 1 and 3. (2,1) gets one too,
        // and the swap brings it down between them to make a run of four; the ordinary piece at
        // (2,0) goes up.
        foreach (int x in new[] { 0, 1, 3 }) Kit.Put(ref s, x, 0, GridLayers.Normal, BlockType.Wrapped, (Colors)51);
        Kit.Put(ref s, 2, 1, GridLayers.Normal, BlockType.Wrapped, (Colors)51);
        Board b = Kit.Board(s);
        Assert.True(Kit.Swap(b, 2, 1, 2, 0));
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateMatch()));
        // The match must mark all four wrapped pieces with the wrapped bonus explosion and leave a
        // Normal block type on the Cages layer at (1,0).
        Assert.Equal(4, Kit.Count(b, c => c.action == CellActionType.ExplodeMatchBonusWrapped));
        Assert.Equal(BlockType.Normal, b.state.GetCell(1, 0, (int)GridLayers.Cages).blockType);
    }

    [Fact]
    public void TwoJokersSideBySideJoinAMatchOnce()
    {
        // Row y 0 reads 3, joker, joker, 4, 3, so the match through (0,0) is its own piece plus
        // the two jokers: 3 cells, with each joker counted once.
        BoardState s = Kit.Level(5, 20, "12121", "21212", "3..43");
        Kit.Put(ref s, 1, 0, GridLayers.Normal, BlockType.Joker, Colors.Joker);
        Kit.Put(ref s, 2, 0, GridLayers.Normal, BlockType.Joker, Colors.Joker);
        Board b = Kit.Board(s);
        Assert.Equal(3, b.state.GetMatch(Kit.Index(b, 0, 0)).Count);
    }

    [Fact]
    public void WaffleBesideOnePopGroupCountsOnce()
    {
        BoardState s = Kit.Level(5, 20, "12123", "21213", "00.21");
        // The waffle fills the gap at (2,0). Its neighbours are the colour-0 pair at (0,0) and
        // (1,0), a lone 2 at (2,1) and a lone 2 at (3,0), so only one pop group touches it and the
        // feature must read 1.
        Kit.Put(ref s, 2, 0, GridLayers.Normal, BlockType.Waffle, Colors.Waffle);
        Board b = Kit.Board(s, GameType.DinnerPop);
        BoardStateInfo info = BoardStateInfoFactory.Make(b.state, Kit.Moves(b));
        Assert.Equal(1, info.info[(int)BoardFeature.ReadyToTakeDownWaffles]);
    }

    [Fact]
    public void CostlyStepDoesNotLengthenAShorterPath()
    {
        BoardState s = Kit.Level(5, 20, "1.2.");
        // The board is a single row: a piece at x 0, a waffle valued 4 at x 1, a piece at x 2 and
        // a waffle valued 2 at x 3, with exits on the Masked layer at x 0 and x 3. The mapped
        // value at (2,0) must stay 4.
        Kit.Put(ref s, 1, 0, GridLayers.Normal, BlockType.Waffle, Colors.Waffle, 4);
        Kit.Put(ref s, 3, 0, GridLayers.Normal, BlockType.Waffle, Colors.Waffle, 2);
        Kit.Put(ref s, 0, 0, GridLayers.Masked, BlockType.DuckExit, Colors.DuckExit);
        Kit.Put(ref s, 3, 0, GridLayers.Masked, BlockType.DuckExit, Colors.DuckExit);
        PathMapper mapper = new PathMapper();
        mapper.MapBoard(Kit.Reload(s));
        Assert.Equal(4, mapper.map[mapper.GetIndex(2, 0)]);
    }

    [Fact]
    public void SidewaysFeedOnATallBoardHasAGeneratorForEveryRow()
    {
        BoardState s = Kit.Level(5, 20, "12", "21", "12", "21", "12");
        // The board itself is dropped. The call is made for what Kit.Board sets: the game type,
        // the feeder with its randoms, and Game.instance.
        Kit.Board(s);
        Evaluate evaluate = new Evaluate();
        evaluate.originalState = Kit.Reload(s);
        evaluate.originalState.SetGravity(Int3.left);
        evaluate.feederSettings = s.goal.feederSettings;
        evaluate.mode = FeedMode.Random;
        evaluate.randoms = new System.Random[s.width]; // as BoardFeeder.EvaluateSeeds hands it over
        // With gravity pointing left on a board 2 wide and 5 tall, only width-many randoms are
        // handed over, yet feeding at (1,4), the top row, must still succeed.
        evaluate.EvaluateSeedsAction();
        Assert.True(evaluate.FeedCell(ref evaluate.originalState, 1, 4));
    }

    [Fact]
    public void ANewerBoardCheckStopsTheOlderOneAmidItsRotations()
    {
        foreach (GameType type in new[] { GameType.Matching3, GameType.DinnerPop })
        {
            // This board has no move, so each CheckBoard starts a check. The second check starts
            // two frames after the first, and after 100 more frames the response must have run
            // only once, in both game types.
            Board b = Kit.Board(Kit.Level(4, 20, "0123", "2301", "0123", "2301"), type);
            GameObject go = new GameObject("Reshuffler");
            Reshuffler reshuffler = type == GameType.Matching3 ? go.AddComponent<Reshuffler>() : go.AddComponent<ReshufflerPop>();
            int checks = 0;
            reshuffler.SetResponse((alive, command) => checks++);
            reshuffler.CheckBoard(b);
            Engine.Step(1f / 60);
            Engine.Step(1f / 60);
            reshuffler.CheckBoard(b);
            for (int i = 0; i < 100; i++) Engine.Step(1f / 60);
            Assert.Equal(1, checks);
        }
    }
}
