/*
 * Lets the player set each seat to empty, human or robot with a row of toggles, checks the mix,
 * writes it into MatchMaker.config and loads the game scene. Start shows an exit button that
 * restarts everything when in the offline main menu, and a back button otherwise.
 */
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine;

public class OfflineMatch : MonoBehaviour
{
    [SerializeField] private Option[] options;
    [SerializeField] Button backBtn, exitBtn;

    private void OnEnable()
    {
        for (int i = 0; i < options.Length; i++)
        {
            for (int j = 0; j < options[i].toggles.Length; j++)
            {

                // Defaults on every enable: the first two seats select toggle 1 (human), the rest
                // toggle 0 (empty).
                if ((j == 0 && i >= 2) || (j == 1 && i < 2))
                {
                    options[i].toggles[j].isOn = true;
                }
                else
                {
                    options[i].toggles[j].isOn = false;
                }
            }
        }
    }


    void Start()
    {
        if (MultiplayerManager.Instance.state == MultiplayerManager.State.MainMenuOfline)
        {
            exitBtn.gameObject.SetActive(true);
            exitBtn.onClick.AddListener(() =>
            {
                GameRestarter.RestartComplatly();
            });
        }
        else
        {
            backBtn.gameObject.SetActive(true);
        }
    }
    public void MatchMake()
    {
        int activePlayers = 0;
        int robotPlayers = 0;
        for (int i = 0; i < options.Length; i++)
        {
            // A row with no toggle on gives -1 and, like any index above 2, leaves that seat's
            // previous entry unchanged; options may have no more rows than the four entries of
            // playerType.
            switch (options[i].GetChoosenToggle())
            {
                case 0:
                    MatchMaker.config.playerType[i] = MatchData.PlayerType.empty_user;
                    break;
                case 1:
                    MatchMaker.config.playerType[i] = MatchData.PlayerType.active;
                    activePlayers++;
                    break;
                case 2:
                    MatchMaker.config.playerType[i] = MatchData.PlayerType.robot;
                    robotPlayers++;
                    break;
            }
        }

        MatchMaker.config.onlineGame = false;
        // A valid setup needs at least one human and may not be a single human alone: one human
        // with no robots is refused, while one human with a robot, or two humans, are accepted.
        if (robotPlayers >= 0 && activePlayers >= 1 && (robotPlayers != 0 || activePlayers != 1))
        {
            SceneManager.LoadScene("GameScene");
        }
        else
        {
            CustomPopUpManager.Instance.ShowPopUp("نامعتبر", "تنظیمات انتخابی شما نامعتبر است.", "", "باشه");
        }
    }
}


[System.Serializable]
public class Option
{
    public Toggle[] toggles;
    /// <summary>
    /// Returns the index of the first toggle that is on, or -1 when none is.
    /// </summary>
    public int GetChoosenToggle()
    {
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].isOn)
            {
                return i;
            }
        }

        return -1;
    }
}
