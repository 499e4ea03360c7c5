/*
 * Serializable shapes of the leaderboard response: the rows of the shown bucket, the player's own
 * record, the weekly end time in seconds, and per-row rank, score and piece skin ids.
 */
using System.Collections.Generic;
using UnityEngine;
using Nakama.TinyJson;

[System.Serializable]
public class LeaderboardData
{
    public List<LeaderboardItemData> userBucketRecords;
    public List<LeaderboardItemData> ownerBucketRecords;
    public int endTime;
}

[System.Serializable]
public class LeaderboardItemData
{
    public string userId;
    public string displayName;
    public int rank;
    public int score;
    public int pieceMiddleSkin;
    public int pieceRingSkin;
}
