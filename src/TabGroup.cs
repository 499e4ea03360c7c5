using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabGroup : MonoBehaviour
{
    [SerializeField] private List<Button> tabs;

    /// <summary>
    /// Selects the first tab, as a click on it would.
    /// </summary>
    public void Show()
    {
        tabs[0].onClick.Invoke();
    }
}
