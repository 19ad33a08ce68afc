/// <summary>
/// Hands out ids from 1001 to 65535, wrapping back to 1001 after 65535.
/// </summary>
public static class CellIdGenerator {
	private static volatile ushort id = 1000;
	public static ushort GetId() {
        if (id == 65535)
        {
            id = 1000;
        }
        id = (ushort)(id + 1);
        return id;
    }
}
