// Stand-ins for the Unity packages that the game's scripts use, written for this project:
// TextMesh Pro (TMPro), RTLTMPro, Sirenix.Utilities (Odin), GameAnalytics (GameAnalyticsSDK) and
// the Persian date extension (global namespace, as Massage.cs has no using for it).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour { public string text = ""; }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36;
        /// <summary>The plainest layout: the text's line count times its font size.</summary>
        public float preferredHeight => (text.Split('\n').Length) * fontSize;
    }
}

namespace RTLTMPro
{
    public class RTLTextMeshPro : TMPro.TextMeshProUGUI { }
}

namespace Sirenix.Utilities
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
    }
}

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public static class GameAnalytics
    {
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01) =>
            Debug.Log("GameAnalytics progression " + status + " " + progression01);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, int score) =>
            Debug.Log("GameAnalytics progression " + status + " " + progression01 + " score " + score);
    }
}

public struct PersianDateTime
{
    public DateTime dateTime;

    public string ToPersianDigitalDateString()
    {
        var calendar = new PersianCalendar();
        return $"{calendar.GetYear(dateTime):0000}/{calendar.GetMonth(dateTime):00}/{calendar.GetDayOfMonth(dateTime):00}";
    }
}

public static class PersianDateTimeExtensions
{
    public static PersianDateTime ToPersianDateTime(this DateTime dateTime) => new PersianDateTime { dateTime = dateTime };
}
