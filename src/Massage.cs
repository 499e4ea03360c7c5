/*
 * Shows one news message with a Persian-calendar date, a title and a body, grows itself to fit the
 * body text, and on click runs an optional callback and hides itself.
 */
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

public class Massage : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro date, title, massageText;

    private System.Action extra;

    public void init(double date, string title, string massage, System.Action extra = null)
    {
        // The date arrives in milliseconds since the Unix epoch; dividing by 1000 and truncating
        // gives whole seconds, so 1500 ms becomes second 1.
        var dateTime = ConvertUnixTimeToDateTime(date / 1000);
        this.date.text = dateTime.ToPersianDateTime().ToPersianDigitalDateString();
        massageText.text = massage;
        this.title.text = title;
        // The body text is set before sizing, so preferredHeight measures the new message.
        FixSizeBasedOnTextLenght();
        this.extra = extra;

    }

    private void FixSizeBasedOnTextLenght()
    {
        RectTransform textRect = massageText.GetComponent<RectTransform>();
        RectTransform rect = GetComponent<RectTransform>();
        // The row grows by however much height the text wants beyond its current box, or shrinks
        // if it wants less.
        float extraHeight = massageText.preferredHeight - textRect.sizeDelta.y;
        rect.sizeDelta += new Vector2(0, extraHeight);
    }

    System.DateTime ConvertUnixTimeToDateTime(double unixtime)
    {
        return System.DateTimeOffset.FromUnixTimeSeconds((long)unixtime).DateTime;
    }

    public void OnClick()
    {
        extra?.Invoke();
        gameObject.SetActive(false);
    }
}
