using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

public class Massage : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro date, title, massageText;

    private System.Action extra;

    public void init(double date, string title, string massage, System.Action extra = null)
    {
        // date is in milliseconds and is divided by 1000 here, which drops the fractional seconds.
        // The time is converted as UTC.
        var DateTime = ConvertUnixTimeToDateTime(date / 1000);
        this.date.text = DateTime.ToPersianDateTime().ToPersianDigitalDateString();
        massageText.text = massage;
        this.title.text = title;
        FixSizeBasedOnTextLenght();
        this.extra = extra;

    }

    private void FixSizeBasedOnTextLenght()
    {
        RectTransform rt2 = massageText.GetComponent<RectTransform>();
        RectTransform rt3 = GetComponent<RectTransform>();
        // The height grows by the difference between the text's preferred height and its current
        // height, so calling this twice would count that growth twice.
        float extra = massageText.preferredHeight - rt2.sizeDelta.y;
        rt3.sizeDelta += new Vector2(0, extra);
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
