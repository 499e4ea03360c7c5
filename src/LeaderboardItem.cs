/*
 * Fills one leaderboard row from a LeaderboardItemData: rank, name, score and the player's piece
 * skins looked up through the multiplayer manager's skin set. Medals appear only on the weekly
 * board, and disabling the row clears them so a reused row starts blank.
 */
using UnityEngine.UI;
using UnityEngine;
using RTLTMPro;

public class LeaderboardItem : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro rank, userName, score;
    [SerializeField] private Image ring, middle;
    [SerializeField] GameObject[] medals;
    [SerializeField] GameObject medalsParent;
    private string userId;

    public void init(LeaderboardItemData data, state leaderboardState)
    {
        userId = data.userId;
        rank.text = data.rank.ToString();
        userName.text = data.displayName;
        score.text = data.score.ToString();
        ring.sprite = MultiplayerManager.Instance.skins.GetRing(data.pieceRingSkin);
        middle.sprite = MultiplayerManager.Instance.skins.GetMiddle(data.pieceMiddleSkin);

        if (leaderboardState == state.weekly)
        {
            medalsParent.SetActive(true);
            // A row refilled while active keeps no medal from its earlier rank.
            foreach (var item in medals)
            {
                item.SetActive(false);
            }
            // Ranks 1 to 3 light their own medal (rank 2 shows medals[1]); ranks 4 to 10 share the
            // last medal; any rank above 10 shows none.
            if (data.rank <= 3)
            {
                medals[data.rank - 1].SetActive(true);
            }
            else if (data.rank <= 10)
            {
                medals[medals.Length - 1].SetActive(true);
            }
        }
        else
        {
            medalsParent.SetActive(false);
        }
    }

    public void OnClick()
    {

    }
    private void OnDisable()
    {
        foreach (var item in medals)
        {
            item.SetActive(false);
        }
        medalsParent.SetActive(false);
    }
}
