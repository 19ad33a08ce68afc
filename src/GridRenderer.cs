/*
 * Builds a board's visuals from a BoardState: masked cells get mask tiles under a separate "Masks"
 * root, and every other checkerboard cell gets a fill tile. At each grid corner, a tile is placed
 * whose sprite comes from a 4-bit code of which adjacent cells are unmasked. Every created
 * transform is recorded in grid, and Clear destroys both this object and the mask root.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridRenderer : MonoBehaviour
{

    public List<Transform> grid;
    GameObject masks;

    public void DrawGrid(BoardState state)
    {
        grid = new List<Transform>();
        masks = new GameObject("Masks");
        masks.transform.position = Vector3.zero;

        // Both loops run to height and width inclusive so the outer row and column of corners are
        // visited; cell tiles themselves are guarded by InBounds.
        for (int y = 0; y <= state.height; y++)
        {

            for (int x = 0; x <= state.width; x++)
            {
                if (state.InBounds(x, y, 1))
                {
                    if (state.IsMasked(x, y))
                    {
                        GameObject tile = (GameObject)Instantiate(LevelData.instance.mask, new Vector3(x, y, 3), Quaternion.identity);
                        tile.transform.Rotate(new Vector3(0, 180, 0));
                        tile.transform.parent = masks.transform;
                        grid.Add(tile.transform);

                        bool belowMasked = state.InBounds(x, y + 1, 1) && state.IsMasked(x, y + 1);
                        bool aboveMasked = state.InBounds(x, y - 1, 1) && state.IsMasked(x, y - 1);
                        // With one masked vertical neighbour, the tile shrinks to 0.9 and shifts
                        // 0.05 toward it. With aboveMasked, for example, the bottom edge stays at
                        // y-0.5 and the top edge drops to y+0.4.
                        if (belowMasked && aboveMasked)
                        {
                            tile.transform.localScale = Vector3.one;
                        }
                        else if (aboveMasked)
                        {
                            tile.transform.localScale = new Vector3(1, .9f, 1);
                            tile.transform.position += (Vector3.down * .05f);
                        }
                        else if (belowMasked)
                        {
                            tile.transform.localScale = new Vector3(1, .9f, 1);
                            tile.transform.position += (Vector3.up * .05f);
                        }
                    }
                    else if (y % 2 == x % 2)
                    {
                        GameObject cell = (GameObject)Instantiate(LevelData.instance.gridCellPrefab, new Vector3(x, y, -10.1f), Quaternion.identity);
                        cell.transform.parent = transform;
                        grid.Add(cell.transform);

                        SpriteRenderer r = cell.GetComponent<SpriteRenderer>();
                        r.sprite = LevelData.instance.gridCells[0];
                    }
                }

                // The corner at (x-0.5, y-0.5) touches cells (x-1,y), (x,y), (x-1,y-1) and
                // (x,y-1); each flag needs that cell to exist and be unmasked.
                bool left = x > 0 && y < state.height && !state.IsMasked(x - 1, y);
                bool upLeft = x > 0 && y > 0 && !state.IsMasked(x - 1, y - 1);
                bool right = x < state.width && y < state.height && !state.IsMasked(x, y);
                bool upRight = x < state.width && y > 0 && !state.IsMasked(x, y - 1);

                // Left and upRight unmasked give 1|8 = 9, selecting gridCells[9]; codes span 0 to
                // 15.
                int code = (System.Convert.ToInt32(left)) | (System.Convert.ToInt32(right) << 1) | (System.Convert.ToInt32(upLeft) << 2) | (System.Convert.ToInt32(upRight) << 3);

                if (code != 0)
                {
                    GameObject cell = (GameObject)Instantiate(LevelData.instance.gridCellPrefab, new Vector3(x - .5f, y - .5f, -10), Quaternion.identity);
                    cell.transform.parent = transform;
                    grid.Add(cell.transform);

                    SpriteRenderer r = cell.GetComponent<SpriteRenderer>();
                    r.sprite = LevelData.instance.gridCells[code];
                }
            }
        }

        // Runs after every mask tile is parented under masks.
        StaticBatchingUtility.Combine(masks);
    }

    public void Clear()
    {
        Destroy(this.gameObject);
        // masks is a separate root rather than a child, so it must be destroyed on its own.
        Destroy(masks);
    }
}
