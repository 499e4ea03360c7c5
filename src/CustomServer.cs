/*
 * Builds one button per CustomDataSO asset in the list and lets a password reveal the panel that
 * holds them; each button's click hands its asset to CustomServerApplyer.Apply. The manager
 * publishes itself through a static instance set in Start.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CustomDataButton : MonoBehaviour
{
    private CustomDataSO data;

    [SerializeField]
    TextMeshProUGUI nameText;

    public void Init(CustomDataSO data,string name)
    {
        this.data = data;
        nameText.text = name;
    }
    public void Click()
    {
        CustomServerApplyer.Apply(data);  
    }

}

public class CustomDataManager : MonoBehaviour
{
    public static CustomDataManager instance;

    [SerializeField]
    List<CustomDataSO> customDatas;
    [SerializeField]
    CustomDataButton customDataButton;
    [SerializeField]
    TMP_InputField passwordInput;
    [SerializeField]
    GameObject panel;
    [SerializeField]
    string password = "PASSWORD_PLACEHOLDER";

    List<CustomDataButton> buttonList;

    void Start()
    {
        instance = this;
        foreach (var item in customDatas)
        {
            // Each clone is parented beside the template and switched on, so the template itself
            // can stay inactive in the scene.
            var button = Instantiate(customDataButton, customDataButton.transform.parent);
            button.gameObject.SetActive(true);
            // The label shown is the asset's own name.
            button.Init(item, item.name);
        }
    }
    public void Click()
    {
        // The panel opens only on an exact, case-sensitive match; a wrong entry changes nothing,
        // and nothing here hides the panel again.
        if (password == passwordInput.text)
        {
            panel.SetActive(true);
        }
    }
}
