/*
 * Holds a tile-matching board as one flat Cell array split into four stacked layers of
 * width×height cells, and turns coordinates into indices for every layer-specific query: mask,
 * cages, jelly, exits and barriers. Line, bomb and colour-wide effects do not remove cells. They
 * set an action, delay and score on each affected cell and write it back through SetCell, which
 * stamps the current step and, on visual boards, records where each id lives. HandleCellBeforeDead
 * sends a dying special piece to the matching effect, and those effects may call HandleLineCell,
 * ExplodeJelly and ExplodeCell in turn. Flood searches (FindGroup, GetMatch, CheckFlow,
 * GetConnectedGroup) read the same layers to find matches, electric paths and linked pieces.
 * Because the type is a struct, copies share the cells array until Clone gives them their own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Assigning or passing this struct by value copies its scalar fields, but cells, cellIndexes,
/// pathMap and feedElements stay shared references. Cell writes made through a copy therefore reach
/// the original, while flags such as expandIce do not. FeedCell passes ref this for that reason.
/// </summary>
public struct BoardState{
	public Cell[] cells;
	/// <summary>
	/// Maps a cell id to its flat index. Only SetCell fills it, and only on visual boards. Entries
	/// are never removed, so GetCellIndexById checks an entry before trusting it.
	/// </summary>
	public Dictionary<int,int> cellIndexes;
	public Goal goal;
	public int width;
	public int height;
	
	/// <summary>
	/// Cells per layer, set only by the size setter as the total divided by depth.
	/// </summary>
	public int layerSize;
	private static int DYNAMIC_LAYERS = 4;
	public int depth{
		get{
			return DYNAMIC_LAYERS;
		}
	}
	public int size{
		get{
			return cells.Length;	
		}
		// The value is a total cell count that is rounded down to whole layers. For example, 100
		// gives layerSize 25 and 100 cells, but 102 also gives 100 cells, so size then reads back
		// 100. Every cell is built with the current visual flag, so visual must be set before
		// size.
		set{
			layerSize = value/depth;
			this.cells = new Cell[layerSize * DYNAMIC_LAYERS];
			for(int i = 0; i < cells.Length; i++){
				cells[i] = new Cell(this.visual);
			}
		}
	}

	/// <summary>
	/// Inclusive bounding box of the unmasked columns and rows, filled by GetBounds and read by
	/// InBoundingBox.
	/// </summary>
	public int minX;
	public int minY;
	public int maxX;
	public int maxY;
	/// <summary>
	/// Direction that CellBelow steps in. It also decides whether a striped piece fires a row or a
	/// column in HandleCellBeforeDead.
	/// </summary>
	public Int3 gravity;
#region Required For Visuals
	public bool isRotating;
	public bool blockAllRotations;
	public bool disableReshuffler;
	public bool possibleStep;
	public bool stopFeed;
	public int lastCellId;
	public bool random;
	public bool inReshuffle;
	public bool inBadabing;
	public int colors;
	public LevelFeedElement[] feedElements;
	public DateTime lastBadabing;

	public bool visual;
#endregion

	public int randCount;
	public int matchCount;
	/// <summary>
	/// Cleared by CheckExpandersBeforeCellExplodes when a chocolate or expanding-ice cell is set to
	/// explode. Nothing in this file sets them true.
	/// </summary>
	public bool expandBubblegum;
	public bool expandIce;
	public int initialDucksHeight;
	public int deltaSteps;
	public int[] pathMap;
	/// <summary>
	/// Scratch list overwritten on every ExplodeNeighbors call.
	/// </summary>
	private List<Int3> neighbors;

#region Index to Position Conversion
	/// <summary>
	/// Layer-major, then row-major. With width and height 9, (2,3,1) gives 1·81 + 3·9 + 2 = 110.
	/// There is no range check, so x = width lands on x = 0 of the next row.
	/// </summary>
	public int CellIndex(int x, int y, int z = (int)GridLayers.Normal){
		var index = (z*height*width) + (y*width) + x;
		return index;
	}
	public int CellIndex(Int3 v){
		return CellIndex(v.x,v.y,v.z);
	}
	/// <summary>
	/// Inverse of CellIndex. With width and height 9, index 110 gives z = 110/81 = 1, remainder 29,
	/// y = 29/9 = 3, x = 29%9 = 2.
	/// </summary>
	public Int3 IndexToPosition(int i){
		int z = i / (this.height*this.width);
		int y = (i % (this.height*this.width)) / this.width;
		int x = (i % (this.height*this.width)) % this.width;
		var res = new Int3(x,y,z);
		return res;
	}
#endregion

#region Cell Accessors and Modifiers
	public bool IsEmpty(int i){
		return cells[i].blockType == BlockType.Empty;
	}
	public bool IsEmpty(int x, int y, int z){
		return IsEmpty(CellIndex(x,y,z));
	}
	public bool IsEmpty(Int3 v3){
		return IsEmpty(v3.x,v3.y,v3.z);
	}
	public int dynamicSize{
		get{
			return this.cells.Length;
		}
	}
	public Cell GetCell(int i){
		return cells[i];
	}
	/// <summary>
	/// Only the column and row of the index matter, so an index on any layer reports the mask of
	/// its square, which is held as colour Mask on the Masked layer.
	/// </summary>
	public bool IsMasked(int i){
		var pos = IndexToPosition(i);
		return IsMasked(pos.x,pos.y);
	}
	public bool IsMasked(int x, int y){
		var z = (int)GridLayers.Masked;
		return cells[CellIndex(x,y,z)].color == Colors.Mask;
	}
	public bool IsMasked(Int3 v3){
		return IsMasked(v3.x,v3.y);
	}
	/// <summary>
	/// The spawner lives on layer 0. It fires only while its flag is unset, its step delay has been
	/// reached and it has spawns left.
	/// </summary>
	public bool AboutToSpawn(int x, int y){
		var spawner = this.GetCell(x,y,0);

		if(spawner.blockType == BlockType.Spawner && spawner.flag == false && spawner.stepsDelay <= this.goal.stepsMoved && spawner.spawnAmount > 0){
			return true;
		}
		return false;
	}
	public bool IsIngridientExit(int i){
		var pos = IndexToPosition(i);
		return IsIngridientExit(pos.x,pos.y);
	}
	/// <summary>
	/// Exit markers are stored on the Masked layer, not on the piece layer.
	/// </summary>
	public bool IsIngridientExit(int x, int y){
		var z = (int)GridLayers.Masked;
		return cells[CellIndex(x,y,z)].blockType == BlockType.DuckExit;
	}
	public bool IsCaged(int i){
		var pos = IndexToPosition(i);
		return IsCaged(pos.x,pos.y);
	}
	public bool IsCaged(Int3 v3){
		return IsCaged(v3.x,v3.y);
	}
	/// <summary>
	/// Whatever layer is passed in, the lock is read from layer 0.
	/// </summary>
	public bool IsGridLocked(Int3 v3){
		v3.z = 0;
		var cell = GetCell(v3);
		if(cell.IsEmpty()){
			return false;
		}
		return cell.blockType == BlockType.GridLock;
	}
	/// <summary>
	/// A cage that is already exploding no longer counts, so effects queued after its break can
	/// reach the piece beneath.
	/// </summary>
	public bool IsCaged(int x, int y){
		if(IsEmpty(x,y,(int)GridLayers.Cages)){
			return false;
		}
		var cage = GetCell(x,y,(int)GridLayers.Cages);
		return cage.IsCage() && !cage.IsExploding();
	}
	public Cell GetCage(int x, int y){
		var layer = (int)GridLayers.Cages;
		return GetCell(x,y,layer);
	}
	public Cell GetCage(Int3 v3){
		v3.z = (int)GridLayers.Cages;
		return GetCell(v3);
	}
	public Cell GetCage(int i){
		var pos = IndexToPosition(i);
		return GetCage(pos);
	}

	public Cell GetCell(Int3 v3){
		return GetCell(CellIndex(v3.x,v3.y,v3.z));
	}
	public Cell GetCell(int x, int y, int z){
		return GetCell(CellIndex(x,y,z));
	}
	public void SetCell(int x, int y, int z, Cell cell){
		SetCell(CellIndex(x,y,z),cell);
	}
	public void SetCell(int i,GridLayers layer, Cell cell){
		var pos = IndexToPosition(i);
		SetCell(CellIndex(pos.x,pos.y,(int)layer),cell);
	}
	/// <summary>
	/// The write path that the overloads share. It records the id's index on visual boards,
	/// creating the dictionary on first use, and stamps the current step, cast to sbyte. Code that
	/// writes cells[] directly skips both of these.
	/// </summary>
	public void SetCell(int i, Cell cell){
		if(this.visual){
		if(this.cellIndexes == null){
			this.cellIndexes = new Dictionary<int, int>();
		}
			this.cellIndexes[(int)cell.id] = i;
		}
		cell.step = (sbyte)goal.stepsMoved;
		cells[i] = cell;
	}
	public void SetCell(Int3 v3,Cell cell){
		SetCell(CellIndex(v3.x,v3.y,v3.z),cell);
	}
#endregion
#region Cell Searchers
	/// <summary>
	/// Returns Cell.Empty() when no cell in any layer has the id.
	/// </summary>
	public Cell GetCellById(int cellId) {
		var index = GetCellIndexById(cellId);
		if (index >= 0)
			return GetCell(index);
		return Cell.Empty();
	}

	/// <summary>
	/// The map can point at an index whose cell has since been overwritten, because SetCell never
	/// removes old entries, so its index is taken only while the cell there still has the id.
	/// Returns -1 when the id is found nowhere.
	/// </summary>
	public int GetCellIndexById(int cellId) {
		if (this.cellIndexes != null && this.cellIndexes.ContainsKey(cellId) && GetCell(this.cellIndexes[cellId]).id == cellId) {
			return this.cellIndexes[cellId];
		}
		// Fallback linear scan over all layers; the lowest index with the id wins.
		for (int i = 0; i < size; i++) {
			if (GetCell(i).id == cellId)
				return i;
		}
		return -1;
	}
#endregion
#region Cell Handling
	// Instance Methods
	public BoardState Clone() {
		// Struct copy: scalar fields are copied, but references such as cellIndexes and pathMap
		// stay shared with the source; a visual clone gets its own cellIndexes, as its SetCell
		// writes them.
		var clone = this;
		if (this.cells != null) {
			if (!clone.visual) {
				// A non-visual clone copies the array with Array.Clone, while a visual clone calls
				// Cell.Clone on each element. A visual clone also gets its own copy of the id map,
				// so its writes do not change the source's map.
				clone.cells = (Cell[])this.cells.Clone();
			} else {
				clone.cells = new Cell[this.cells.Length];
				for (int i = 0; i < this.cells.Length; i++)
					clone.cells[i] = this.cells[i].Clone();
				if (this.cellIndexes != null)
					clone.cellIndexes = new Dictionary<int, int>(this.cellIndexes);
			}
		}
		// feedElements must be non-null here, since Clone is called on it unconditionally.
		clone.feedElements = (LevelFeedElement[])this.feedElements.Clone();
		clone.goal = this.goal.Clone();
		return clone;
	}

	/// <summary>
	/// Clears visual on this instance only for the duration of Clone, so the copy takes the plain
	/// array-copy path and keeps visual false. Its SetCell therefore never writes an id map. The
	/// flag is restored before returning.
	/// </summary>
	public BoardState CloneToNonVisual() {
		var temp = this.visual;
		this.visual = false;
		var clone = this.Clone ();
		this.visual = temp;
		return clone;
	}

	/// <summary>
	/// True for a default struct whose size has never been set.
	/// </summary>
	public bool isNull{
		get {
			return cells == null;
		}
	}
#endregion
#region Boundaries
	public bool InBounds(int i){
		return InBounds(IndexToPosition(i));
	}
	/// <summary>
	/// Each Clamp comparison is an inclusive range test: x in 0..width-1, y in 0..height-1, z in
	/// 0..depth-1.
	/// </summary>
	public bool InBounds(int x, int y, int z = (int)GridLayers.Normal){
		if(Mathf.Clamp(x,0,width-1) != x){
			return false;
		}
		if(Mathf.Clamp(y,0,height-1) != y){
			return false;
		}
		if(Mathf.Clamp(z,0,(this.depth-1)) != z){
			return false;
		}
		return true;
	}
	/// <summary>
	/// Inclusive test against the box from GetBounds. When every square is masked, min exceeds max
	/// and every point tests false.
	/// </summary>
	public bool InBoundingBox(int x, int y){
		if(Mathf.Clamp(x,minX,maxX) != x){
			return false;
		}
		if(Mathf.Clamp(y,minY,maxY) != y){
			return false;
		}
		return true;
	}
#endregion
#region Gravity
	/// <summary>
	/// Steps from the given cell along gravity, skipping masked squares. It returns Cell.Empty() if
	/// the walk leaves the board or stops on an empty cell. With gravity (0,-1,0) from (3,5), the
	/// search starts at (3,4) and moves to (3,3) while (3,4) is masked.
	/// </summary>
	public Cell CellBelow(int x, int y, int z){
		var pos = new Int3(x,y,z);
		var cellPos = (pos + gravity);
		while (InBounds(cellPos) && IsMasked(cellPos.x, cellPos.y)) {
			cellPos = (cellPos + gravity);
		}
		if(!InBounds(cellPos)){
			return Cell.Empty();
		}
		if(IsEmpty(cellPos)){
			return Cell.Empty();
		}
		var result = GetCell(cellPos);
		return result;
	}
	public bool InBounds(Int3 v3){
		if(InBounds(v3.x,v3.y,v3.z)){
			return true;
		}
		return false;
	}
#endregion

	#region Connected Candy Logic
    /// <summary>
    /// Returns the four orthogonal neighbours without any bounds filtering; callers run InBounds
    /// themselves.
    /// </summary>
    public List<Int3> GetNeighbors(Int3 source) {
        var neighbours = new List<Int3>();
        neighbours.Add(source + Int3.left);
        neighbours.Add(source + Int3.right);
        neighbours.Add(source + Int3.up);
		neighbours.Add(source + Int3.down);
        return neighbours;
    }

    /// <summary>
    /// Returns the flat indices of the (2n+1)-square centred on the source, on the source's layer
    /// and including the source itself, minus off-board squares. For n = 2 that is up to 25
    /// indices.
    /// </summary>
    public List<int> GetRing(int sourceIndex, int n) {
        var sourcePos = IndexToPosition(sourceIndex);
        // The range is closed: with n=1 the loops cover x-1..x+1 and y-1..y+1, the 3x3 block
        // around the cell.
        var from = sourcePos + (Int3.left + Int3.down) * n;
        var to = sourcePos + (Int3.right + Int3.up) * n;
        var ring = new List<int>();
        for (int x = from.x; x <= to.x; x++)
            for (int y = from.y; y <= to.y; y++)
            {
                var i = CellIndex(new Int3(x, y, from.z));
                // Coordinates are checked before the flat index is used, so an x outside the row
                // cannot wrap into a neighbouring row.
                if (InBounds(x, y, from.z))
                    ring.Add(i);
            }
        return ring;
    }

	public List<int> GetCellsWithColor(Colors color){
		return GetCellsWithColor(color,false);
	}
    /// <summary>
    /// Scans the Normal layer column by column and returns flat indices of cells with exactly this
    /// colour that ShouldExplodeWithSuperCandy accepts. Cells under an ice cage are left out unless
    /// alsoCages is true; cells under other cages are always kept.
    /// </summary>
    public List<int> GetCellsWithColor(Colors color, bool alsoCages) {
		var result = new List<int>();

		int z = (int)GridLayers.Normal;
		for (int x = 0; x < this.width; x++)
		for (int y = 0; y < this.height; y++) {
			if(IsEmpty(x,y, z)){
				continue;
			}
			if(IsCaged(x,y)){
                if (GetCage(x, y).IsIce() && !alsoCages) {
					continue;
				}
			}
			var lCell = GetCell(x,y,z);
			if(lCell.ShouldExplodeWithSuperCandy() && lCell.color == color){
				result.Add(CellIndex(x,y,z));
			}
		}
		return result;
	}
	
	/// <summary>
	/// Same filter as GetCellsWithColor, but returns the cells' ids instead of their indices.
	/// </summary>
	public List<int> GetCellsIdWithColor(Colors color, bool alsoCages = false) {
		var result = new List<int>();

		int z = (int)GridLayers.Normal;
		for (int x = 0; x < this.width; x++)
		for (int y = 0; y < this.height; y++) {
			if(IsEmpty(x,y, z)){
				continue;
			}
			if(IsCaged(x,y)){
                if (GetCage(x, y).IsIce() && !alsoCages) {
					continue;
				}
			}
			var lCell = GetCell(x,y,z);
			if(lCell.ShouldExplodeWithSuperCandy() && lCell.color == color){
				result.Add((int)lCell.id);
			}
		}
		return result;
	}
	
	/// <summary>
	/// Marks one cell hit by a line and returns whether the line may continue past it. A caged
	/// square gets a break-cage action on its Normal-layer cell unless that cell is already waiting
	/// to explode. An empty, already exploding or line-immune cell lets the line pass unchanged,
	/// apart from any jelly underneath.
	/// </summary>
	public bool HandleLineCell(int x,int y, float actionDelay, Colors originColor){
		if(this.IsCaged(x,y)){
			var lCage = GetCell(x,y,(int)GridLayers.Normal);
			
			if(lCage.action == CellActionType.ExplodeWait)
			{
				return !lCage.ShouldBlockLine();
			}
			
			lCage.action = PostExplodeCageAction(CellActionType.ExplodeFromLine);
			lCage.actionDelay = actionDelay;
			SetCell(x,y,(int)GridLayers.Normal, lCage);
			return !lCage.ShouldBlockLine();
		} else {
			var z = (int)GridLayers.Normal;
			
			// Jelly under an empty square is still hit, and the line continues.
			if (IsEmpty(x, y, z)) {
				ExplodeJelly(x, y, actionDelay);
				return true;
			}
			
			var lCell = GetCell(x,y,z);
			
			if(lCell.ShouldExplodeJelly()){
				ExplodeJelly(x,y,actionDelay);
			}
			
			if(lCell.IsExploding()){
				return true;
			}
			if(!lCell.ShouldExplodeWithLine()){
				return true;
			}
			// A super candy takes the line's colour in value. A waffle with layers left advances
			// instead of exploding. A copycat records the colour that its later death in
			// HandleCellBeforeDead reads back.
			if(lCell.blockType == BlockType.SuperCandy){
				lCell.action = CellActionType.ActivateSuperCandy;
				lCell.value = (byte)originColor;
			}else if(lCell.blockType == BlockType.Waffle){
				if(lCell.value > 0){
					lCell.action = CellActionType.WaffleAdvance;
				} else {
					lCell.action = CellActionType.ExplodeFromLine;
					lCell.score = (ushort)ScoringFactory.Get().GetScore(lCell,this.matchCount);
				}
			}else if(lCell.blockType == BlockType.Copycat){
				lCell.action = CellActionType.ExplodeFromLine;
				lCell.value = (byte)originColor;
			} else {
				lCell.action = CellActionType.ExplodeFromLine;
				lCell.score = (ushort)ScoringFactory.Get().GetScore(lCell,this.matchCount);
			}
			lCell.actionDelay = actionDelay;
			this.CheckExpandersBeforeCellExplodes(lCell);
			SetCell(x,y,z,lCell);
			// The cell has already been marked above, so a blocking piece is hit itself and only
			// the cells beyond it are spared.
			if(lCell.ShouldBlockLine()){
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// Overwrites whatever is at the index, on any layer, with a placeholder that has a new id and
	/// is set to explode as a match after the given time.
	/// </summary>
	public void AddPlaceHolder(int index, float time)
	{
        var placeholder = new Cell(this.visual);
		placeholder.blockType = BlockType.PlaceHolder;
		placeholder.id = CellIdGenerator.GetId();
		placeholder.actionDelay = time;
		placeholder.action = CellActionType.ExplodeMatch;
		SetCell(index, placeholder);
	}
	
	/// <summary>
	/// The line takes the colour of the origin's Normal-layer cell.
	/// </summary>
	public void ExplodeHorizontalLine(int originX, int y, float delay){
		var originCell = GetCell(originX,y,(int)GridLayers.Normal);
		this.ExplodeHorizontalLine(originX,y, delay,originCell.color);
	}
	
	/// <summary>
	/// Walks right and then left from the origin, leaving out the origin cell itself. Each
	/// direction stops on its own at the first blocking cell. A cell's delay grows with distance:
	/// for origin 4, the cell at x = 7 gets delay + 3·LINE_DELAY_FACTOR. Sounds play once, at the
	/// base delay.
	/// </summary>
	public void ExplodeHorizontalLine(int originX, int y, float delay, Colors color){
		Colors lColor = color;
		for(int x = originX + 1; x < width; x++){
			float actionDelay = Mathf.Abs(originX-x) * LevelData.LINE_DELAY_FACTOR;
			if(!HandleLineCell(x,y,delay + actionDelay, lColor)){
				break;
			}
		}
		for(int x = originX - 1; x >= 0; x--){
			float actionDelay = Mathf.Abs(originX-x) * LevelData.LINE_DELAY_FACTOR;
			if(!HandleLineCell(x,y,delay + actionDelay,lColor)){
				break;
			}
		}
		this.PlaySound(SoundEvent.HorizontalLine, 1, delay);
		this.PlaySound(SoundEvent.LineExplode, 1, delay);
	}
	
	public void ExplodeVerticalLine(int x, int originY, float delay){
		var originCell = GetCell(x,originY,(int)GridLayers.Normal);
		this.ExplodeVerticalLine(x,originY, delay,originCell.color);
	}
	
	/// <summary>
	/// Column version of ExplodeHorizontalLine: up first, then down, with the same distance-scaled
	/// delays and separate stops.
	/// </summary>
	public void ExplodeVerticalLine(int x, int originY, float delay, Colors color){
		Colors lColor = color;
		for(int y = originY + 1; y < height; y++){
			float actionDelay = Mathf.Abs((float)originY-(float)y) * LevelData.LINE_DELAY_FACTOR;
			if(!HandleLineCell(x,y,delay + actionDelay,lColor)){
				break;
			}
		}
		for(int y = originY - 1; y >= 0; y--){
			float actionDelay = Mathf.Abs((float)originY-(float)y) * LevelData.LINE_DELAY_FACTOR;
			if(!HandleLineCell(x,y,delay + actionDelay,lColor)){
				break;
			}
		}
		this.PlaySound(SoundEvent.VerticalLine, 1, delay);
		this.PlaySound(SoundEvent.LineExplode, 1, delay);
	}
	
	public void ExplodeBomb(int x, int y, int n, float delayF, bool square = true){
		ExplodeBomb(x,y,n,delayF,square,false);
	}
	
	/// <summary>
	/// Covers the square of radius n around (x,y) on layers 0 and 1. Diagonal keeps only squares
	/// where |dx| = |dy|, the centre and the diagonal squares. Delay per square is the base plus a
	/// per-step time, using BOMB_DELAY_TIME below radius 9 and UBERSUPERBOMB_DELAY_TIME from 9 up,
	/// times the larger offset for square shape or the offset sum otherwise. With n = 1 and square
	/// false, (x+1,y-1) gets 2 steps; with square true it gets 1.
	/// </summary>
	public void ExplodeBomb(int x, int y, int n, float delayF, bool square, bool diagonal){
		for(int z = 0;z < 2;z++){
        	for (int i = x - n; i <= x + n; i++) {
            	for (int j = y - n; j <= y + n; j++) {
                    if (!InBounds(i, j, z)) {
                        continue;
                    }
					if(diagonal && Mathf.Abs(x-i) != Mathf.Abs(y-j)){
						continue;
					}
					float delay = delayF;
					if(n < 9){
						if(square){
							delay = delayF + LevelData.BOMB_DELAY_TIME*Mathf.Max(Mathf.Abs(x-i),Mathf.Abs(y-j));
						} else {
							delay = delayF + LevelData.BOMB_DELAY_TIME*(Mathf.Abs(x-i)+Mathf.Abs(y-j));
						}
					} else {
						if(square){
							delay = delayF + LevelData.UBERSUPERBOMB_DELAY_TIME * Mathf.Max(Mathf.Abs(x-i),Mathf.Abs(y-j));
						} else {
							delay = delayF + LevelData.UBERSUPERBOMB_DELAY_TIME*(Mathf.Abs(x-i)+Mathf.Abs(y-j));
						}
					}
					// The cage test uses only x and y, so on each of the two layer passes a caged
					// square re-marks its Normal-layer cell and skips the piece.
					if(IsCaged(i,j)){
						var cage = GetCell(i,j,(int)GridLayers.Normal);
						cage.action = PostExplodeCageAction(CellActionType.ExplodeFromBomb);
						cage.actionDelay = delay;
						SetCell(i,j,(int)GridLayers.Normal, cage);
						continue;
					}
					if(IsEmpty(i,j,z)){
						ExplodeJelly(i,j,delay);
						continue;
					}
					var lCell = GetCell(i,j,z);
					if(lCell.ShouldExplodeJelly()){
						ExplodeJelly(i,j,delay);
					}
					
					// A super candy is activated with the centre's colour before the exploding
					// check, so it is re-marked even if it was already queued.
					if(lCell.blockType == BlockType.SuperCandy){
						var initialCell = GetCell(x, y, (int)GridLayers.Normal);
						lCell.action = CellActionType.ActivateSuperCandy;
						lCell.value = (byte)initialCell.color;
						SetCell(i,j,z, lCell);
						continue;
					}
					
					if(lCell.IsExploding()){
						continue;
					}
					if(!lCell.ShouldExplodeWithBomb()){
						continue;
					}
					if(lCell.blockType == BlockType.Waffle && lCell.value > 0){
						lCell.action = CellActionType.WaffleAdvance;
						this.SetCell(i,j,z, lCell);
						continue;
					}
					// Radius 9 and above counts as a super-candy special explosion; in this file
					// only UberSuperCandy calls with 9.
					if(n < 9){
						lCell.action = CellActionType.ExplodeFromBomb;
					}else{
						lCell.action = CellActionType.ExplodeFromSuperCandySpecial;
					}
					if(lCell.blockType == BlockType.Copycat){
						lCell.value = (byte)this.GetCell(x,y,(int)GridLayers.Normal).color;
					}
					lCell.actionDelay = delay;
					lCell.score = (ushort)ScoringFactory.Get().GetScore(lCell,this.matchCount);
					this.CheckExpandersBeforeCellExplodes(lCell);

					SetCell(i,j,z, lCell);
				}
			}
		}
		this.PlaySound(SoundEvent.BombExplode);
	}
	
	/// <summary>
	/// The new piece's colour is the layer-1 cell's colour byte plus one, modulo 6. A byte of 2
	/// gives 3, and 5 wraps to 0. The piece is placed on layer 2 through the shorter overload.
	/// </summary>
	public void CreateShellInCell ( int x, int y ) {
		var cage = GetCell ( x, y, 1 );
		CreatePieceInCell ( x, y, BlockType.Basic, (Colors)(((byte)cage.color+1)%6), 0 );
	}

	/// <summary>
	/// Always places the piece on layer 2.
	/// </summary>
	public void CreatePieceInCell(int x, int y,BlockType blockType, Colors color, byte value){
		CreatePieceInCell(x,y,2,blockType,color,value);
	}
    /// <summary>
    /// Builds a fresh piece with a new id, the current step and a CreateInCell action. On visual
    /// boards it starts and ends at its own square with stopTime -1. The piece is written through
    /// SetCell, and the goal is then told about it.
    /// </summary>
    public void CreatePieceInCell(int x, int y, int z, BlockType blockType, Colors color, byte value) {
        var pieceInCell = new Cell(this.visual);
        pieceInCell.id = CellIdGenerator.GetId();
        pieceInCell.color = color;
        pieceInCell.value = value;
        pieceInCell.step = (sbyte)this.goal.stepsMoved;
        pieceInCell.action = CellActionType.CreateInCell;
		if(this.visual){
			pieceInCell.visualData.currentPosition = new Vector3(x,y,z);
			pieceInCell.visualData.goalPosition = new Vector3(x,y,z);
			pieceInCell.visualData.stopTime = -1;
		}
        pieceInCell.blockType = blockType;
        SetCell(x, y, z, pieceInCell);
		goal.Created(pieceInCell);
	}
	
	public void ExplodeJelly(int i, float delay){
		var pos = IndexToPosition(i);
		ExplodeJelly(pos.x,pos.y,delay);
	}
	
	/// <summary>
	/// Does nothing unless the Jelly layer holds a jelly cell. Above 1 the jelly advances a layer.
	/// At 1 or below it is removed, unless it is already exploding, in which case nothing is
	/// written. Either way the jelly is scored and written back.
	/// </summary>
	public void ExplodeJelly(int x, int y, float delay){
		if(!IsEmpty(x,y,(int)GridLayers.Jelly)){
			var cell = GetCell(x,y,(int)GridLayers.Jelly);
			if(cell.IsJelly()) {
				if(cell.value>1){
					cell.action = CellActionType.JellyAdvance;
					cell.actionDelay = delay;
                    PlaySound(SoundEvent.JellyAdvance);
				}
				if(cell.value <= 1){
					if(cell.IsExploding()){
						return;
					}
					cell.action = CellActionType.ExplodeMatch;
					cell.actionDelay = delay;
					PlaySound(SoundEvent.JellyRemoved);
				}
				cell.score = (ushort)ScoringFactory.Get().GetScore(cell,this.matchCount);
				SetCell(x,y,(int)GridLayers.Jelly,cell);
			}
		}
	}
	
	/// <summary>
	/// Applies the effect of a special piece as it dies, chosen by its block type; types with no
	/// case do nothing. Line and bomb effects only mark other cells, so their own deaths reach this
	/// method again later.
	/// </summary>
	public void HandleCellBeforeDead(int x, int y, int z, Cell cell, float actionDelay=0){
		var position = new Int3(x,y,z);
		switch(cell.blockType){
		// Three rows and three columns centred on the piece. The line methods skip their origin,
		// so each neighbouring start cell is hit first with HandleLineCell. Columns start one
		// delay unit after rows. The centre row and column take the colour of the piece at the
		// Normal layer, while the side lines use the dying cell's colour.
		case BlockType.BigCross:
                ExplodeJelly(x, y, actionDelay);
                int neighbourIndex = CellIndex(position.x, position.y + 1, (int)GridLayers.Normal);
                if (position.y + 1 < height && InBounds(neighbourIndex))
                {
                    HandleLineCell(position.x, position.y + 1, actionDelay, cell.color);
                    ExplodeHorizontalLine(position.x, position.y + 1, actionDelay, cell.color);
                }
                ExplodeHorizontalLine(position.x, position.y, actionDelay);
                if (position.y - 1 >= 0) 
                {
                    neighbourIndex = CellIndex(position.x, position.y - 1, (int)GridLayers.Normal);
                    if (InBounds(neighbourIndex)) 
                    {
                        HandleLineCell(position.x, position.y - 1, actionDelay, cell.color);
                        ExplodeHorizontalLine(position.x, position.y - 1, actionDelay, cell.color);
                    }
                }
                if (position.x + 1 < width) 
                {
                    neighbourIndex = CellIndex(position.x + 1, position.y, (int)GridLayers.Normal);
                    if (InBounds(neighbourIndex)) 
                    {
                        HandleLineCell(position.x + 1, position.y, actionDelay, cell.color);
                        ExplodeVerticalLine(position.x + 1, position.y, actionDelay + 1, cell.color);
                    }
                }
                ExplodeVerticalLine(position.x, position.y, actionDelay + 1);
                if (position.x - 1 >= 0) 
                {
                    neighbourIndex = CellIndex(position.x - 1, position.y, (int)GridLayers.Normal);
                    if (InBounds(neighbourIndex))
                    {
                        HandleLineCell(position.x - 1, position.y, actionDelay, cell.color);
                        ExplodeVerticalLine(position.x - 1, position.y, actionDelay + 1, cell.color);
                    }
                }
                break;
            case BlockType.PlusStriped:
                ExplodeJelly(x, y, actionDelay);
                ExplodeHorizontalLine(position.x, position.y, actionDelay);
                ExplodeVerticalLine(position.x, position.y, actionDelay);
                break;
            case BlockType.HorizontalStriped:
                // Orientation follows gravity: with sideways gravity a horizontal stripe fires a
                // column. A vertical stripe fires a column only under vertical gravity. With zero
                // gravity, both fire a row.
                if ( (this.gravity == Int3.right) || (this.gravity == Int3.left) )
					ExplodeVerticalLine(position.x, position.y, actionDelay);
				else
                	ExplodeHorizontalLine(position.x, position.y, actionDelay);
                break;
            case BlockType.VerticalStriped:
                if ( (this.gravity == Int3.up) || (this.gravity == Int3.down) )
					ExplodeVerticalLine(position.x, position.y, actionDelay);
				else    
                	ExplodeHorizontalLine(position.x, position.y, actionDelay);
                break;
            case BlockType.Bomb:
                ExplodeBomb(position.x, position.y, 1, actionDelay,true);
                break;
			// With diagonal set and radius 1, the blast covers the centre and the four diagonal
			// squares.
			case BlockType.PlusBomb:
				ExplodeBomb(position.x, position.y, 1, actionDelay,true,true);
				break;
            case BlockType.ExplodingBomb:
            	ExplodeBomb(position.x, position.y, 1, actionDelay,true);
                break;
			case BlockType.SuperBomb:
				ExplodeBomb(position.x, position.y, 2, actionDelay,true);
				break;	
			case BlockType.SuperCandy:
                ExplodeSuperCandy(CellIndex(position), actionDelay);
                break;
			case BlockType.SuperCandyStripe:
                MakeAllToStripes(CellIndex(position), actionDelay);
                break;
		    case BlockType.SuperCandyBomb:
                MakeAllToBombs(CellIndex(position), actionDelay);
                break;
			// Radius 9 with distance-sum delays, so the blast spreads outward as a diamond in
			// time.
			case BlockType.UberSuperCandy:
                ExplodeBomb(position.x, position.y, 9, actionDelay,false);
                break;
			case BlockType.Shell:
                CreateShellInCell ( position.x, position.y );
				break;
			case BlockType.ExtraSteps:
                goal.AddSteps(LevelData.EXTRA_STEPS);
				break;
			case BlockType.Flour:
				PlaySound(SoundEvent.FlourToWaffle);
				CreatePieceInCell(x,y,BlockType.Waffle,Colors.Waffle,0);
				break;
			// A flagged cell creates nothing. Otherwise a Basic piece of colour Duck is created on
			// layer 2.
			case BlockType.Wrapped:
				if ( cell.flag)
					break;

				CreatePieceInCell ( x, y, BlockType.Basic, Colors.Duck, 0 );
				break;
			// If live jelly is underneath, it is forced to value 1 with no action so that
			// ExplodeJelly removes it outright, and the flour is then created with value 2 instead
			// of 1.
			case BlockType.Cheese:
				var cell_jelly = GetCell(x, y, (int)GridLayers.Jelly );
				if (cell_jelly.IsJelly() && !cell_jelly.IsExploding()) {
					var jelly = GetCell(x, y, (int)GridLayers.Jelly );
					jelly.value = 1;
					jelly.action = CellActionType.None;
					this.SetCell(x,y, (int)GridLayers.Jelly, jelly );
					this.ExplodeJelly(x,y,0);
					CreatePieceInCell(x,y,2,BlockType.Flour,Colors.Flour,2);
				} else {
					CreatePieceInCell(x,y,2,BlockType.Flour,Colors.Flour,1);
				}
				break;
			// The copycat only produces a piece when it dies from a neighbour, line or bomb. Its
			// value holds the colour recorded by the effect that hit it. Values 0 to 5 become a
			// Basic piece of that colour, three other specific values create the pieces named in
			// their branches, and any other value creates nothing.
			case BlockType.Copycat:
				if ( cell.action == CellActionType.ExplodeFromNeighbour || 
				     cell.action == CellActionType.ExplodeFromLine || cell.action == CellActionType.ExplodeFromBomb){
					int colorIndex = cell.value;
					if ( colorIndex >= 0 && colorIndex <=5 ) { 
						CreatePieceInCell ( x, y, (int)GridLayers.Normal, BlockType.Basic, (Colors)cell.value, 0 );
					} else if ( colorIndex == 28 ) {
						CreatePieceInCell ( x, y, (int)GridLayers.Normal, BlockType.Toast, Colors.Toast, 0 );
					} else if ( colorIndex == 30 ) {
						CreatePieceInCell ( x, y, (int)GridLayers.Normal, BlockType.Cookie, Colors.Cookie, 0 );
					} else if ( colorIndex == 55 ) {
						CreatePieceInCell ( x, y, (int)GridLayers.Normal, BlockType.ChocolateCookie, Colors.ChocolateCookie, 0 );
					}
				}
				break;
			// Only match explosions leave an Electricity piece, placed on layer 0.
			case BlockType.ElectricityLightning:
				if ( cell.action == CellActionType.ExplodeMatch || 
				     cell.action == CellActionType.ExplodeMatchBomb ||
				     cell.action == CellActionType.ExplodeMatchStripe ||
				     cell.action == CellActionType.ExplodeMatchSupercandy ||
				     cell.action == CellActionType.ExplodeMatchWrapped) {
					CreatePieceInCell ( x, y, 0, BlockType.Electricity, 0, 0 );
				} 
				break;
		}
	}

	/// <summary>
	/// Targets every cell of the colour held in this piece's value, as listed by GetCellsWithColor
	/// on the Normal layer. Eligible cells become a randomly oriented stripe. Caged cells break
	/// their cage. Others wait to explode, or, once goals are complete, explode staggered by
	/// (index+1)·0.3, so index 10 fires at 3.3.
	/// </summary>
	private void MakeAllToStripes(int index, float delay){
		Cell cell = GetCell(index);
		var cells = GetCellsWithColor((Colors)cell.value);
	
		foreach(int cellIndex in cells){
			if(IsEmpty(cellIndex)){
				continue;
			}
			if(GetLayer(cellIndex)!=GridLayers.Normal){
				continue;
			}
			Cell c = GetCell(cellIndex);
			if(c.ShouldBecomeStripeOrBombWithColorbomb()){
				c.blockType = UVUtil.RandomRange(0,100) > 50 ? BlockType.HorizontalStriped : BlockType.VerticalStriped; 
			}
			if(IsCaged(cellIndex)){
				c.action = CellActionType.BreakCageFromSuperCandySpecial;
			}else{
				if(!goal.goalsCompleted){
					c.action = CellActionType.ExplodeWait;
				}else{
					c.action = CellActionType.ExplodeBadabing;
					c.actionDelay = (cellIndex+1)*0.3f;
				}
			}
			SetCell(cellIndex,c);
		}
	}

	/// <summary>
	/// Same flow as MakeAllToStripes, but eligible cells become bombs.
	/// </summary>
	private void MakeAllToBombs(int index, float delay){
		Cell cell = GetCell(index);
		var cells = GetCellsWithColor((Colors)cell.value);
		
		foreach(int cellIndex in cells){
			if(IsEmpty(cellIndex)){
				continue;
			}
			if(GetLayer(cellIndex)!=GridLayers.Normal){
				continue;
			}
			Cell c = GetCell(cellIndex);
			if(c.ShouldBecomeStripeOrBombWithColorbomb()){
				c.blockType = BlockType.Bomb; 
			}
			if(IsCaged(cellIndex)){
				c.action = CellActionType.BreakCageFromSuperCandySpecial;
			}else{
				if(!goal.goalsCompleted){
					c.action = CellActionType.ExplodeWait;
				}else{
					c.action = CellActionType.ExplodeBadabing;
					c.actionDelay = (cellIndex+1)*0.3f;
				}
			}
			SetCell(cellIndex,c);
		}
	}

	/// <summary>
	/// Depth-first walk over linked cells; positions serves as the visited set and blocks cycles.
	/// Each flag leads to the neighbour shown, so connectedLeft follows the cell on the right.
	/// There is no bounds check, so the flags alone must keep the walk on the board.
	/// </summary>
	public void GetConnectedGroup(Int3 origin, List<Cell> group, List<Int3> positions){
		if(positions.Contains(origin)) {
			return;
		}
		var originCell = GetCell(origin);
		group.Add(originCell);
		positions.Add(origin);
		
		if(originCell.connectedLeft){
			GetConnectedGroup(origin+Int3.right,group,positions);
		}
		if(originCell.connectedRight){
			GetConnectedGroup(origin+Int3.left,group,positions);
		}
		if(originCell.connectedUp){
			GetConnectedGroup(origin+Int3.up,group,positions);
		}
		if(originCell.connectedDown){
			GetConnectedGroup(origin+Int3.down,group,positions);
		}
	}
	
	/// <summary>
	/// Cells already exploding or breaking a cage are left alone. An uncaged cell, or a copycat
	/// even when caged, gets the action, a score, and its jelly hit. A bonusCellIndex other than -1
	/// is stored in value as a byte, keeping only the low 8 bits. A caged cell gets the matching
	/// break-cage action instead. Links are cut before the final SetCell.
	/// </summary>
	public void ExplodeCell(int i, float delay, CellActionType explosionActionType, int bonusCellIndex) {
		var cell = GetCell(i);
		if (cell.IsExploding() || cell.IsBreakingCage()) {
			return;
		}
		cell.actionDelay = delay;
		if (!IsCaged(i) || cell.blockType == BlockType.Copycat) {
			cell.action = explosionActionType;
			cell.score = (ushort)ScoringFactory.Get().GetScore(cell, this.matchCount);
			if ( bonusCellIndex != -1 ){
				cell.value = (byte)bonusCellIndex;
			}
			if (cell.ShouldExplodeJelly()) {
				ExplodeJelly(i, delay);
			}
			cells[i] = cell;
		} else {
			cell.action = PostExplodeCageAction(explosionActionType);
		}
		if (cell.connections > 0) // cell has connections
        {
			BreakConnections(cell, IndexToPosition(i));
			cell.connections = 0;
		}
		this.CheckExpandersBeforeCellExplodes(cell);
		SetCell(i, cell);
	}

	public  void CheckExpandersBeforeCellExplodes(Cell cell){
		if (cell.blockType == BlockType.Chocolate || cell.blockType == BlockType.ChocolateCage) {
			this.expandBubblegum = false;
		} else if(cell.blockType == BlockType.ExpandingIce){
			this.expandIce = false;
		}
	}

    public void ExplodeCell(int i, float delay, CellActionType explosionActionType = CellActionType.ExplodeMatch) {
		ExplodeCell ( i, delay, explosionActionType, -1 );
    }

	/// <summary>
	/// For each linked side, the neighbour across it has its connections count lowered by that
	/// side's fixed amount and is written back; ExplodeCell then zeroes this cell's own count.
	/// </summary>
	private void BreakConnections(Cell cell, Int3 position) {
		if (cell.connectedDown) {
			var belowCell = GetCell(position + Int3.down);
			belowCell.connections -= 4;
			SetCell(position + Int3.down, belowCell);
		}
		if (cell.connectedUp) {
			var aboveCell = GetCell(position + Int3.up);
			aboveCell.connections -= 8;
            SetCell(position + Int3.up, aboveCell);

		}
		if (cell.connectedLeft) {
			var rightCell = GetCell(position + Int3.right);
			rightCell.connections -= 2;
            SetCell(position + Int3.right, rightCell);
		}
		if (cell.connectedRight) {
			var leftCell = GetCell(position + Int3.left);
			leftCell.connections -= 1;
            SetCell(position + Int3.left, leftCell);

		}
	}

	/// <summary>
	/// Maps an explosion source to the cage-break variant for the same source. Any other source,
	/// including ExplodeFromNeighbour, gives a plain BreakCage.
	/// </summary>
	private CellActionType PostExplodeCageAction(CellActionType explosionActionType) {
		CellActionType cageAction;
		if (explosionActionType == CellActionType.ExplodeFromSuperCandySpecial) {
			cageAction = CellActionType.BreakCageFromSuperCandySpecial;
		}else if (explosionActionType == CellActionType.ExplodeFromSuperCandy) {
			cageAction = CellActionType.BreakCageFromSuperCandy;
		}else if (explosionActionType == CellActionType.ExplodeFromBomb) {
			cageAction = CellActionType.BreakCageFromBomb;
        }else if (explosionActionType == CellActionType.ExplodeFromLine) {
			cageAction = CellActionType.BreakCageFromLine;
        } else {
			cageAction = CellActionType.BreakCage;
		}
		return cageAction;
	}
	
	/// <summary>
	/// Hits every cell of the colour in this piece's value. Cells whose type is Cage get a break
	/// action with the given delay. All others go through ExplodeCell with a fixed 0.1 delay as
	/// neighbour explosions.
	/// </summary>
	private void ExplodeSuperCandy(int index, float delay){
		Cell cell = GetCell(index);
		var cells = GetCellsWithColor((Colors)cell.value);
		
		foreach(int cellIndex in cells){
			if(IsEmpty(cellIndex)){
				continue;
			}
			Cell c = GetCell(cellIndex);
            if (c.blockType == BlockType.Cage) {
                c.action = PostExplodeCageAction(CellActionType.ExplodeFromSuperCandy);
                c.actionDelay = delay;
                SetCell(cellIndex, c);
			} else {
				ExplodeCell(cellIndex,0.1f,CellActionType.ExplodeFromNeighbour);
			}
		}
	}

	public GridLayers GetLayer(int i){
		var pos = IndexToPosition(i);
		return (GridLayers)pos.z;
	}
	
	/// <summary>
	/// The four neighbours are always taken on layer 1, whatever z is given, while the source cell
	/// for colour checks is read at (x,y,z). A caged neighbour reacts only if its cage breaks on
	/// neighbour matches, if the game type and colour rule below apply, or if it is a copycat.
	/// </summary>
	public void ExplodeNeighbors(int x, int y, int z, float delay, CellActionType action){
		neighbors = GetNeighbors(new Int3(x,y,1));
		for(int i = 0;i < neighbors.Count;i++){
			if(!InBounds(neighbors[i])){
				continue;
			}

			var cell = GetCell(neighbors[i]);
            if (IsCaged(neighbors[i])) {
                var cage = GetCage(neighbors[i]);

				if(cage.IsCageThatExplodesOnNeighbourMatch()){
					//NOTE: Ice and neighbour explode does not mix
					if(cage.blockType == BlockType.Ice && (action == CellActionType.ExplodeFromLine || action == CellActionType.ExplodeFromBomb)){
						continue;
					}
					cell.action = PostExplodeCageAction(CellActionType.ExplodeFromNeighbour);
					cell.actionDelay = delay;
					SetCell(neighbors[i],cell);
					continue;
				}
				if(ServerData.gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner){
					var currentCell = GetCell(x,y,z);
					if(cell.color == currentCell.color){
						if(action == CellActionType.ExplodeFromLine || action == CellActionType.ExplodeFromBomb){
							continue;
						}
						cell.action = PostExplodeCageAction(CellActionType.ExplodeFromNeighbour);
						cell.actionDelay = delay;
						SetCell(neighbors[i],cell);
						continue;
					}
				}
				if(cell.blockType != BlockType.Copycat){
					continue;
				}
			}
			if(cell.IsEmpty()){
				continue;
			}
			// Only neighbours with no pending action, meaning an action whose underlying value is
			// 0, and which accept neighbour explosions react. Some branches write straight into
			// cells, which skips SetCell's step stamp and id map.
			if((byte)cell.action == 0 && cell.ExplodeAfterNeighbor()){
				if(cell.blockType == BlockType.SuperCandy){
					var curCell = GetCell(x,y,z);
					cell.actionDelay = delay;
					Colors color = curCell.color;
					cell.value = (byte)color;
					cell.action = CellActionType.ActivateSuperCandy;
					cells[CellIndex(neighbors[i])] = cell;
				}else if(cell.blockType == BlockType.Copycat){
					if(action == CellActionType.ExplodeFromLine || action == CellActionType.ExplodeFromBomb){
						continue;
					}
					var curCell = GetCell(x,y,z);
					cell.actionDelay = delay;
					Colors color = curCell.color;
					cell.value = (byte)color;
					cells[CellIndex(neighbors[i])] = cell;
					this.ExplodeCell(CellIndex(neighbors[i]), delay, CellActionType.ExplodeFromCopycat);	
				}else if(cell.blockType == BlockType.Ice){
					continue;
				} else {
					if(cell.blockType == BlockType.Waffle){
						if(action == CellActionType.ExplodeFromLine || action == CellActionType.ExplodeFromBomb){
							continue;
						}
						if(cell.value !=0){
							cell.action = CellActionType.WaffleAdvance;
							cells[CellIndex(neighbors[i])] = cell;
							continue;
						}
						PlaySound(SoundEvent.WaffleExplode);
					}
					ExplodeCell(CellIndex(neighbors[i]), delay, CellActionType.ExplodeFromCopycat);	
				}
			}
		}
	}

    /// <summary>
    /// Floods the same-coloured group. If it reaches MATCH_COUNT, the method keeps only cells that
    /// lie in a straight run of three inside the group: a middle cell plus both neighbours, in a
    /// column or a row. A 2×2 block that passes the count therefore gives an empty list. A group
    /// below the count is returned unfiltered.
    /// </summary>
    public List<int> GetMatch(int index) {
        Int3 position = IndexToPosition(index);
        List<int> group = new List<int>();
        List<int> usedNodes = new List<int>();
        FindGroup(GetCell(index), position.x, position.y, position.z, group, usedNodes);
        if (group != null && group.Count >= BoardSettings.MATCH_COUNT)
        {
			var result = new List<int>();
			for(int i = 0; i < group.Count; i++){
				var p = IndexToPosition(group[i]);
				int up = CellIndex(p+Int3.up);
				int down = CellIndex(p+Int3.down);
				// Off the row's ends there is no neighbour: the flat index would wrap into the next row.
				int left = p.x > 0 ? CellIndex(p+Int3.left) : -1;
				int right = p.x < width - 1 ? CellIndex(p+Int3.right) : -1;
				if(group.Contains(up) && group.Contains(down)){
					if(!result.Contains(group[i])){
							result.Add(group[i]);
						}
					if(!result.Contains(up)){
						result.Add(up);
					}
					if(!result.Contains(down)){
						result.Add(down);
					}
				}
				if(group.Contains(left) && group.Contains(right)){
					if(!result.Contains(group[i])){
							result.Add(group[i]);
						}
					if(!result.Contains(left)){
						result.Add(left);
					}
					if(!result.Contains(right)){
						result.Add(right);
					}
				}
			}
			return result;
        }
        return group;
    }

	/// <summary>
	/// Depth-first search on layer 0 through ElectricityCell pieces. It succeeds on reaching a
	/// square whose layer-1 cell is an ElectricityExit with value 1. usedNodes is shared across all
	/// branches, so each square is entered at most once.
	/// </summary>
	public bool CheckFlow(int x, int y, List<int> usedNodes) {
		if (x < 0)
			return false;
		if (y < 0)
			return false;
		if (x >= width)
			return false;
		if (y >= height)
			return false;
		var index = CellIndex(x, y, 0);
		var underIndex = CellIndex(x, y, 1);
		if (usedNodes.Contains(index))
			return false;
		// The exit is tested before the piece type, so the exit square itself needs no electricity
		// piece.
		if (cells[underIndex].blockType == BlockType.ElectricityExit && cells[underIndex].value == 1)
			return true;
		// An empty usedNodes lets the starting square pass whatever it holds.
		if (cells[index].blockType == BlockType.ElectricityCell || usedNodes.Count == 0)
		{
			usedNodes.Add(index);
			if (CheckFlow(x + 1, y, usedNodes))
				return true;
			if (CheckFlow(x - 1, y, usedNodes))
				return true;
			if (CheckFlow(x, y + 1, usedNodes))
				return true;
			if (CheckFlow(x, y - 1, usedNodes))
				return true;
		}
		return false;
	}
    public void FindGroup(Cell origin, int x, int y, int z, List<int> group,List<int> usedNodes) {
		FindGroup(origin,x,y,z,group, usedNodes,false);
	}
	
    /// <summary>
    /// Collects into group the flat indices of cells reachable orthogonally that match origin's
    /// colour. Masked, empty, moving (visual speed &gt; 0) and unmatchable cells stop the walk. A
    /// joker origin yields nothing.
    /// </summary>
    public void FindGroup(Cell origin, int x, int y, int z, List<int> group,List<int> usedNodes,bool allowIcedMatches) {
        if (origin.color == Colors.Joker) {
            return;
        }
        if (x < 0)
            return;
        if (y < 0)
            return;
        if (z < 0)
            return;
        if (x >= width)
            return;
        if (y >= height)
            return;
        if (z >= depth)
            return;
		if(z != (int)GridLayers.Normal)
			return;
        int index = CellIndex(x, y, z);
        if (usedNodes == null)
        {
            usedNodes = new List<int>();
        }

        if (usedNodes.Contains(index) || group.Contains(index))
            return;
        if (IsMasked(index))
        {
            return;
        }
        if (IsEmpty(index))
        {
            return;
        }
        Colors originColor = cells[index].color;
        // Caged cells skip the IsMatchable test. A plain cage with its own colour makes the square
        // match as that colour, while cages that do not explode on match block the square unless
        // allowIcedMatches is set.
        if (IsCaged(x, y))
        {
            if (ServerData.gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner)
            {
                return;
            }
            var cage = GetCell(x, y, (int)GridLayers.Cages);
            if (cage.blockType == BlockType.Cage) {
				// flavour cage check (tie dye)
				if(cage.color != Colors.Cage){		
					originColor = cage.color;
				}
			}
			else if(cage.IsCageThatDoesNotExplodeOnMatch() && !allowIcedMatches){
				return;
			}
		}
		else if(!cells[index].IsMatchable())
        {
			return;
        }

		if (visual) {
			if (cells [index].visualData.speed > 0) {
				return;
			}
		}

		// A square joins when its colour, or its cage's colour, equals the origin's, or when it is
		// a Joker.
		if (originColor == origin.color || originColor == Colors.Joker) {
			group.Add (index);
			
			// Jokers are not added to the visited set, so one joker can join the groups of several
			// colours; within one group it is found once, as the group is checked above.
			if (originColor != Colors.Joker) {
				usedNodes.Add (index);
			}
			// Neighbours are searched on layer 1 through the six-argument overload, so
			// allowIcedMatches only affects the first square.
			FindGroup (origin, x + 1, y, 1, group, usedNodes);
			FindGroup (origin, x - 1, y, 1, group, usedNodes);
			FindGroup (origin, x, y + 1, 1, group, usedNodes);
			FindGroup (origin, x, y - 1, 1, group, usedNodes);
		}
	}

    /// <summary>
    /// Sums, over every unmasked Duck on the Normal layer, the row distance down to the nearest
    /// exit in its column at or below it. A duck at y = 5 with an exit at y = 2 adds 3. A duck with
    /// no exit below adds nothing.
    /// </summary>
    public int GetDuckHeight() {
        int duckHeight = 0;
        for (int i = 0; i < width; i++) {
            for (int j = 0; j < height; j++) {
                if (IsEmpty(i, j,(int)GridLayers.Normal)) {
                    continue;
                }
                if (IsMasked(i, j)) {
                    continue;
                }
                var cell = GetCell(i, j,(int)GridLayers.Normal);
                if (cell.blockType == BlockType.Duck) {
                    for (int k = j; k >= 0; k--) {
                        if (!IsIngridientExit(i, k)) {
                            continue;
                        }
                        duckHeight += j - k;
                        break;
                    }
                }
            }
        }
        return duckHeight;
    }
    /// <summary>
    /// Requires a coloured block type, then applies the same test as IsGoalPiece: some non-empty,
    /// uncompleted goal element accepts the piece. With progressiveColors only the element at
    /// goalProgress counts.
    /// </summary>
    public bool IsColorGoalPiece(BlockType blockType,Colors color){
        if (!Cell.HasColor(blockType))
        {
            return false;
        }
        for (int i = 0; i < goal.goalElements.Length; i++)
        {
            if (goal.goalElements[i].empty)
                continue;
            if (goal.progressiveColors && i != goal.goalProgress)
                continue;
            if(goal.goalElements[i].Compatible(blockType,color) && !goal.goalElements[i].completed)
                return true;
        }
		return false;
    }
	
	public bool IsGoalPiece(BlockType blockType,Colors color){
		for (int i = 0; i < goal.goalElements.Length; i++)
		{
			if (goal.goalElements[i].empty)
				continue;
			if (goal.progressiveColors && i != goal.goalProgress)
				continue;
			if(goal.goalElements[i].Compatible(blockType,color) && !goal.goalElements[i].completed)
				return true;
		}
		return false;
	}
#endregion

	/// <summary>
	/// A non-visual board is always ready; a visual one waits for the feeder.
	/// </summary>
	public bool readyToFeed{
		get {
			return BoardFeeder.GetInstance().ready || !this.visual;
		}
	}
	/// <summary>
	/// Passes this instance by reference so the feeder's changes land on the stored board, not on a
	/// copy.
	/// </summary>
	public bool FeedCell(int x, int y){
		return BoardFeeder.GetInstance().FeedCell(ref this,x,y);
	}

	public void SetGravity(Int3 gravity){
		this.gravity = gravity;
	}
	public void UpdateGoal(List<Option> options){
		var info = BoardStateInfoFactory.Make(this,options);
		goal.UpdateProgress(info);
	}
	/// <summary>
	/// Picks the first off-board side in the order left, right, up, down, so a visual piece starts
	/// one square outside the edge and slides in. An interior square gives a zero offset and starts
	/// in place. The new piece gets a fresh id and the current step.
	/// </summary>
	public void Spawn(int x, int y, int z, BlockType blockType, Colors color, byte value){
		var poppedDuck = new Cell(this.visual);
		var duckPos = new Int3(x, y, z);
		
		var dir = Int3.zero;
		if (!InBounds(duckPos + Int3.left))
			dir = Int3.left;
		else if (!InBounds(duckPos + Int3.right))
			dir = Int3.right;
		else if (!InBounds(duckPos + Int3.up))
			dir = Int3.up;
		else if (!InBounds(duckPos + Int3.down))
			dir = Int3.down;
		
		if(this.visual){
			poppedDuck.visualData.goalPosition = duckPos.v3;
			poppedDuck.visualData.currentPosition = (duckPos + dir).v3;
			poppedDuck.visualData.stopTime = 0.0f;
		}
		
		poppedDuck.id = CellIdGenerator.GetId();
		poppedDuck.step = (sbyte)goal.stepsMoved;
		poppedDuck.color = color;
		poppedDuck.value = value;
		poppedDuck.blockType = blockType;
		SetCell(duckPos, poppedDuck);
		this.PlaySound(SoundEvent.DuckSpawned);
	}
	/// <summary>
	/// Sets the spawner's flag, after which AboutToSpawn returns false for it; nothing in this file
	/// clears the flag. The spawned piece's value is x·height + y + 15 cast to a byte, so x = 2, y
	/// = 3 with height 9 gives 36. The spawner is set Dead when its count reaches 0 and is written
	/// back to layer 0.
	/// </summary>
	public void ActivateSpawner(int x, int y, Cell spawner){
		spawner.flag = true;
		if(spawner.color == Colors.Duck){
			Spawn(x,y,(int)GridLayers.Normal,BlockType.Duck,spawner.color,(byte)((x*height+y) + 15));
		}else if(spawner.color == Colors.Bunny){
			Spawn(x,y,(int)GridLayers.Normal,BlockType.Bunny,spawner.color,(byte)((x*height+y) + 15));
		}
		spawner.spawnAmount--;
		if(spawner.spawnAmount <= 0){
			spawner.action = CellActionType.Dead;
		}
		SetCell(x,y,0,spawner);
	}
	/// <summary>
	/// Percentage of cells equal apart from id. Each differing cell subtracts 100/size, so 400
	/// cells with 2 differences give 99.5. Boards of different size score 0.
	/// </summary>
	public float Equality(BoardState state){
		float equality = 100f / state.size;
		if(state.size != this.size){
			return 0;
		}
		float count = 100;
		for(int i = 0; i < state.size; i++){
			if(!this.GetCell(i).EqualsExceptId(state.GetCell(i))){
				count = count - equality;
			}
		}
		return count;
	}
	/// <summary>
	/// Needs a score above 99.9. Below 1000 cells any single difference fails, while 2000 cells
	/// with one difference give 99.95 and pass.
	/// </summary>
	public bool Equals(BoardState state){
		return this.Equality(state) > 99.9f;
	}
	
    /// <summary>
    /// Visual boards only. A positive delay schedules the sound instead of playing it now.
    /// </summary>
    public void PlaySound(SoundEvent soundEvent, float pitch = 1, float delay = 0)
    {
        if (!this.visual)
        {
            return;
        }

        if (AudioManager.instance == null)
        {
            return;
        }

        if (delay > 0)
        {
            AudioManager.instance.PlayDelay(delay, soundEvent, pitch);
            return;
        }

        AudioManager.instance.Play(soundEvent, pitch);
    }
	public bool HasBarrierLineBetween (int source, int target) {
		return HasBarrierLineBetween ( IndexToPosition ( source ), IndexToPosition ( target ) );
	}

	/// <summary>
	/// Both squares are converted through layer 1, but the Int3 overload replaces the layer anyway.
	/// </summary>
	public bool HasBarrierLineBetween (int x, int y, int x1, int y1){
		return HasBarrierLineBetween ( CellIndex ( x, y, 1 ), CellIndex ( x1, y1, 1 ) );
	}

	/// <summary>
	/// Reads BarrierLines cells on the Masked layer of both squares; if neither holds anything on
	/// the board, there is no barrier. Rows are compared before columns. When source.y &gt;
	/// target.y, the source's barrierDown and the target's barrierUp are checked, and the other
	/// directions mirror this. An off-board side is read as Cell.Empty().
	/// </summary>
	public bool HasBarrierLineBetween (Int3 source, Int3 target){
		source.z = (int)GridLayers.Masked; target.z = (int)GridLayers.Masked;
		if ( !InBounds ( source ) || IsEmpty ( source) ){
			if ( !InBounds(target) || IsEmpty( target ) ) {
				return false;
			}
		}
		Cell c11 = Cell.Empty ();
		Cell c22 = Cell.Empty ();
		if ( InBounds(source)){
			c11 = GetCell (source);
		}
		if ( InBounds(target)){
			c22 = GetCell (target);
		}
		if(c11.blockType == BlockType.BarrierLines)
		{
			if(source.y > target.y)
			{
				if(c11.barrierDown)
					return true;
			}
			else if(source.y < target.y)
			{
				if(c11.barrierUp)
					return true;
			}
			else if(source.x < target.x)
			{
				if(c11.barrierRight)
					return true;
			}
			else if(source.x > target.x)
			{
				if(c11.barrierLeft)
					return true;
			}
		}
		if(c22.blockType == BlockType.BarrierLines)
		{
			if(source.y > target.y)
			{
				if(c22.barrierUp)
					return true;
			}
			else if(source.y < target.y)
			{
				if(c22.barrierDown)
					return true;
			}
			else if(source.x < target.x)
			{
				if(c22.barrierLeft)
					return true;
			}
			else if(source.x > target.x)
			{
				if(c22.barrierRight)
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Decodes a Normal-layer position from value = y·width + x. With width 9, value 20 gives
	/// (2,2).
	/// </summary>
	public Int3 PortalValueToPosition(int value){
		return new Int3(value%width,Mathf.RoundToInt(value/width),(int)GridLayers.Normal);
	}
	public void Init(){
		this.GetBounds();
	}
	/// <summary>
	/// Starts with min at the board size and max at -1, then widens the box over every unmasked
	/// square. A fully masked board keeps those starting values.
	/// </summary>
	public void GetBounds(){
		minX = width;
		minY = height;
		maxX = -1;
		maxY = -1;
		for(int i = 0; i < width; i++){
			for(int j = 0; j < height; j++){
				if(this.IsMasked(i,j)){
					continue;
				}
				minX = Mathf.Min(minX,i);
				maxX = Mathf.Max(maxX,i);
				minY = Mathf.Min(minY,j);
				maxY = Mathf.Max(maxY,j);
			}
		}
	}


	/// <summary>
	/// Extra-step pieces to collect are the maxAmount of the first ExtraSteps feed element plus
	/// every ExtraSteps piece on the Normal layer. goalSteps is stepsLimit plus the delta, floored
	/// at 2, so a limit of 20 with delta -25 gives 2.
	/// </summary>
	public void CalculateGoalSteps(int levelGoalSteps){
		this.deltaSteps = levelGoalSteps;
		Debug.Log("Delta Steps : " + deltaSteps);
		
		int extraSteps = 0;
		for(int i = 0; i < this.feedElements.Length; i++){
			if(this.feedElements[i].blockType == BlockType.ExtraSteps){
				extraSteps = this.feedElements[i].maxAmount;
				break;
			}
		}
		
		var z = (int)GridLayers.Normal;
		for(int i = 0; i < width; i++){
			for(int j = 0; j < height; j++){
				if(IsEmpty(i,j,z)){
					continue;
				}
				var cell = GetCell(i,j,z);
				if(cell.blockType != BlockType.ExtraSteps){
					continue;
				}
				extraSteps = extraSteps + 1;
			}
		}

		goal.extraStepsPiecesToCollect = extraSteps;

		this.goal.goalSteps = Mathf.Max(this.goal.stepsLimit + this.deltaSteps,2);
		this.goal.attempts = null;
	}
}
