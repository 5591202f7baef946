/*
 * Shows a scrollable list of published levels fetched through RoomAnalytics and starts the chosen
 * one. Raising openEvent calls ShowMenu through a MethodEvent listener; the coroutine disables the
 * main menu, downloads and parses the list, then fades the panel in. While the panel is open and
 * not loading, Update moves the selection, closes the panel or loads the selected level. Loading
 * publishes the level's UUID statically and clears currentLevelData; if that is non-null once the
 * request ends, startLevel is raised, and otherwise the panel closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using HitchLib;

public class PublishedLevelSelector : MonoBehaviour
{
    public CanvasGroup mainFader;
    public CanvasGroup prevFader;
    public CanvasGroup nextFader;
    public TextMeshProUGUI prevTitle;
    public TextMeshProUGUI prevRating;
    public TextMeshProUGUI selectedTitle;
    public TextMeshProUGUI selectedRating;
    public TextMeshProUGUI nextTitle;
    public TextMeshProUGUI nextRating;
    public GameEvent openEvent;
    public GameEvent startLevel;
    public MenuManager menu;

    public RoomAnalytics roomAnalytics;

    [System.Serializable]
    public struct LevelData
    {
        public string levelUUID;
        public string levelName;
        public int levelUpVotes;
        public int levelDownVotes;
    }

    /// <summary>
    /// Adapts a plain delegate to IGameEventListener, so the same instance can be passed to both
    /// RegisterListener and UnregisterListener.
    /// </summary>
    public class MethodEvent : IGameEventListener
    {
        private readonly System.Action method;

        public MethodEvent(System.Action method)
        {
            this.method = method;
        }

        public void OnEventRaised()
        {
            method();
        }
    }

    private int selectionIndex = 0;
    /// <summary>
    /// Starts empty rather than null, so the Length checks in Update and UpdateGraphics work before
    /// any list has loaded.
    /// </summary>
    private LevelData[] levelsToLoad = new LevelData[0];

    private MethodEvent openMethod;

    private bool isOpen = false;
    private bool loading = false;

    public static string currentLevelUUID;
    public static string currentLevelData;
    
    void Awake()
    {
        // Created once here, so OnEnable and OnDisable register and unregister the same listener
        // object.
        openMethod = new MethodEvent(ShowMenu);
        mainFader.alpha = 0;
    }

    void OnEnable()
    {
        openEvent.RegisterListener(openMethod);
    }
    
    void OnDisable()
    {
        openEvent.UnregisterListener(openMethod);
    }

    void Update()
    {
        if(isOpen && !loading && levelsToLoad.Length != 0)
        {
            if(Input.GetButtonDown("Up"))
            {
                // Selection stops at both ends instead of wrapping; for example, with 3 levels,
                // Down at index 2 stays at 2.
                selectionIndex -= 1;
                if(selectionIndex < 0)
                {
                    selectionIndex = 0;
                }
                UpdateGraphics();
            }
            if(Input.GetButtonDown("Down"))
            {
                selectionIndex += 1;
                if(selectionIndex >= levelsToLoad.Length)
                {
                    selectionIndex = levelsToLoad.Length - 1;
                }
                UpdateGraphics();
            }
            // Escape wins: if it and PlaceTile are pressed on the same frame, only the panel
            // closes.
            if(Input.GetButtonDown("Escape"))
            {
                HideMenu();
            }
            else if(Input.GetButtonDown("PlaceTile"))
            {
                StartCoroutine(LoadLevel(selectionIndex));
            }
        }
    }

    void ShowMenu()
    {
        StartCoroutine(COR_ShowMenu());
    }

    void HideMenu()
    {
        StartCoroutine(COR_HideMenu());
    }

    IEnumerator COR_ShowMenu()
    {
        menu.enabled = false;
        yield return GetLevelList();
        // If no levels are held after the request, the panel fades out and the main menu is
        // re-enabled. A failed request keeps whatever list was loaded before.
        if(levelsToLoad.Length == 0)
        {
            yield return COR_HideMenu();
            yield break;
        }
        selectionIndex = 0;
        UpdateGraphics();
        
        yield return Tweening.UIFade(mainFader, null, 1, 0.25f);
        isOpen = true;
    }

    IEnumerator COR_HideMenu()
    {
        isOpen = false;
        menu.enabled = true;
        
        yield return Tweening.UIFade(mainFader, null, 0, 0.25f);
    }

    void UpdateGraphics()
    {
        if(loading)
        {
            selectedTitle.text = "Loading...";
            selectedRating.text = "";

            prevFader.alpha = 0;
            nextFader.alpha = 0;
        }
        if(selectionIndex > 0)
        {
            prevFader.alpha = 1;
            prevTitle.text = levelsToLoad[selectionIndex - 1].levelName;
            prevRating.text = "<color=#050>+" + levelsToLoad[selectionIndex - 1].levelUpVotes + "</color>  <color=#500>-" + levelsToLoad[selectionIndex - 1].levelDownVotes + "</color>";
        }
        else
        {
            prevFader.alpha = 0;
        }
        if(levelsToLoad.Length != 0)
        {
            selectedTitle.text = levelsToLoad[selectionIndex].levelName;
            selectedRating.text = "<color=#0f0>+" + levelsToLoad[selectionIndex].levelUpVotes + "</color>  <color=#f00>-" + levelsToLoad[selectionIndex].levelDownVotes + "</color>";
        }
        // With an empty array, Length - 1 is -1, so the next panel stays hidden.
        if(selectionIndex < (levelsToLoad.Length - 1))
        {
            nextFader.alpha = 1;
            nextTitle.text = levelsToLoad[selectionIndex + 1].levelName;
            nextRating.text = "<color=#050>+" + levelsToLoad[selectionIndex + 1].levelUpVotes + "</color>  <color=#500>-" + levelsToLoad[selectionIndex + 1].levelDownVotes + "</color>";
        }
        else
        {
            nextFader.alpha = 0;
        }
    }

    IEnumerator GetLevelList()
    {
        loading = true;
        UpdateGraphics();

        WWWForm postData = new WWWForm();
        postData.AddField("request", "published_levels");
        yield return roomAnalytics.API_GetData(postData);
        if(RoomAnalytics.API_SUCCESS)
        {
            // The reply is trimmed first, so ERROR followed by a newline still counts as failure.
            if(RoomAnalytics.API_RETURN_VALUE.Trim() != "ERROR")
            {
                List<LevelData> levels = new List<LevelData>();
                string[] allLevelData = RoomAnalytics.API_RETURN_VALUE.Split('\n');
                foreach(string levelData in allLevelData)
                {
                    try
                    {
                        // A limit of four parts lets the name keep its commas; for example,
                        // "id,3,1,Hello, world" gives the name "Hello, world".
                        string[] levelBits = levelData.Split(new char[]{','}, 4);
                        // The noparse tags make TextMeshPro show any markup in a level name as
                        // literal text.
                        LevelData level = new LevelData{
                            levelUUID = levelBits[0],
                            levelUpVotes = int.Parse(levelBits[1]),
                            levelDownVotes = int.Parse(levelBits[2]),
                            levelName = "<noparse>" + levelBits[3] + "</noparse>"
                        };
                        levels.Add(level);
                    }
                    catch(System.Exception e)
                    {
                        // A malformed line is logged and skipped. This includes too few fields,
                        // non-numeric votes, or a blank line, which splits into one empty field.
                        Debug.LogError(e);
                        continue;
                    }
                }
                levelsToLoad = levels.ToArray();
            }
        }

        loading = false;
    }

    IEnumerator LoadLevel(int index)
    {
        loading = true;
        UpdateGraphics();

        currentLevelUUID = levelsToLoad[selectionIndex].levelUUID;
        currentLevelData = null;
        yield return roomAnalytics.API_GetLevelData(currentLevelUUID);

        loading = false;
        
        // On success startLevel is raised with the panel still open; on failure the UUID is
        // cleared so no stale level stays selected.
        if(currentLevelData != null)
        {
            startLevel.Raise();
        }
        else
        {
            currentLevelUUID = null;
            HideMenu();
        }
    }
}
