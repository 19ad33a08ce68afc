/*
 * Writes a BoardState and its Goal to a stream as a fixed sequence of little-endian binary fields,
 * and reads them back in the same order. Any field added to Serialize needs a matching read at the
 * same position in Deserialize. The board header comes first, then the feed elements, one record
 * per cell, the goal with its feeder settings, and an optional path map. Save and Load wrap the
 * two with a file and a rewound stream. Deserialize finishes by setting downward gravity and
 * calling Init on the rebuilt board.
 */
using System.IO;

public class BoardStateSerializer
{
    public BoardStateSerializer()
    {
    }

    public void Serialize(Stream stream, BoardState boardState)
    {
        // The writer is never disposed, so the stream stays open for the caller; Save is what
        // closes it.
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(boardState.width);
        writer.Write(boardState.height);
        writer.Write(boardState.depth);
        writer.Write(boardState.colors);

        // A null feed array is written as a count of zero, so it comes back from Deserialize as an
        // empty array rather than null.
        if (boardState.feedElements != null)
        {
            // Swaps the first ExtraSteps element found at index 1 or later into slot 0. This
            // reorders the caller's own array, not a copy. With one element, or no such element
            // after index 0, the order is unchanged.
            if (boardState.feedElements.Length > 1)
            {
                for (int i = 1; i < boardState.feedElements.Length; i++)
                {
                    if (boardState.feedElements[i].blockType == BlockType.ExtraSteps)
                    {
                        LevelFeedElement temp = boardState.feedElements[0];
                        boardState.feedElements[0] = boardState.feedElements[i];
                        boardState.feedElements[i] = temp;
                        break;
                    }
                }
            }

            writer.Write(boardState.feedElements.Length);
            for (int i = 0; i < boardState.feedElements.Length; i++)
            {
                // Enums are narrowed to a byte and then widened to int, so each takes four bytes
                // on the wire. Deserialize mirrors this with ReadInt32 and a byte cast.
                writer.Write((int)(byte)boardState.feedElements[i].blockType);
                writer.Write((int)(byte)boardState.feedElements[i].color);
                writer.Write(boardState.feedElements[i].percentage);
                writer.Write(boardState.feedElements[i].limit);
                writer.Write(boardState.feedElements[i].stepsInterval);
                writer.Write(boardState.feedElements[i].randomSteps);
                writer.Write(boardState.feedElements[i].maxAmount);
            }
        }
        else
        {
            writer.Write(0);
        }

        writer.Write(boardState.random);


        // Records are renumbered 1, 2, 3 and so on over the non-empty cells in index order instead
        // of writing cell.id. This keeps 0 free as the empty-cell marker that Deserialize tests.
        ushort id = 1;
        for (int i = 0; i < boardState.size; i++)
        {
            if (!boardState.IsEmpty(i))
            {
                // Each non-empty cell record is seven bytes: a two-byte id, then color, block
                // type, flag, value and connections at one byte each.
                Cell cell = boardState.GetCell(i);
                writer.Write(id++);
                writer.Write((byte)cell.color);
                writer.Write((byte)cell.blockType);

                writer.Write(cell.flag);
                writer.Write(cell.value);
                writer.Write(cell.connections);
            }
            else
            {
                // An empty cell is only the two-byte id 0, with no further fields.
                ushort idt = ushort.MinValue;
                writer.Write(idt);
            }
        }

        Goal goal = boardState.goal;
        writer.Write(goal.stepsLimit);
        // Only scores 1 to 3 are stored; index 0 is not written.
        writer.Write(goal.scores[1]);
        writer.Write(goal.scores[2]);
        writer.Write(goal.scores[3]);
        // Goal elements whose block type is 0 lose their place and are written as zero triples
        // after the rest, so the written count still equals the number of triples. For example,
        // types [A, 0, B] come out as A, B, then 0,0,0.
        int skipped = 0;
        writer.Write(goal.goalElements.Length);
        for (int i = 0; i < goal.goalElements.Length; i++)
        {
            if ((byte)goal.goalElements[i].blockType == 0)
            {
                skipped += 1;
            }
            else
            {
                writer.Write((int)(byte)goal.goalElements[i].blockType);
                writer.Write((int)(byte)goal.goalElements[i].color);
                writer.Write(goal.goalElements[i].toCollect);
            }
        }

        for (int i = 0; i < skipped; i++)
        {
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
        }

        if (goal.attempts != null)
        {
            // Only the row count is written; each row is taken as two ints here and rebuilt with
            // two columns in Deserialize.
            writer.Write(goal.attempts.GetLength(0));
            for (int i = 0; i < goal.attempts.GetLength(0); i++)
            {
                writer.Write(goal.attempts[i, 0]);
                writer.Write(goal.attempts[i, 1]);
            }
        }
        else
        {
            writer.Write(0);
        }

        writer.Write(goal.minAttempts);
        writer.Write(goal.maxAttempts);
        writer.Write(goal.progressiveColors);
        writer.Write((byte)goal.fillStrategy);
        writer.Write(goal.feederSettings.minProgressGood);
        writer.Write(goal.feederSettings.minProgressBad);
        writer.Write(goal.feederSettings.minProgressNeutral);
        writer.Write(goal.feederSettings.iterationsAtStart);
        writer.Write(goal.feederSettings.minIterationsGood);
        writer.Write(goal.feederSettings.maxIterationsGood);
        writer.Write(goal.feederSettings.maxIterationThreshold);
        writer.Write(boardState.blockAllRotations);
        writer.Write(boardState.disableReshuffler);
        writer.Write(goal.extraStepsOverride);

        // The path map has a presence flag but no length. Deserialize reads width*height ints, so
        // the array must hold exactly that many.
        if (boardState.pathMap != null)
        {
            writer.Write(true);
            for (int i = 0; i < boardState.pathMap.Length; i++)
            {
                writer.Write(boardState.pathMap[i]);
            }
        }
        else
        {
            writer.Write(false);
        }
    }

    public BoardState Deserialize(Stream stream)
    {
        // Fields must be read in exactly the order Serialize wrote them. The reader is not
        // disposed, so the stream stays open.
        BinaryReader reader = new BinaryReader(stream);
        BoardState boardState;
        boardState = new BoardState();
        boardState.width = reader.ReadInt32();
        boardState.height = reader.ReadInt32();
        reader.ReadInt32();
        boardState.size = boardState.width*boardState.height*boardState.depth;
        boardState.colors = reader.ReadInt32();
        // The stored count sizes the array; a count of zero gives an empty array.
        boardState.feedElements = new LevelFeedElement[reader.ReadInt32()];
        for (int i = 0; i < boardState.feedElements.Length; i++)
        {
            boardState.feedElements[i].blockType = (BlockType)(byte)reader.ReadInt32();
            boardState.feedElements[i].color = (Colors)(byte)reader.ReadInt32();
            boardState.feedElements[i].percentage = reader.ReadInt32();
            boardState.feedElements[i].limit = reader.ReadBoolean();
            boardState.feedElements[i].stepsInterval = reader.ReadInt32();
            boardState.feedElements[i].randomSteps = reader.ReadInt32();
            boardState.feedElements[i].maxAmount = reader.ReadInt32();
        }

        boardState.random = reader.ReadBoolean();
        // Walks every cell index. An id of 0 marks an empty cell and leaves cells[i] untouched.
        for (int i = 0; i < boardState.size; i++)
        {
            // Cell(true) attaches visual data. Its current and goal positions are set to the same
            // board position, so the piece starts at rest. Step and stopTime are set to -1 here
            // rather than read.
            Cell cell = new Cell(true);
            // This id is the sequential record number from Serialize, not the id the cell had when
            // it was saved.
            cell.id = reader.ReadUInt16();
            if (cell.id == 0)
            {
                continue;
            }

            cell.color = (Colors)reader.ReadByte();
            cell.blockType = (BlockType)reader.ReadByte();
            cell.flag = reader.ReadBoolean();
            cell.step = -1;
            cell.value = reader.ReadByte();
            cell.connections = reader.ReadByte();
            cell.visualData.currentPosition = boardState.IndexToPosition(i).v3;
            cell.visualData.goalPosition = cell.visualData.currentPosition;
            cell.visualData.stopTime = -1f;
            boardState.cells[i] = cell;
        }

        Goal goal;
        goal = new Goal();

        goal.stepsLimit = reader.ReadInt32();
        goal.SetScores(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

        int goalElementsCount = reader.ReadInt32();
        // With a count of zero or less, goalElements keeps whatever new Goal() gave it.
        if (goalElementsCount > 0)
        {
            goal.goalElements = new GoalElement[goalElementsCount];
            for (int i = 0; i < goalElementsCount; i++)
            {
                goal.goalElements[i].blockType = (BlockType)(byte)reader.ReadInt32();
                goal.goalElements[i].color = (Colors)(byte)reader.ReadInt32();
                goal.goalElements[i].toCollect = reader.ReadInt32();
                // Elements that report empty get a collect target of 0, whatever value was stored.
                if (goal.goalElements[i].empty)
                {
                    goal.goalElements[i].toCollect = 0;
                }
            }
        }

        int attemptsSize = reader.ReadInt32();
        // A count of 0 gives a zero-row array, so attempts is never null after loading, even if it
        // was null when saved.
        goal.attempts = new int[attemptsSize, 2];
        for (int i = 0; i < attemptsSize; i++)
        {
            goal.attempts[i, 0] = reader.ReadInt32();
            goal.attempts[i, 1] = reader.ReadInt32();
        }

        goal.minAttempts = reader.ReadInt32();
        goal.maxAttempts = reader.ReadInt32();
        goal.progressiveColors = reader.ReadBoolean();
        goal.fillStrategy = (FillStrategy)reader.ReadByte();
        goal.feederSettings = new FeederSettings();
        goal.feederSettings.minProgressGood = reader.ReadSingle();
        goal.feederSettings.minProgressBad = reader.ReadSingle();
        goal.feederSettings.minProgressNeutral = reader.ReadSingle();
        goal.feederSettings.iterationsAtStart = reader.ReadInt32();
        goal.feederSettings.minIterationsGood = reader.ReadInt32();
        goal.feederSettings.maxIterationsGood = reader.ReadInt32();
        goal.feederSettings.maxIterationThreshold = reader.ReadSingle();
        boardState.blockAllRotations = reader.ReadBoolean();
        boardState.disableReshuffler = reader.ReadBoolean();
        goal.extraStepsOverride = reader.ReadInt32();
        boardState.goal = goal;
        // Without the flag, pathMap keeps the value the BoardState constructor gave it.
        if (reader.ReadBoolean())
        {
            int[] pathMap = new int[boardState.width*boardState.height];
            for(int i = 0; i < pathMap.Length; i++)
            {
                pathMap[i] = reader.ReadInt32();
            }
            boardState.pathMap = pathMap;
        }
        // Gravity and Init run last, after every field, including the goal and the path map, has
        // been assigned.
        boardState.SetGravity(Int3.down);
        boardState.Init();
        return boardState;
    }

    public void Save(BoardState boardState, string path)
    {
        // File.Create creates the file at path, or overwrites it if it already exists.
        Stream stream = File.Create(path);
        Serialize(stream, boardState);
        stream.Close();
    }

    public BoardState Load(Stream stream)
    {
        // Setting Position requires a seekable stream; the data is always read from offset 0.
        stream.Position = 0;
        return Deserialize(stream);
    }
}
