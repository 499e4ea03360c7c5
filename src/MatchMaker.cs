/*
 * config is static, so the chosen match settings persist across scene loads; OfflineMatch fills it
 * before loading the game scene, and LudoServer reads the online flag and match type from it.
 */
using Sirenix.Utilities;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/MatchMaker")]
public class MatchMaker : ScriptableObject
{
    public static MatchConfig config = new MatchConfig();
}
[System.Serializable]
public class MatchLenght
{
    public string playerCount;
    public MatchData.PlayerType[] matchLenght;
}
public class MatchConfig
{
    public bool onlineGame;
    public MultiplayerManager.MatchType onlineMatchType;
    public MatchData.PlayerType[] playerType = new MatchData.PlayerType[4];
    public int winReward;
}
