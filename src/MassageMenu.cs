using System.Collections.Generic;
using UnityEngine;

public class MassageMenu : MonoBehaviour
{
    [SerializeField] private Massage massage;
    [SerializeField] private Transform massagePlaceHolder;

    List<Massage> _liveMassages = new List<Massage>();
    public TabGroup tabGroup;

    public void OnEnable()
    {
        tabGroup.Show();
    }
    public async void ShowNews()
    {
        // Old news is cleared after the await, so a second call that was pending at the same time
        // does not leave both calls' news in the list.
        var result = await MultiplayerManager.Instance.GetNews();
        ResetMassages();

        foreach (var item in result)
        {
            var tempMassage = Instantiate(massage, massagePlaceHolder);
            tempMassage.init(item.date, item.title, item.text, null);
            _liveMassages.Add(tempMassage);
        }
    }

    public void ResetMassages()
    {
        foreach (var item in _liveMassages)
        {
            Destroy(item.gameObject);
        }
        _liveMassages.Clear();
    }
}
