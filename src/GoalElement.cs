/*
 * Tracks one level goal: a block type and color to collect, with a real count and a separate UI
 * count that trails it. Collect raises the real count, capped at toCollect. CollectVisual raises
 * the UI count one step at a time, but never past the real count or the target, and SyncVisual
 * snaps the UI count to the real one. Compatible decides whether a cell's block type and color
 * count toward this goal, and GetName with the text properties builds labels such as "3 Pears".
 */
using UnityEngine;
using System;

[System.Serializable]
public struct GoalElement
{
    public BlockType blockType;
    public Colors color;

    public int toCollect;
    public int collected;
    public int collectedVisual;   // Collected count just for ui

    /// <summary>
    /// A goal with the Empty type or a zero target counts as empty and asks for nothing.
    /// </summary>
    public bool empty { get { return blockType == BlockType.Empty || toCollect == 0; } }
    
    public int remaining
    {
        get
        {
            // Collect caps collected at toCollect, so this stays at zero or above unless the
            // fields are set directly.
            return toCollect - collected;
        }
    }

    public int visualRemaining { get { return toCollect - collectedVisual; } }

    public bool completed
    {
        get
        {
            return remaining <= 0;
        }
    }

    public bool visualCompleted
    {
        get
        {
            return visualRemaining <= 0;
        }
    }

    public void SyncVisual()
    {
        collectedVisual = collected;
    }
    public void Collect()
    {
        // The cap keeps extra matches from overshooting: with toCollect 5 and collected 5,
        // collected stays at 5.
        collected = Mathf.Min(collected + 1, toCollect);
    }

    public void CollectVisual()
    {
        if (this.collectedVisual + 1 > this.toCollect) return;                                      // Visual count cant be greater than the goal count ever.  Ignore this

        // The UI count may only catch up to the real count. With collected 2 and collectedVisual
        // 2, the next visual step would reach 3, so it is logged and ignored.
        if (this.collected < this.collectedVisual + 1)
        {
            Debug.LogError(Time.time + "Collected visual greater than collect :    " + this.blockType + "  " + this.color +  "   : " + this.collected + "   -    " + (this.collectedVisual + 1));
            return;
        }
        collectedVisual = collectedVisual + 1;
    }
    

    public bool Compatible
        (
        BlockType cellBlockType,
        Colors    cellColor
        )
    {   
        // An Empty goal matches nothing, not even an Empty cell.
        if (blockType == BlockType.Empty) return false;
        
        switch (blockType)
        {
            // Normal goals count only colored blocks of the same color, and wrapped blocks are
            // excluded even when they are colored.
            case BlockType.Normal:
                if (cellBlockType == BlockType.Wrapped) return false;                   // Wrapped cell is not compatible
                if (!Cell.HasColor(cellBlockType)) return false;
                return cellColor == color;

            case BlockType.Chocolate:
                return cellBlockType == BlockType.Chocolate || cellBlockType == BlockType.ChocolateCage;

            // Either stripe direction satisfies a striped goal, whichever direction the goal
            // names.
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
                return cellBlockType == BlockType.HorizontalStriped || cellBlockType == BlockType.VerticalStriped;

            // The super candy combinations also count toward a plain super candy goal.
            case BlockType.SuperCandy:
                return cellBlockType == BlockType.SuperCandy || cellBlockType == BlockType.SuperCandyBomb || cellBlockType == BlockType.SuperCandyStripe;
        }

        return cellBlockType == blockType;  // For other blocks type must match type and not count color
    }

    /// <summary>
    /// For Bomb, Pizza, Jelly, Duck and the stripe types, amount only picks the singular or plural
    /// word. The other cases return a fixed label, and unlisted types fall back to the enum name.
    /// </summary>
    public string GetName(int amount)
    {
        switch (blockType)
        {
            case BlockType.Normal:

                switch (color)
                {
                    case Colors.Blue:   return "Berries";
                    case Colors.Red:    return "Tomatoes";
                    case Colors.Yellow: return "Corn";
                    case Colors.Purple: return "Plums";
                    case Colors.Green:  return "Pears";
                    case Colors.Orange: return "Carrots";
                    // Colors without a fruit name use the enum name followed by " Fruits".
                    default: return color + " Fruits";
                }

            case BlockType.Bomb: if (amount == 1) return "Bomb"; return "Bombs";
            case BlockType.Pizza: if (amount == 1) return "Pizza"; return "Pizzas";
            case BlockType.Jelly: if (amount == 1) return "Cheese"; return "Cheeses";
            case BlockType.Duck: if (amount == 1) return "Duck"; return "Ducks";


            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped: if (amount == 1) return "Stripe Booster"; return "Stripe Boosters";
            case BlockType.PlusStriped: return "Stripe + Stripe";
            case BlockType.BigCross: return "Stripe + Bomb";
            case BlockType.SuperCandyBomb: return "Color Bomb + Bomb";
            case BlockType.SuperCandyStripe: return "Color Bomb + Stripe";
            case BlockType.UberSuperCandy: return "Color Bomb + Color Bomb";
            case BlockType.Coconut: return "Coconuts";

            case BlockType.Chocolate: return "Chocolates";
            case BlockType.Cage: return "Cages";
            case BlockType.Waffle: return "Waffles";
            case BlockType.Sushi: return "Sushi";
            case BlockType.Ice: return "Ice";
            case BlockType.ExpandingIce: return "Jam";
        }

        return blockType.ToString();
    }



    public string toCollectText
    {
        get
        {
            // For a goal of one Bomb, this gives "1 Bomb".
            string text = toCollect + " " + GetName(toCollect);
                   
            return text;
        }
    }

    public string remainingText
    {
        get
        {
            // Normal names do not vary with the amount, so a goal of 4 green blocks with 3
            // collected reads "1 Pears".
            string text = remaining + " " + GetName(remaining);
            
            return text;
        }
    }
}
