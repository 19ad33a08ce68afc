using UnityEngine;
using Xunit;

/// <summary>Rules the board's jobs rest on, each of which was broken in the first commit.</summary>
public class BoardFaultTests : BoardCase
{
    [Fact]
    public void SameSwapFoundByTwoPatternsIsOneOptionOfFour()
    {
        Board b = Kit.Board(Kit.Level(5, 20, "12021", "21012", "00312", "34043"));
        Option option = Assert.Single(Kit.Moves(b), o => o.index == Kit.Index(b, 2, 1) && o.otherIndex == Kit.Index(b, 2, 0));
        Assert.Equal(4, option.resultMatchCount);
    }

    [Fact]
    public void LevelWithoutGoalsPlaysUntilTheMovesRunOut()
    {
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
        Kit.Put(ref s, 2, 1, GridLayers.Cages, BlockType.ExpandingIce, Colors.ExpandingIce, 1);
        Board b = Kit.Board(s);
        foreach (CellActionType action in new[] { CellActionType.ExplodeMatch, CellActionType.None })
        {
            Cell jam = b.state.GetCell(2, 1, (int)GridLayers.Cages);
            jam.action = action;
            b.state.SetCell(2, 1, (int)GridLayers.Cages, jam);
            b.state.expandIce = true;
            b.DoExpand();
        }
        int count = 0;
        for (int i = 0; i < b.state.size; i++) if (b.state.GetCell(i).blockType == BlockType.ExpandingIce) count++;
        Assert.Equal(2, count);
    }

    [Fact]
    public void DuckAtItsExitReopensItsSpawnerOnANarrowBoard()
    {
        BoardState s = Kit.Level(5, 20, "121", "212", "121", "212", "12.");
        Kit.Put(ref s, 2, 4, GridLayers.Jelly, BlockType.Spawner, Colors.Duck, 1, 0, true);
        Kit.Put(ref s, 2, 0, GridLayers.Normal, BlockType.Duck, Colors.Duck, 2 * 5 + 4 + 15);
        Kit.Put(ref s, 2, 0, GridLayers.Masked, BlockType.DuckExit, Colors.DuckExit);
        Board b = Kit.Board(s);
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreateDrop()));
        Assert.Equal(CellActionType.DuckReachedGoal, Kit.Piece(b, 2, 0).action);
        Assert.False(b.state.GetCell(2, 4, (int)GridLayers.Jelly).flag);
    }

    [Fact]
    public void PoppedRowOfFiveMakesAStripeAcrossIt()
    {
        Board b = Kit.Board(Kit.Level(5, 20, "12121", "21212", "00000"), GameType.DinnerPop);
        Assert.True(b.Execute(BoardCommandFactory.GetInstance().CreatePop(Kit.Index(b, 2, 0))));
        Assert.Equal(BlockType.VerticalStriped, b.state.GetCell(2, 0, (int)GridLayers.Cages).blockType);
    }

    [Fact]
    public void ANewerBoardCheckStopsTheOlderOneAmidItsRotations()
    {
        foreach (GameType type in new[] { GameType.Matching3, GameType.DinnerPop })
        {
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
