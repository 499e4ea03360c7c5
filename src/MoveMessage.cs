[System.Serializable]
public class MoveMessage
{
    public int playerIndex;
    public int diceIndex;
    /// <summary>
    /// The piece to move; negative when only the die is chosen.
    /// </summary>
    public int selectedIndex;
}
