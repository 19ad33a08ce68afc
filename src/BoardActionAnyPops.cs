/*
 * Lists every move the board offers on layer 1 and stores them on the any-matches command, and
 * also flags which edges can still feed new pieces. Execute works on a non-visual clone. Each cell
 * first goes through CheckFeeds and is then filtered. Special blocks add a lone pop plus a mix
 * option for each eligible neighbour, and same-color groups found by FindGroup add group pops. At
 * the end the field points back at the original state. Pop options that SameActionAs reports as
 * equal are merged with Combine before the list is handed to command.options.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoardActionAnyPops : IBoardAction
{
    /// <summary>
    /// Holds the clone during the scan. Execute ends by pointing it back at the state passed in, so
    /// outState returns that original object.
    /// </summary>
    BoardState state;
    /// <summary>
    /// Raw options from the last scan, before merging; only the merged list is given to the
    /// command.
    /// </summary>
    public List<Option> options;
    BoardCommandAnyMatches command;
    /// <summary>
    /// The four directions CheckFeeds tries. They are filled at the start of Execute, so CheckFeeds
    /// needs Execute to have run first.
    /// </summary>
    Int3[] gravities;

    public BoardActionAnyPops(BoardCommandAnyMatches command) {
        this.command = command;
    }


    public bool Execute(BoardState originalState) {
        gravities = new Int3[]{ Int3.up, Int3.down, Int3.left, Int3.right };
        // The scan runs on a clone, so FindGroup and the checks below never touch the visual
        // board.
        state = originalState.CloneToNonVisual();

        options = new List<Option>();

        // The feed flags are cleared once per scan. CheckFeeds only ever sets them to true, and a
        // flag that is already true stops further probing in its direction.
        command.downFeed = false;
        command.upFeed = false;
        command.leftFeed = false;
        command.rightFeed = false;

        List<int> visited = new List<int>();
        // Only layer 1 is searched for pieces.
        int z = 1;
        for (int x = 0; x < state.width; x++) {
            for (int y = 0; y < state.height; y++) {

                // Called before the mask and empty checks, so border cells that are masked or
                // empty still get their edge probed.
                CheckFeeds(x, y);

                if (state.IsMasked(x, y)) {
                    continue;
                }
                if (state.IsEmpty(x, y, z)) {
                    continue;
                }
                if (state.IsCaged(x, y)) {
                    continue;
                }

                Cell center = state.GetCell(x, y, z);
                if (!center.IsPoppable()) {
                    continue;
                }

                // A cell with nonzero connections is skipped as a centre here and as a mix
                // neighbour below.
                if (center.connections != 0) {
                    continue;
                }

                switch (center.blockType) {
                    case BlockType.HorizontalStriped:
                    case BlockType.VerticalStriped:
                    case BlockType.Bomb:
                    case BlockType.SuperCandy:
                        // A special block can always be popped alone, so it gets an Idle pop of
                        // size 1 with itself as both ends. The same cell may also get a group or
                        // special pop further down, and the merge step folds these together.
                        options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y, z), Option.Direction.Idle, Option.MatchType.Pop, 1, BlockType.Empty, center.color, center.color));
                        // Each neighbour is probed only inside the board: x > 0 keeps x - 1 in
                        // range, and the other three sides use the same guard pattern.
                        if (x > 0) do {
                            if (state.IsMasked(x - 1, y)) {
                                // Each direction is a do-while(false): these continues leave
                                // that direction only, so a blocked neighbour hides its own mix,
                                // not the other directions or the group pop.
                                continue;
                            }
                            if (state.IsEmpty(x - 1, y, z)) {
                                continue;
                            }
                            if (state.IsCaged(x - 1, y)) {
                                continue;
                            }
                            if (state.HasBarrierLineBetween(x, y, x - 1, y)) {
                                continue;
                            }
                            Cell left = state.GetCell(x - 1, y, z);
                            if (!left.IsMovable()) {
                                continue;
                            }
                            if (left.connections != 0) {
                                continue;
                            }

                            // A mix option records the centre first and the neighbour second, with
                            // the direction pointing from centre to neighbour and a size of 2.
                            if (center.CanMix(left)) {
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x - 1, y, z), Option.Direction.Left, Option.MatchType.Mix, 2, BlockType.Empty, center.color, left.color));
                            }
                        } while (false);

                        if (x < state.width - 1) do {
                            if (state.IsMasked(x + 1, y)) {
                                continue;
                            }
                            if (state.IsEmpty(x + 1, y, z)) {
                                continue;
                            }
                            if (state.IsCaged(x + 1, y)) {
                                continue;
                            }
                            if (state.HasBarrierLineBetween(x, y, x + 1, y)) {
                                continue;
                            }
                            Cell right = state.GetCell(x + 1, y, z);
                            if (!right.IsMovable()) {
                                continue;
                            }
                            if (right.connections != 0) {
                                continue;
                            }

                            if (center.CanMix(right)) {
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x + 1, y, z), Option.Direction.Right, Option.MatchType.Mix, 2, BlockType.Empty, center.color, right.color));
                            }
                        } while (false);

                        if (y > 0) do {
                            if (state.IsMasked(x, y - 1)) {
                                continue;
                            }
                            if (state.IsEmpty(x, y - 1, z)) {
                                continue;
                            }
                            if (state.IsCaged(x, y - 1)) {
                                continue;
                            }
                            if (state.HasBarrierLineBetween(x, y, x, y - 1)) {
                                continue;
                            }
                            Cell down = state.GetCell(x, y - 1, z);
                            if (!down.IsMovable()) {
                                continue;
                            }
                            if (down.connections != 0) {
                                continue;
                            }

                            if (center.CanMix(down)) {
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y - 1, z), Option.Direction.Down, Option.MatchType.Mix, 2, BlockType.Empty, center.color, down.color));
                            }
                        } while (false);

                        if (y < state.height - 1) do {
                            if (state.IsMasked(x, y + 1)) {
                                continue;
                            }
                            if (state.IsEmpty(x, y + 1, z)) {
                                continue;
                            }
                            if (state.IsCaged(x, y + 1)) {
                                continue;
                            }
                            if (state.HasBarrierLineBetween(x, y, x, y + 1)) {
                                continue;
                            }
                            Cell up = state.GetCell(x, y + 1, z);
                            if (!up.IsMovable()) {
                                continue;
                            }
                            if (up.connections != 0) {
                                continue;
                            }

                            if (center.CanMix(up)) {
                                options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y + 1, z), Option.Direction.Up, Option.MatchType.Mix, 2, BlockType.Empty, center.color, up.color));
                            }
                        } while (false);

                        break;
                }

                // Checked after the switch, so a special cell already taken into an earlier group
                // has still produced its own pop and mix options.
                if (visited.Contains(state.CellIndex(x, y, z))) {
                    continue;
                }

                List<int> group = new List<int>();
                // FindGroup fills group and adds its cells to visited, so later cells of the same
                // group do not add it again.
                state.FindGroup(center, x, y, z, group, visited);
                int origin = state.CellIndex(x, y, z);

                BlockType special = BlockType.Empty;
                // A group with at least BoardSettings.MATCH_COUNT cells gives one pop sized
                // group.Count. A smaller group yields a pop only when the centre itself is
                // special, and then it is sized 1.
                bool createBonus = group != null && group.Count >= BoardSettings.MATCH_COUNT;

                if (createBonus) {
                    options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y, z), Option.Direction.Idle, Option.MatchType.Pop, group.Count, special, center.color, Colors.Empty, origin, origin, group));
                }
                else if (center.IsSpecial() && center.IsPoppable()) {
                    options.Add(new Option(state.CellIndex(x, y, z), state.CellIndex(x, y, z), Option.Direction.Idle, Option.MatchType.Pop, 1, special, center.color, Colors.Empty, origin, origin, group));
                }
            }
        }

        // Restoring the original here means outState never exposes the scratch clone.
        state = originalState;

        // With no options, command.options is not assigned, so it keeps whatever it held;
        // Reshuffler reads null options as no moves.
        if (options.Count == 0) {
            return false;
        }

        List<Option> combinedOptions = new List<Option>();
        for (int i = 0; i < options.Count; i++) {

            // Mix options are kept as separate entries; only pops are merged.
            if (options[i].matchType != Option.MatchType.Pop) {
                combinedOptions.Add(options[i]);
                continue;
            }
            bool added = false;
            // The loop does not stop at the first hit, so a pop equal to several kept entries is
            // combined into each of them.
            for (int j = 0; j < combinedOptions.Count; j++) {
                if (combinedOptions[j].SameActionAs(options[i])) {
                    Option option = combinedOptions[j];
                    option.Combine(options[i]);
                    // The modified copy is stored back, so the list holds the combined value even
                    // if Option is a struct.
                    combinedOptions[j] = option; 
                    added = true;
                }
            } 

            if (!added) {
                combinedOptions.Add(options[i]);
            }
        }

        command.options = combinedOptions;

        return true;
    }

    bool CanMatch(int x, int y, int z, Colors color) {
        if (state.IsMasked(x, y)) {
            return false;
        }
        if (state.IsEmpty(x, y, z)) {
            return false;
        }
        if (state.IsCaged(x, y)) {
            return false;
        }

        Cell cell = state.GetCell(x, y, z);
        if (!cell.IsMovable()) {
            return false;
        }
        if (cell.connections != 0) {
            return false;
        }
        if (!cell.IsMatchable()) {
            return false;
        }
        if (cell.color == color) {
            return true;
        }
        return false;
    }

    public BoardState outState {
        get {
            return state;
        }
    }

    /// <summary>
    /// Sets a feed flag when a walk along one gravity, starting from this border cell, passes
    /// masked or movable cells and reaches an empty one. Interior cells return at once. A walk
    /// starts only where the outer neighbour (position - gravity) is off the board, so a corner
    /// cell can start in two directions. Masked cells are walked through unless a barrier line
    /// blocks the step. Caged cells, immovable cells and barrier lines end the walk.
    /// </summary>
    void CheckFeeds(int x, int y) {
        if (x != 0 && x != state.width - 1 && y != 0 && y != state.height - 1)  {
            return;
        }

        Int3 position = new Int3(x, y, 1);
        for (int i = 0; i < gravities.Length; i++) {
            Int3 currentPosition = position;
            Int3 gravity = gravities[i];

            // Each gravity maps to the opposite-named flag: up sets downFeed, down sets upFeed,
            // left sets rightFeed and right sets leftFeed. Once a flag is set, that direction is
            // not probed again for later cells.
            if (gravity == Int3.up && command.downFeed) {
                continue;
            }

            if (gravity == Int3.down && command.upFeed) {
                continue;
            }

            if (gravity == Int3.left && command.rightFeed) {
                continue;
            }

            if (gravity == Int3.right && command.leftFeed) {
                continue;
            }

            // The walk starts only when the cell behind this one along gravity is off the board,
            // that is, when this cell sits on the edge that pieces would enter from.
            if (!state.InBounds(currentPosition - gravity)) {
                while (state.InBounds(currentPosition)) {
                    if (state.IsMasked(Mathf.RoundToInt(currentPosition.x), Mathf.RoundToInt(currentPosition.y))) {
                        if (state.HasBarrierLineBetween(currentPosition + gravity, currentPosition)) {
                            break;
                        }
                        currentPosition += gravity;
                        continue;
                    }

                    // The barrier test uses the starting cell and its outer neighbour, so a
                    // barrier on the board edge blocks the feed however far the walk went.
                    if (state.IsEmpty(currentPosition) && !state.HasBarrierLineBetween(position - gravity, position)) {
                        if (gravity == Int3.up) {
                            command.downFeed = true;
                        }
                        else if (gravity == Int3.down) {
                            command.upFeed = true;
                        }
                        else if (gravity == Int3.left) {
                            command.rightFeed = true;
                        }
                        else if (gravity == Int3.right) {
                            command.leftFeed = true;
                        }
                        break;
                    }
                    
                    if (state.IsCaged(currentPosition)) {
                        break;
                    }

                    if (!state.GetCell(currentPosition).IsMovable()) {
                        break;
                    }

                    // Tests the line between the next cell and this one, so the walk never crosses
                    // a barrier into its next step.
                    if (state.HasBarrierLineBetween(currentPosition + gravity, currentPosition)) {
                        break;
                    }

                    currentPosition += gravity;
                }
            }

        }
    }
}
