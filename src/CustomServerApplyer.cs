/*
 * Turns a CustomDataSO's MatchData into JSON and pushes it into the running LudoServer first and
 * then into the client view, so the board can be set to a prepared position.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "custom match data", menuName = "SO/custom match data", order = 0)]
public class CustomDataSO : ScriptableObject
{
    public MatchData data;
}
public class CustomServerApplyer : MonoBehaviour
{
    [SerializeField]
    CustomDataSO data;
    public void Apply()
    {
        Apply(data);     
    }
    public static void Apply(CustomDataSO data)
    {
        // Outside play mode there is no running match, so nothing is applied.
        if (!Application.isPlaying)
        {
            return;
        }
        var dataPrefString = JsonUtility.ToJson(data.data);

        LudoClient.instance.server.ApplyCustomData(dataPrefString);
        // The server call replaces its data without reporting the change, so the client is fed the
        // same JSON here.
        LudoClient.instance.ReciveData(dataPrefString, false);
    }
}
