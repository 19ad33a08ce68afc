/*
 * Runs one resolution step directly on the live board state. It sets off cells waiting to explode
 * and fires electricity exits whose flow check succeeds. Only when neither of those happened does
 * it let spawners act. Execute returns whether anything was triggered, and outState hands back the
 * same object. The shape and origin helpers read the same state field, so they depend on Execute
 * having set it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoardActionMatchPop : IBoardAction
{
    BoardState state;
    BoardCommandMatch command;
    List<int> usedNodes;

    enum GroupShape
    {
        None,
        Horizontal,
        Vertical,
        Even,
        Box,
        LongHorizontal,
        LongVertical,
        Big
    }

    public BoardActionMatchPop(BoardCommandMatch command) {
        this.command = command;
    }

    public bool Execute(BoardState originalState) {
        bool matchFound = false;

        usedNodes = new List<int>();

        int cellsFilled = 0; //Counter for filled positions in the board
        int cellsNotEmpty = 0; //Counter for non empty cells in the board
        int cellsEmpty = 0; //Counter for empty cells in the board
        // There is no clone here: explosions and spawns are applied to the caller's own state.
        state = originalState;

        List<int> inertIndexes = null;
        List<List<int>> bonusGroups = new List<List<int>>();

        // Counted once per Execute call, before any cell is examined.
        state.matchCount++;
        for (int y = 0; y < state.height; y++) {
            for (int x = 0; x < state.width; x++) {
                int z = 1;
                if (state.IsEmpty(x, y, z)) {
                    cellsEmpty++;
                    continue;
                }
                cellsNotEmpty++;

                Cell currentCell = state.GetCell(x, y, z);
                // In a non-visual state, cells whose step is behind the goal's stepsMoved are left
                // out of this pass.
                if (!state.visual && currentCell.step < state.goal.stepsMoved) {
                    continue;
                }
                cellsFilled++;


                if (currentCell.action == CellActionType.ExplodeWait) {
                    if (inertIndexes == null) {
                        inertIndexes = new List<int>();
                    }
                    inertIndexes.Add(state.CellIndex(x, y, z));
                }
                else {
                    // In a visual state, a piece that is still moving (speed above 0) is not
                    // checked on this pass; Jokers are never checked.
                    if (state.visual && currentCell.visualData.speed > 0) {
                        continue;
                    }

                    if (currentCell.color == Colors.Joker) {
                        continue;
                    }

                    // An electricity exit with value 0 explodes from its own cell, with no delay,
                    // once CheckFlow succeeds for it.
                    if (currentCell.blockType == BlockType.ElectricityExit && currentCell.value == 0) {
                        List<int> electricGroup = new List<int>();

                        if (state.CheckFlow(x,y, electricGroup)) {
                            int electricOrigin = state.CellIndex(new Int3(x, y, 1));
                            state.ExplodeCell(electricOrigin, 0, CellActionType.ExplodeFromSuperCandySpecial);
                            matchFound = true;
                        }
                    }
                }
            }
        }

        if (inertIndexes != null) {
            // Shuffling randomizes the delay order. For example, three waiting cells start
            // exploding at 0, 0.1 and 0.2 seconds.
            UVUtil.Shuffle<int>(inertIndexes);

            if (!state.inBadabing) {
                for (int i = 0; i < inertIndexes.Count; i++) {
                    state.ExplodeCell(inertIndexes[i], i * .1f, CellActionType.ExplodeFirstWait);
                }
            }
            else {
                // While inBadabing is set, only one waiting cell per call is set off: the first
                // one after the shuffle.
                state.ExplodeCell(inertIndexes[0], .01f, CellActionType.ExplodeFirstWait);
            }
            matchFound = true;
        }

        // Spawners act only on a pass that triggered nothing else.
        if (!matchFound) {
            for (int x = 0; x < state.width; x++) {
                for (int y = 0; y < state.height; y++) {
                    if (state.AboutToSpawn(x, y)) {
                        // An empty layer-1 spot activates the spawner using the layer-0 cell. An
                        // occupied spot has its piece exploded after 0.3 seconds if that piece can
                        // be spawned on and is not already exploding.
                        if (state.IsEmpty(x, y, 1)) {
                            Cell cell = state.GetCell(x, y, 0);
                            state.ActivateSpawner(x, y, cell);
                            matchFound = true;
                        } else {
                            Cell cell = state.GetCell(x, y, 1);
                            if (cell.CanBeSapwnedOn() && !cell.IsExploding()) {
                                state.ExplodeCell(state.CellIndex(x, y, 1), .3f, CellActionType.ExplodeSpawner);
                                matchFound = true;
                            }
                        }
                    }
                }
            }
        }
        
        return matchFound;
    }

    public BoardState outState {
        get {
            return state;
        }
    }

    /// <summary>
    /// Classifies a group by its bounding box. Seven or more cells is Big regardless of layout.
    /// Otherwise, a span of exactly 1 on either axis is Box, an x span over 3 is LongHorizontal and
    /// a y span over 3 is LongVertical. Two spans above 1 give Even; otherwise the longer axis
    /// wins. For example, x 2..4 on one row gives spans 2 and 0, so Horizontal. Five in a row gives
    /// span 4, so LongHorizontal. An L covering x 2..4 and y 5..7 gives Even.
    /// </summary>
    GroupShape GetGroupShape(List<int> group) {
        if (group.Count >= 7) {
            return GroupShape.Big;
        }

        int minx = int.MaxValue;
        int maxx = int.MinValue;
        int miny = int.MaxValue;
        int maxy = int.MinValue;

        for (int i = 0; i < group.Count; i++) {
            int index = group[i];
            Int3 position = state.IndexToPosition(index);

            minx = Mathf.Min(minx, position.x);
            maxx = Mathf.Max(maxx, position.x);
            miny = Mathf.Min(miny, position.y);
            maxy = Mathf.Max(maxy, position.y);
        }

        if (Mathf.Abs(maxx - minx) == 1 || Mathf.Abs(maxy - miny) == 1) {
            return GroupShape.Box;
        } else if (Mathf.Abs(maxx - minx) > 3) {
            return GroupShape.LongHorizontal;
        } else if (Mathf.Abs(maxy - miny) > 3) {
            return GroupShape.LongVertical;
        }

        if (Mathf.Abs(maxx - minx) > 1 && Mathf.Abs(maxy - miny) > 1) {
            return GroupShape.Even;
        } else if (maxx - minx > maxy - miny) {
            return GroupShape.Horizontal;
        } else if (maxx - minx < maxy - miny) {
            return GroupShape.Vertical;
        } 

        return GroupShape.Even;
    }

    /// <summary>
    /// Returns the index holding the highest cell id. Ties keep the earliest entry, and an empty
    /// list returns 0.
    /// </summary>
    int GetNewestCell(List<int> indexes) {
        int latestId = -1000;
        int origin = 0;

        for (int i = 0; i < indexes.Count; i++) {
            int index = indexes[i];
            Cell newCell = state.GetCell(index);

            if (newCell.id > latestId) {
                latestId = newCell.id;
                origin = index;
            }
        }
        return origin;
    }

    int GetBonusCellOrigin(List<int> indexes) {
        int latestId = -1000;
        int origin = 0;

        for (int i = 0; i < indexes.Count; i++) {
            int index = indexes[i];
            Cell newCell = state.GetCell(index);

            // Because the test includes equality, ties on step go to the last entry in the list,
            // unlike GetNewestCell. An empty list returns 0.
            if (newCell.step > latestId || newCell.step == latestId) {
                latestId = newCell.step;
                origin = index;
            }
        }
        return origin;
    }
}
