/*
 * Produces a recoloured copy of a board state from a seeded random generator, leaving the input
 * state as it was and exposing the copy through outState. Execute clones the state and, when the
 * command asks to reuse the pieces already on the board, hands off to OnBoardReshuffle or, if the
 * command carries move options, to OnBoardReshuffleWithOptions; otherwise it simply assigns random
 * colours. Both reshuffles count the colours on the board into a bank, push one colour up to
 * MATCH_COUNT if none reaches it, and then repaint eligible cells by drawing from that bank,
 * preferring colours that do not form a group on the spot. The options variant first plants one
 * chosen move so the result holds that move.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class BoardActionRandomizePop : IBoardAction
{
	/// <summary>
	/// Execute and both reshuffles read the seed, flags and options from this command.
	/// </summary>
	public BoardActionRandomizePop (BoardCommandRandomize command)
	{
		this.command = command;
	}
	/// <summary>
	/// Always returns true; the result is read from outState afterwards.
	/// </summary>
	public bool Execute (BoardState originalState)
	{
		// Reads of the input cells go to originalState while writes go to this clone, so
		// originalState keeps its colours.
		state = originalState.Clone ();


		if (command.useOnboardPieces) {
			if (command.options == null) {
				return OnBoardReshuffle (originalState);
			} else {
				return OnBoardReshuffleWithOptions (originalState);
			}
		}

		List<int> matchedPositions = new List<int> ();
		List<int> countCheckList = new List<int> ();
		// One seed drives all colour choices, so the same command on the same state gives the same
		// colours.
		Random randomizer = new Random (command.seed);
		for (int y = 0; y < state.height; y++) {
			for (int x = 0; x < state.width; x++) {				
				for (int z = 0; z < state.depth; z++) {
					if (state.IsEmpty (x, y, z))
						continue;
					bool undone = true;
					int maxRandomize = 50;
					while (undone && maxRandomize-- > 0) {
						Cell cell = originalState.GetCell (x, y, z);
						// A cell gets a new colour when it holds RandomColor, or, with
						// randomizeAll, when it may be randomized and its column is not caged;
						// other cells are copied with their colour.
						bool colorMissing = (cell.color == Colors.RandomColor);
						if (!colorMissing && command.randomizeAll && cell.ShouldRandomize () && !originalState.IsCaged (x, y)) {
							colorMissing = true;
						}
						if (colorMissing)
							cell.color = (Colors)(byte)randomizer.Next (state.colors);
						matchedPositions.Clear ();
						countCheckList.Clear ();
						state.SetCell (x, y, z, cell);
						state.FindGroup (cell, x, y, z, countCheckList, matchedPositions, true);
						undone = false;

					}
				}
			}
		}
		return true;
	}
	/// <summary>
	/// восстановление цветов на карте, если на карте нет поля с тремя одинаковыми
	/// </summary>
	/// <param name="originalState"></param>
	/// <returns></returns>
	public bool OnBoardReshuffle (BoardState originalState)
	{
		//расчет сколько кажого цвета осталось на карте
		int[] colorBank = new int[6];
		// Counts, per colour index, the randomizable pieces outside caged columns; colorBank has
		// six slots, one per colour index.
		for (int y = 0; y < state.height; y++) {
			for (int x = 0; x < state.width; x++) {
				if (state.IsCaged (x, y))
					continue;
				for (int z = 0; z < state.depth; z++) {
					if (state.IsEmpty (x, y, z))
						continue;
					Cell cell = originalState.GetCell (x, y, z);
					if (cell.ShouldRandomize ()) {
						colorBank [(int)cell.color]++;
					}
				}
			}
		}

		//проверка, есть ли на карте 3 одинаковых цвета
		bool groupAvaliable = false;
		// Only the first state.colors entries of the bank are checked.
		for (int i = 0; i < state.colors; i++) {
			if (colorBank [i] >= BoardSettings.MATCH_COUNT) {
				groupAvaliable = true;
				break;
			}
		}

		Random randomizer = new Random (command.seed);
		//если не нашли поле с 3 цветами, генерим потребное недостающее кол-во
		if (!groupAvaliable) {
			// Picks a colour and raises it to MATCH_COUNT one piece at a time, each time taking
			// one piece from the next colour in cyclic order that still has any. Example with
			// MATCH_COUNT 3, four colours, bank {1,2,0,1} and colour 0 chosen: plus is 2, the
			// first step gives {2,1,0,1}, the second {3,0,0,1}.
			int color = randomizer.Next (state.colors);
			int plus = BoardSettings.MATCH_COUNT - colorBank [color];
			for (int i = 0; i < plus; i++) {
				colorBank [color]++;
				for (int k = 1; k < state.colors; k++) {
					int ind = (color + k) % state.colors;
					if (colorBank [ind] > 0) {
						colorBank [ind]--;
						break;
					}
				}
			}
		}

		List<int> matchedPositions = new List<int> ();
		List<int> countCheckList = new List<int> ();

		//заполняем цветами существующие поля
		for (int y = 0; y < state.height; y++) {
			for (int x = 0; x < state.width; x++) {				
				for (int z = 0; z < state.depth; z++) {					
					// Only non-empty, uncaged, randomizable cells with a colour in range are
					// repainted; the rest keep their cloned colour.
					if (originalState.IsEmpty (x, y, z))
						continue;
					if (originalState.IsCaged (x, y))
						continue;

					bool undone = true;
					Cell cell = originalState.GetCell (x, y, z);
					if (!cell.ShouldRandomize ())//нельзя рандомить
						continue;
					if (cell.HasColor () && (byte)cell.color >= state.colors)//или неправильный цвет
						continue;
					// Tries up to seven colours, starting at a random one and wrapping modulo
					// state.colors, so with fewer than seven colours some are tried twice. A
					// colour is kept, and debited from the bank, only if the group FindGroup
					// reports around the cell stays below MATCH_COUNT; if no try succeeds the cell
					// keeps whatever colour was last written to the clone.
					int offset = randomizer.Next (state.colors);
					bool ok = false;
					for (int i = 0; i < 7; i++) {
						int j = (offset + i) % state.colors;
						if (colorBank [j] > 0) {
							matchedPositions.Clear ();
							countCheckList.Clear ();
							cell.color = (Colors)(byte)j;
							state.SetCell (x, y, z, cell);
							state.FindGroup (cell, x, y, z, countCheckList, matchedPositions, true);
							undone = (countCheckList.Count >= BoardSettings.MATCH_COUNT);
							ok = !undone;
							if (ok) {
								colorBank [j]--;
								break;
							}
						}
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Same count as the first loop of OnBoardReshuffle, but reads from the given state and leaves
	/// out pieces whose colour is at or above state.colors.
	/// </summary>
	int[] GetColorBank (BoardState state)
	{
		int[] colorBank = new int[6];
		for (int y = 0; y < state.height; y++) {
			for (int x = 0; x < state.width; x++) {
				if (state.IsCaged (x, y))
					continue;
				for (int z = 0; z < state.depth; z++) {
					if (state.IsEmpty (x, y, z))
						continue;
					Cell cell = state.GetCell (x, y, z);
					if (cell.ShouldRandomize ()) {
						if (cell.HasColor () && (byte)cell.color >= state.colors)//или неправильный цвет
							continue;
						colorBank [(int)cell.color]++;
					}
				}
			}
		}
		return colorBank;
	}


	/// <summary>
	/// распиновать цвета, если есть фигуры,ломающие коку, то каждая фигура - отдельный сид, который позвращает одинаковые цвета
	/// т.е. исходим от того, что на поле должны быть возможные ходы с данными фигурами
	/// </summary>
	/// <param name="originalState"></param>
	/// <returns></returns>
	public bool OnBoardReshuffleWithOptions (BoardState originalState)
	{
		// Collects indices of the cells painted for the planted move, so the fill pass leaves them
		// alone.
		untouchable = new List<int> ();
		//расчет сколько каждого цвета осталось на карте
		int[] colorBank = GetColorBank (originalState);

		List<Colors> allColors = new List<Colors> ();

		//проверка, есть ли на карте 3 одинаковых цвета
		for (int i = 0; i < state.colors; i++) {
			if (colorBank [i] >= BoardSettings.MATCH_COUNT) {
				if (command.options.ContainsKey ((Colors)(byte)i)) {
					allColors.Add ((Colors)(byte)i);
				}
			}
		}

		//список комбинаций пуст, значит создаем
		if (allColors.Count == 0) {
			// With no candidate, only the first non-null option list is used: its first option's
			// colour is topped up to MATCH_COUNT the same way as in OnBoardReshuffle and becomes
			// the only candidate.
			foreach (var value in command.options.Values) {
				if (value == null)
					continue;
				int color = (int)value [0].color;
				int limit = BoardSettings.MATCH_COUNT - colorBank [color];
				for (int i = 0; i < limit; i++) {
					colorBank [color]++;
					for (int k = 1; k < state.colors; k++) {
						int ind = (color + k) % state.colors;
						if (colorBank [ind] > 0) {
							colorBank [ind]--;
							break;
						}
					}
				}
				allColors.Add ((Colors)(byte)color);
				break;
			}
		}

		//основной полезный цвет
		Random randomizer = new Random (command.seed);
		// One seeded sequence picks the colour, then the option, then every fill colour below, so
		// reordering these calls changes the result for a given seed.
		Colors mainColor = allColors [randomizer.Next (allColors.Count)];


		List<Option> optionsForMainColor = command.options [mainColor];
		Option option = optionsForMainColor [randomizer.Next (optionsForMainColor.Count)];

		Int3 firstPos = state.IndexToPosition (option.startI);
		Int3 secondPos = state.IndexToPosition (option.endI);

		// The option's own colour is what gets painted and debited from the bank.
		mainColor = option.color;

		// The move is treated as a straight run from startI to endI, along x if the x coordinates
		// differ, else along y, both inclusive. Cells of the run other than option.index that are
		// non-empty, uncaged, randomizable and in range are painted and protected.
		if (firstPos.x != secondPos.x) {
			for (int x = firstPos.x; x <= secondPos.x; x++) {
				if (state.CellIndex (x, firstPos.y, firstPos.z) == option.index)
					continue;
				if (originalState.IsEmpty (x, firstPos.y, firstPos.z))
					continue;
				if (originalState.IsCaged (x, firstPos.y))
					continue;
				Cell cell = state.GetCell (x, firstPos.y, firstPos.z);
				if (!cell.ShouldRandomize ())//нельзя рандомить
					continue;
				if (cell.HasColor () && (byte)cell.color >= state.colors)//или неправильный цвет
					continue;

				untouchable.Add (state.CellIndex (x, firstPos.y, firstPos.z));

				cell.color = mainColor;
				state.SetCell (x, firstPos.y, firstPos.z, cell);
				colorBank [(int)mainColor]--;
			}
		} else {
			for (int y = firstPos.y; y <= secondPos.y; y++) {
				if (state.CellIndex (firstPos.x, y, firstPos.z) == option.index)
					continue;
				if (originalState.IsEmpty (firstPos.x, y, firstPos.z))
					continue;
				if (originalState.IsCaged (firstPos.x, y))
					continue;
				Cell cell = state.GetCell (firstPos.x, y, firstPos.z);
				if (!cell.ShouldRandomize ())//нельзя рандомить
					continue;
				if (cell.HasColor () && (byte)cell.color >= state.colors)//или неправильный цвет
					continue;

				untouchable.Add (state.CellIndex (firstPos.x, y, firstPos.z));

				cell.color = mainColor;
				state.SetCell (firstPos.x, y, firstPos.z, cell);
				colorBank [(int)mainColor]--;
			}
		}
		// The cell at otherIndex is painted and protected without the checks used for the run.
		Cell cellTmp = state.GetCell (option.otherIndex);
		untouchable.Add (option.otherIndex);
		cellTmp.color = mainColor;
		state.SetCell (option.otherIndex, cellTmp);
		colorBank [(int)mainColor]--;

		List<int> matchedPositions = new List<int> ();
		List<int> countCheckList = new List<int> ();
		//заполняем цветами существующие поля
		for (int y = 0; y < state.height; y++) {
			for (int x = 0; x < state.width; x++) {				
				for (int z = 0; z < state.depth; z++) {
					if (originalState.IsEmpty (x, y, z))
						continue;
					if (originalState.IsCaged (x, y))
						continue;					
					bool undone = true;

					Cell cell = originalState.GetCell (x, y, z);
					if (!cell.ShouldRandomize ())//нельзя рандомить
						continue;
					if (cell.HasColor () && (byte)cell.color >= state.colors)//или неправильный цвет
						continue;
					if (untouchable.Contains (state.CellIndex (x, y, z)))
						continue;

					// Same colour search as OnBoardReshuffle, but the group is measured with
					// GetMatch on the cell index; bank entries driven to zero or below by the
					// planting are never offered.
					int offset = randomizer.Next (state.colors);
					bool ok = false;
					for (int i = 0; i < 7; i++) {
						int j = (offset + i) % state.colors;
						if (colorBank [j] > 0) {
							matchedPositions.Clear ();
							countCheckList.Clear ();
							cell.color = (Colors)(byte)j;
							state.SetCell (x, y, z, cell);
							countCheckList = state.GetMatch (state.CellIndex (x, y, z));
							undone = (countCheckList.Count >= BoardSettings.MATCH_COUNT);
							ok = !undone;
							if (ok) {
								colorBank [j]--;
								break;
							}
						}
					}
				}
			}
		}
		return true;
	}
	BoardState state;
	BoardCommandRandomize command;

	/// <summary>
	/// Holds the repainted clone once Execute has run; before that it is null.
	/// </summary>
	public BoardState outState {
		get {
			return state;
		}
	}
	List<int> untouchable;
}
