/*
 * Loads the weekly or global leaderboard from the server and draws it into a list of rows that is
 * reused between fetches. Each fetch sets state before calling ShowData, which reads it to choose
 * the visible panel, the medal mode of every row and whether the countdown is filled. Any failure
 * while drawing is rethrown as a ServerException, so the fetch's catch hides the loading overlay
 * and reports it through ErrorHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using Sirenix.Utilities;
using UnityEngine;

public class LeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Each board keeps its own rows under its own placeholder, so switching tabs leaves the other
    /// board's rows in place.
    /// </summary>
    List<LeaderboardItem> _weekly = new List<LeaderboardItem>();
    List<LeaderboardItem> _global = new List<LeaderboardItem>();
    [SerializeField] private LeaderboardItem leaderboardItem, selfRankMudel;
    [SerializeField] private RTLTextMeshPro remainigTime;
    [SerializeField] private GameObject weekly, global;
    [SerializeField] private Transform weeklyPlaceHolder, globalPlaceHolder;
    [Header("Tab Group")]
    [SerializeField] private TabGroup TabGroup;
    /// <summary>
    /// The row for the player's own rank; it is destroyed and recreated on every draw.
    /// </summary>
    private LeaderboardItem _selfRank;
    state state;

    public void OnEnable()
    {
        TabGroup.Show();
    }

    public async void FetchWeekly()
    {
        try
        {
            Loading.Instance.ActiveLoading(true);
            LeaderboardData result = await MultiplayerManager.Instance.GetLeaderboard("get_weekly_records");
            // state must be set before ShowData, which branches on it.
            this.state = state.weekly;
            ShowData(result, _weekly, weeklyPlaceHolder);
            // Loading is hidden only after the rows are drawn; if drawing throws, this line is
            // skipped and the catch hides it instead.
            Loading.Instance.ActiveLoading(false);
        }
        catch (ServerException e)
        {
            Loading.Instance.ActiveLoading(false);
            ErrorHandler.Instance.ShowError(e);
        }
    }
    public async void FetchGlobal()
    {
        try
        {
            Loading.Instance.ActiveLoading(true);
            LeaderboardData result = await MultiplayerManager.Instance.GetLeaderboard("get_global_records");
            this.state = state.global;
            ShowData(result, _global, globalPlaceHolder);
            Loading.Instance.ActiveLoading(false);
        }
        catch (ServerException e)
        {
            Loading.Instance.ActiveLoading(false);
            ErrorHandler.Instance.ShowError(e);
        }

    }

    private void ShowData(LeaderboardData result, List<LeaderboardItem> items, Transform itemsTransform)
    {
        try
        {
            if (state == state.weekly)
            {
                weekly.SetActive(true);
                global.SetActive(false);
                // endTime is read as seconds remaining and is shown only for the weekly board.
                remainigTime.text = fixTimeFormat(result.endTime);
            }
            else
            {
                weekly.SetActive(false);
                global.SetActive(true);
            }

            // The old self-rank row is destroyed even when the new result has no owner record, so
            // a stale rank never stays on screen.
            if (_selfRank != null)
            {
                Destroy(_selfRank.gameObject);
            }

            // Rows are reused by position: with fewer records than rows, the first rows are
            // refilled and the rest destroyed; e.g. 5 rows and 3 records refill rows 0 to 2 and
            // destroy two.
            if (result.userBucketRecords.Count < items.Count)
            {
                //For loop for adding
                int j;
                for (j = 0; j < result.userBucketRecords.Count; j++)
                {
                    items[j].init(result.userBucketRecords[j], state);
                }

                //While loop for deleting
                while (items.Count > j)
                {
                    // j stays at the first surplus index while RemoveAt shifts the later rows down
                    // into it.
                    Destroy(items[j].gameObject);
                    items.RemoveAt(j);
                }
            }
            else
            {
                // With at least as many records as rows, every existing row is refilled and new
                // rows are created for the rest; e.g. 3 rows and 5 records refill 3 and add 2.
                int j;
                //For loop for editing
                for (j = 0; j < items.Count; j++)
                {
                    items[j].init(result.userBucketRecords[j], state);
                }
                //For loop for creating new items
                for (; j < result.userBucketRecords.Count; j++)
                {
                    var tempItem = Instantiate(leaderboardItem, itemsTransform);
                    tempItem.init(result.userBucketRecords[j], state);
                    items.Add(tempItem);
                }
            }
            //Self Rank part
            if (!result.ownerBucketRecords.IsNullOrEmpty())
            {
                // The self-rank row goes under the same placeholder after the list rows, so it
                // appears at the end.
                _selfRank = Instantiate(selfRankMudel, itemsTransform);
                _selfRank.init(result.ownerBucketRecords[0], state);
            }
        }
        catch (Exception)
        {
            // Any exception, such as a missing record list, becomes a ServerException for the
            // fetch method's catch.
            throw new ServerException(ServerException.ErrorCode.GetLeaderbord, "خطا در دریافت اطلاعات");
        }

    }
    /// <summary>
    /// The value is a number of seconds. For example, 90061 gives 1 day, 1 hour and 1 minute.
    /// Seconds are dropped, so anything under a minute gives an empty string.
    /// </summary>
    private string fixTimeFormat(int seconds)
    {
        string formatedTime = "";
        // Whole minutes are split into days, hours and minutes by division and remainder; e.g.
        // 3700 seconds give 61 minutes, then 1 hour with 1 minute left and 0 days.
        int minutes = seconds / 60;
        int hours = minutes / 60;
        minutes %= 60;
        int days = hours / 24;
        hours %= 24;
        // Only nonzero parts are appended, in the order days, hours, minutes, each followed by its
        // unit label.
        if (days != 0)
        {
            formatedTime += days + " روز و";
        }
        if (hours != 0)
        {
            formatedTime += hours + " ساعت و";
        }
        if (minutes != 0)
        {
            formatedTime += minutes + " دقیقه";
        }
        return formatedTime;
    }
}
