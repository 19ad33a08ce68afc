/*
 * Holds the state of one board cell as a value type, along with lookups that classify its block
 * type and action for matching, explosions, spawning and colouring. Two bytes are packed. The
 * connections byte carries one bit per side joined to a neighbour. The value byte is read as
 * barrier bits, as a whole-byte marker, or as two decimal digits for steps delay and spawn amount,
 * depending on the caller. Visual data lives in a separate CellVisual object, which is why Clone
 * copies it and Equals compares it.
 */
using UnityEngine;

public struct Cell
{
    public bool flag;
    public ushort id;
    public Colors color;
    public BlockType blockType;
    public CellActionType action;
    public ushort score;
    public byte value;
    public float actionDelay;
    public sbyte step;
    public byte matchCount;
    public byte connections;
    
    /// <summary>
    /// This is a reference type inside the struct: plain assignment of a Cell shares this object,
    /// so use Clone for an independent copy. It is null for cells made by Empty() or Cell(false).
    /// </summary>
    public CellVisual visualData;

    /// <summary>
    /// As a struct constructor it must assign every field. It uses fixed defaults: Empty block
    /// type, Blue color and zeroed counters. Passing true attaches a fresh CellVisual; passing
    /// false leaves visualData null.
    /// </summary>
    public Cell(bool visual)
    {
        if (visual)
        {
            visualData = new CellVisual();
        }
        else
        {
            visualData = null;
        }
        flag = false;
        id = 0;
        color = Colors.Blue;
        blockType = BlockType.Empty;
        action = CellActionType.None;
        score = 0;
        value = 0;
        actionDelay = 0;
        step = 0;
        matchCount = 0;
        connections = 0;
    }

    /// <summary>
    /// Returns a cell with no visual data; the blockType assignment repeats what the constructor
    /// already set.
    /// </summary>
    public static Cell Empty()
    {
        Cell cell = new Cell(false);
        cell.blockType = BlockType.Empty;
        return cell;
    }
    
    /// <summary>
    /// Connection bits are 1 left, 2 right, 4 up and 8 down. For example, connections 5 means the
    /// cell is joined left and up.
    /// </summary>
    public bool connectedLeft
    {
        get { return (connections & 1) == 1; }
    }
    
    public bool connectedRight
    {
        get { return (connections & 2) == 2; }
    }
    
    public bool connectedUp
    {
        get { return (connections & 4) == 4; }
    }
    
    public bool connectedDown
    {
        get { return (connections & 8) == 8; }
    }
    
    /// <summary>
    /// Barrier bits go clockwise from the top, in a different order from the connection bits: 1 up,
    /// 2 right, 4 down, 8 left. For example, value 6 reports barriers on the right and below.
    /// </summary>
    public bool barrierUp
    {
        get { return (value & 1) == 1; }   
    }
    
    public bool barrierRight
    {
        get { return (value & 2) == 2; }   
    }
    
    public bool barrierDown
    {
        get { return (value & 4) == 4; }   
    }
    
    public bool barrierLeft
    {
        get { return (value & 8) == 8; }   
    }

    /// <summary>
    /// Bit 16 sits apart from the four side bits, so value 17 sets both barrierMasked and
    /// barrierUp.
    /// </summary>
    public bool barrierMasked
    {
        get { return (value & 16) == 16; }
    }
    
    public bool IsFreeMoving()
    {
        return blockType == BlockType.FreeMove;
    }

    /// <summary>
    /// Empty is in the movable list along with the candy types; any type not listed returns false.
    /// </summary>
    public static bool IsMovable(BlockType blockType)
    {
        switch (blockType)
        {
            case BlockType.Shell:
            case BlockType.Stone:
            case BlockType.Bunny:
            case BlockType.Carrot:
            case BlockType.FreeMove:
            case BlockType.Joker:
            case BlockType.PlusBomb:
            case BlockType.Flour:
            case BlockType.Wrapped:
            case BlockType.Cheese:
            case BlockType.Weight:
            case BlockType.Sushi:
            case BlockType.ElectricityLightning:
            case BlockType.Copycat:
            case BlockType.ExtraSteps:
            case BlockType.Letter:
            case BlockType.Empty:
            case BlockType.Normal:
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
            case BlockType.ExplodingBomb:
            case BlockType.SuperCandy:
            case BlockType.Coconut:
            case BlockType.Duck:
                return true;
        }
        return false;
    }

    public bool IsMovable()
    {
        return IsMovable(blockType);
    }

    /// <summary>
    /// ShouldExplodeNeighbors excludes all six of these types, so a cell that reacts to a neighbour
    /// never sets off its own neighbours.
    /// </summary>
    public bool ExplodeAfterNeighbor()
    {
        switch (blockType)
        {
            case BlockType.ExpandingIce:
            case BlockType.Copycat:
            case BlockType.Letter:
            case BlockType.Coconut:
            case BlockType.Waffle:
            case BlockType.Ice:
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// This is an exclusion list, so any type not listed returns true, including Empty.
    /// </summary>
    public bool ShouldExplodeNeighbors()
    {
        switch (blockType)
        {
            case BlockType.Sushi:
            case BlockType.ChocolateCage:
            case BlockType.ExpandingIce:
            case BlockType.Copycat:
            case BlockType.Letter:
            case BlockType.Coconut:
            case BlockType.Waffle:
            case BlockType.Cage:
            case BlockType.FreeMove:
            case BlockType.Joker:
            case BlockType.Jelly:
            case BlockType.Ice:
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// A pizza resists a line only when it is connected and carries the Pizza color. Any other
    /// pizza falls through to true, as does every unlisted type.
    /// </summary>
    public bool ShouldExplodeWithLine()
    {
        switch (this.blockType)
        {
            case BlockType.Stone:
            case BlockType.Bunny:
            case BlockType.Carrot:
            case BlockType.Joker:
            case BlockType.Spawner:
            case BlockType.ElectricityExit:
            case BlockType.ElectricityCell:
            case BlockType.Weight:
            case BlockType.Sushi:
            case BlockType.Portal:
            case BlockType.Chocolate:
            case BlockType.ChocolateCage:
            case BlockType.ElectricityLightning:
            case BlockType.Jelly:
            case BlockType.Barrier:
            case BlockType.Duck:
                return false;
            case BlockType.Pizza:
                if (this.connections != 0 && this.color == Colors.Pizza)
                {
                    return false;
                }
                break;
        }
        return true;
    }
    
    /// <summary>
    /// Uses the same list as ShouldExplodeWithLine except Joker and ChocolateCage, which a bomb
    /// does explode.
    /// </summary>
    public bool ShouldExplodeWithBomb()
    {
        switch (this.blockType)
        {
            case BlockType.Stone:
            case BlockType.Bunny:
            case BlockType.Carrot:
            case BlockType.Spawner:
            case BlockType.ElectricityExit:
            case BlockType.ElectricityCell:
            case BlockType.Weight:
            case BlockType.Sushi:
            case BlockType.Portal:
            case BlockType.Chocolate:
            case BlockType.ElectricityLightning:
            case BlockType.Jelly:
            case BlockType.Barrier:
            case BlockType.Duck:
                return false;
            case BlockType.Pizza:
                if (this.connections != 0 && this.color == Colors.Pizza)
                {
                    return false;
                }
                break;
        }
        return true;
    }
    
    public bool ShouldBlockLine()
    {
        switch (this.blockType)
        {
            case BlockType.Barrier:
            case BlockType.Coconut:
            case BlockType.Stone:
                return true;
        }
        return false;
    }
    
    public bool ShouldExplodeWithSuperCandy()
    {
        switch (blockType)
        {
            case BlockType.Normal:
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
            case BlockType.Pizza:
            case BlockType.Shell:
            case BlockType.FreeMove:
            case BlockType.PlusBomb:
            case BlockType.ExtraSteps:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Delegates to IsMatchable, so the two always give the same answer.
    /// </summary>
    public bool IsPoppable()
    {
        return IsMatchable();
    }

    /// <summary>
    /// A pizza is matchable only when its color is not Colors.Pizza, which is the color
    /// SetDefaultColor gives it.
    /// </summary>
    public bool IsMatchable()
    {
        switch (blockType)
        {
            case BlockType.Flour:
            case BlockType.Wrapped:
            case BlockType.Cheese:
            case BlockType.Normal:
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
            case BlockType.Shell:
            case BlockType.ElectricityLightning:
            case BlockType.ExtraSteps:
            case BlockType.FreeMove:
            case BlockType.Joker:
            case BlockType.PlusBomb:
                return true;
            case BlockType.Pizza:
                if (color != Colors.Pizza)
                {
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// After the three filters, only Normal, Shell and ExtraSteps cells return true; every special
    /// or unmatchable type drops out earlier.
    /// </summary>
    public bool ShouldRandomize()
    {
        if (!IsMatchable())
        {
            return false;
        }

        if (IsSpecial())
        {
            return false;
        }

        switch (blockType)
        {
            case BlockType.Flour:
            case BlockType.Wrapped:
            case BlockType.Cheese:
            case BlockType.Pizza:
            case BlockType.ElectricityLightning:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Checks only this cell's matchability, not the other type's. The colors must be equal, and a
    /// Wrapped cell matches only another Wrapped. For example, Normal Red against Wrapped Red gives
    /// false.
    /// </summary>
    public bool IsMatchableWith(BlockType blockType, Colors color)
    {
        if (!IsMatchable())
        {
            return false;
        }

        if (color != this.color)
        {
            return false;
        }

        if (blockType == BlockType.Wrapped && this.blockType != BlockType.Wrapped)
        {
            return false;
        }

        if (this.blockType == BlockType.Wrapped && blockType != BlockType.Wrapped)
        {
            return false;
        }
        
        return true;
    }

    public bool IsMatchableButDoesNotCreateSpecialCandies()
    {
        switch (blockType)
        {
            case BlockType.Flour:
            case BlockType.Cheese:
            case BlockType.ElectricityLightning:
                return true;
        }
        return false;
    }

    public bool ShouldExplodeJelly()
    {
        switch (blockType)
        {
            case BlockType.Coconut:
            case BlockType.Waffle:
            case BlockType.Cage:
            case BlockType.Weight:
            case BlockType.Sushi:
            case BlockType.Chocolate:
            case BlockType.ChocolateCage:
            case BlockType.Jelly:
                return false;
        }

        return true;
    }
    
    /// <summary>
    /// Dead counts as exploding alongside the explode actions.
    /// </summary>
    public static bool IsExploding(CellActionType action)
    {
        switch (action)
        {
            case CellActionType.ExplodeMatch:
            case CellActionType.ExplodeMatchWrapped:
            case CellActionType.ExplodeMatchBomb:
            case CellActionType.ExplodeMatchStripe:
            case CellActionType.ExplodeMatchSupercandy:
            case CellActionType.ExplodeFromLine:
            case CellActionType.ExplodeFromBomb:
            case CellActionType.ExplodeFromSuperCandy:
            case CellActionType.ExplodeFromSuperCandySpecial:
            case CellActionType.ExplodeFromNeighbour:
            case CellActionType.ExplodeEaten:
            case CellActionType.ExplodeSpawner:
            case CellActionType.Dead:
                return true;
        }
        return false;
    }

    public bool IsExploding()
    {
        return IsExploding(action);
    }

    public bool IsBreakingCage()
    {
        switch (action)
        {
                case CellActionType.BreakCage:
                case CellActionType.BreakCageFromSuperCandy:
                case CellActionType.BreakCageFromLine:
                case CellActionType.BreakCageFromBomb:
                return true;
        }
        return false;
    }

    public static bool IsSpecial(BlockType blockType)
    {
        switch (blockType)
        {
                case BlockType.HorizontalStriped:
                case BlockType.VerticalStriped:
                case BlockType.Bomb:
                case BlockType.SuperCandy:
                case BlockType.FreeMove:
                case BlockType.Joker:
                case BlockType.PlusBomb:
                return true;
        }
        return false;
    }

    public bool IsSpecial()
    {
        return IsSpecial(blockType);
    }

    public static bool IsMix(BlockType blockType)
    {
        switch (blockType)
        {
            case BlockType.PlusStriped:
            case BlockType.BigCross:
            case BlockType.SuperBomb:
            case BlockType.UberSuperCandy:
                return true;
        }
        return false;
    }

    public bool IsMix()
    {
        return IsMix(blockType);
    }

    public bool IsEmpty()
    {
        switch (blockType)
        {
            case BlockType.Empty:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Joins the numeric block type and color with a colon. Cells with the same type and color
    /// share a key, whatever their other fields hold.
    /// </summary>
    public string GetHash()
    {
        return (byte)blockType + ":" + (byte)color;
    }

    public static bool HasColor(BlockType blockType)
    {
        switch (blockType)
        {
            case BlockType.Normal:
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
            case BlockType.FreeMove:
            case BlockType.PlusBomb:
            case BlockType.Shell:
            case BlockType.Wrapped:
            case BlockType.ExtraSteps:
                return true;
        }
        return false;
    }

    public bool HasColor()
    {
        return HasColor(blockType);
    }

    public bool ShouldBeDesaturated()
    {
        switch (blockType)
        {
            case BlockType.Pizza:
                if (color == Colors.Pizza)
                {
                    return false;
                }
                break;
        }
        return true;
    }

    public bool DesaturateUnderPieces()
    {
        switch (blockType)
        {
            case BlockType.Ice:
            case BlockType.ExpandingIce:
                return true;
        }

        return false;
    }

    public bool CanBeSapwnedOn()
    {
        switch (blockType)
        {
            case BlockType.Stone:
            case BlockType.Bunny:
            case BlockType.Duck:
            case BlockType.Weight:
            case BlockType.Letter:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Weight never passes, and neither does any cell joined to a neighbour (connections not zero).
    /// </summary>
    public bool CanGoThroughMask()
    {
        switch (blockType)
        {
            case BlockType.Weight:
                return false;
        }
        if (connections != 0)
        {
            return false;
        }
        return true;
    }

    public bool IsHeavy()
    {
        switch (blockType)
        {
            case BlockType.Weight:
                return true;
        }
        return false;
    }

    public bool ReverseGravity()
    {
        switch (blockType)
        {
            case BlockType.Bunny:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Struct assignment copies every value field. Only visualData needs a new object; otherwise
    /// both cells would drive the same visual.
    /// </summary>
    public Cell Clone()
    {
        Cell copy = this;
        if (visualData != null)
        {
            copy.visualData = visualData.Clone();
        }

        return copy;
    }

    /// <summary>
    /// Resets only block type, action and delay; color, id, value, connections and visual data stay
    /// as they were.
    /// </summary>
    public void Emptify()
    {
        blockType = BlockType.Empty;
        actionDelay = 0;
        action = CellActionType.None;
    }

    /// <summary>
    /// The two visualData must be both null, or both set and equal. Then the ids must match, and
    /// the remaining fields are checked by EqualsExceptId.
    /// </summary>
    public bool Equals(Cell cell)
    {
        if (cell.visualData == null && visualData != null)
        {
            return false;
        }

        if (cell.visualData != null && visualData == null)
        {
            return false;
        }
        
        if (cell.visualData != null && !cell.visualData.Equals(visualData))
        {
            return false;
        }

        if (id != cell.id)
        {
            return false;
        }
        
        return EqualsExceptId(cell);
    }

    /// <summary>
    /// Compares flag, color, block type, action, score, value, actionDelay and matchCount. Id,
    /// step, connections and visualData are not compared. actionDelay is compared as an exact
    /// float.
    /// </summary>
    public bool EqualsExceptId(Cell cell)
    {
        if (flag != cell.flag)
        {
            return false;
        }
        
        if (color != cell.color)
        {
            return false;
        }
        
        if (blockType != cell.blockType)
        {
            return false;
        }
        
        if (action != cell.action)
        {
            return false;
        }

        if (score != cell.score)
        {
            return false;
        }
        
        if (value != cell.value)
        {
            return false;
        }

        if (actionDelay != cell.actionDelay)
        {
            return false;
        }
        
        if (matchCount != cell.matchCount)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Checks the same fields as Equals, minus visualData, which holds the positions.
    /// </summary>
    public bool EqualsExceptPosition(Cell cell)
    {
        if (!EqualsExceptId(cell))
        {
            return false;
        }

        if (id != cell.id)
        {
            return false;
        }

        return true;
    }

    public bool IsJelly()
    {
        switch (blockType)
        {
            case BlockType.Jelly:
            case BlockType.Chocolate:
                return true;
        }
        return false;
    }

    public bool IsCage()
    {
        switch (blockType)
        {
            case BlockType.ChocolateCage:
            case BlockType.ExpandingIce:
            case BlockType.Cage:
            case BlockType.Ice:
                return true;
        }
        return false;
    }

    public bool IsIce()
    {
        switch (blockType)
        {
            case BlockType.Ice:
            case BlockType.ExpandingIce:
                return true;
        }
        return false;
    }

    public bool IsCageThatExplodesOnNeighbourMatch()
    {
        switch (blockType)
        {
            case BlockType.Ice:
            case BlockType.ExpandingIce:
                return true;
        }
        return false;
    }

    public bool CanFeedInBadabing()
    {
        switch (blockType)
        {
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
            case BlockType.SuperCandy:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Orders the pair so first holds the type with the larger underlying value, which makes the
    /// result the same whichever cell calls. Each pair listed below is found only under its larger
    /// member. Equal types, such as two Bombs, land in the same case either way.
    /// </summary>
    public bool CanMix(Cell cell)
    {
        BlockType first;
        BlockType second;

        if (blockType > cell.blockType)
        {
            first = blockType;
            second = cell.blockType;
        }
        else
        {
            first = cell.blockType;
            second = blockType;
        }

        switch (first)
        {
            case BlockType.Shell:
                switch (second)
                {
                    case BlockType.SuperCandy:
                        return true;
                }
                break;
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
                switch (second)
                {
                    case BlockType.HorizontalStriped:
                    case BlockType.VerticalStriped:
                    case BlockType.Bomb:
                        return true;
                }
                break;
            case BlockType.ExtraSteps:
                switch (second)
                {
                    case BlockType.SuperCandy:
                        return true;
                }
                break;
            case BlockType.SuperCandy:
                switch (second)
                {
                    case BlockType.Normal:
                    case BlockType.HorizontalStriped:
                    case BlockType.VerticalStriped:
                    case BlockType.Bomb:
                    case BlockType.SuperCandy:
                    case BlockType.Shell:
                    case BlockType.ExtraSteps:
                        return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Shares value with spawnAmount as two decimal digits: the tens hold half the steps delay and
    /// the ones hold the spawn amount. For value 37, stepsDelay is 3*2=6 and spawnAmount is 7.
    /// Setting stepsDelay to 6 writes 6/2*10+7 = 37 again, while an odd delay such as 5 rounds down
    /// and reads back as 4. Results above 255 wrap in the byte cast.
    /// </summary>
    public int stepsDelay
    {
        get { return value / 10 * 2; }
        set { this.value = (byte)((value / 2 * 10) + spawnAmount); }
    }

    /// <summary>
    /// Replaces only the ones digit. With value 37, setting spawnAmount to 12 keeps 30 and adds
    /// 12%10, giving 32.
    /// </summary>
    public int spawnAmount
    {
        get { return value % 10; }
        set { this.value = (byte)((this.value / 10 * 10) + (value % 10)); }
    }

    public bool IsConnected(Cell otherCell)
    {
        return false;
    }

    /// <summary>
    /// Uses the same two ice types as IsIce and IsCageThatExplodesOnNeighbourMatch.
    /// </summary>
    public bool IsCageThatDoesNotExplodeOnMatch()
    {
        switch (blockType)
        {
            case BlockType.Ice:
            case BlockType.ExpandingIce:
                return true;
        }
        return false;
    }

    public bool IsJellyBlocking()
    {
        switch (blockType)
        {
            case BlockType.Waffle:
            case BlockType.Cage:
            case BlockType.Barrier:
            case BlockType.Ice:
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Compares the whole value byte to 2 rather than testing a bit. A connected cell with value 2
    /// counts, but one with value 3 does not.
    /// </summary>
    public static bool IsInvisiblePartOfBig(byte connections, byte value)
    {
        return connections != 0 && value == 2;
    }

    public bool IsInvisiblePartOfBig()
    {
        return IsInvisiblePartOfBig(connections, value);
    }

    /// <summary>
    /// Returns true for the matchable types except Pizza and ExtraSteps.
    /// </summary>
    public bool ShouldBecomeStripeOrBombWithColorbomb()
    {
        if (!IsMatchable())
        {
            return false;
        }
        
        switch (blockType)
        {
            case BlockType.Pizza:
            case BlockType.ExtraSteps:
                return false;
        }
        return true;
    }
    
    /// <summary>
    /// Candy types get Colors.RandomColor, and other blocks get their own fixed color. Spawner and
    /// any unlisted type keep the color they already have.
    /// </summary>
    public void SetDefaultColor()
    {
        switch (blockType)
        {
            case BlockType.Normal:
                color = Colors.RandomColor;
                break;
            case BlockType.ExtraSteps:
                color = Colors.RandomColor;
                break;
            case BlockType.ExplodingBomb:
                color = Colors.RandomColor;
                break;
            case BlockType.VerticalStriped:
                color = Colors.RandomColor;
                break;
            case BlockType.HorizontalStriped:
                color = Colors.RandomColor;
                break;
            case BlockType.FreeMove:
                color = Colors.RandomColor;
                break;
            case BlockType.Bomb:
                color = Colors.RandomColor;
                break;
            case BlockType.PlusBomb:
                color = Colors.RandomColor;
                break;
            case BlockType.Wrapped:
                color = Colors.RandomColor;
                break;
            case BlockType.Cheese:
                color = Colors.Cheese;
                break;
            case BlockType.Flour:
                color = Colors.Flour;
                break;
            case BlockType.Jelly:
                color = Colors.Jelly;
                break;
            case BlockType.Ice:
                color = Colors.Ice;
                break;
            case BlockType.Joker:
                color = Colors.Joker;
                break;
            case BlockType.Stone:
                color = Colors.Stone;
                break;
            case BlockType.Coconut:
                color = Colors.Coconut;
                break;
            case BlockType.Waffle:
                color = Colors.Waffle;
                break;
            case BlockType.BunnyExit:
                color = Colors.BunnyExit;
                break;
            case BlockType.DuckExit:
                color = Colors.DuckExit;
                break;
            case BlockType.Duck:
                color = Colors.Duck;
                break;
            case BlockType.Pizza:
                color = Colors.Pizza;
                break;
            case BlockType.Shell:
                color = Colors.RandomColor;
                break;
            case BlockType.Cage:
                color = Colors.Cage;
                break;
            case BlockType.SuperCandy:
                color = Colors.SuperCandy;
                break;
            case BlockType.Mask:
                color = Colors.Mask;
                break;
            case BlockType.BarrierLines:
                color = Colors.Empty;
                break;
            case BlockType.Barrier:
                color = Colors.Barrier;
                break;
            case BlockType.Bunny:
                color = Colors.Bunny;
                break;
            case BlockType.Carrot:
                color = Colors.Carrot;
                break;
            case BlockType.Sushi:
                color = Colors.Sushi;
                break;
            case BlockType.Spawner:
                break;
            case BlockType.ElectricityLightning:
                color = Colors.ElectricityLightning;
                break;
        }
    }
}
