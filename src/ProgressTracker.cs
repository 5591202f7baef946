/*
 * Saves main-game progress to PlayerPrefs as JSON. Awake resets the shared score, relic and key
 * variables and the static gem and room collections, then restores them from the saved string if
 * one exists. Each frame, Update compares the live score and relic count with cached copies and
 * rewrites the save only when either has changed. Key count is reset but not stored, and a change
 * to gems or rooms alone does not start a save.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using HitchLib;

public class ProgressTracker : MonoBehaviour
{
    [Serializable]
    public struct JsonFormat
    {
        public string uuid;
        public int score;
        public int relicCount;
        public Vector2Int[] gemsGot;
        public ScoreTracker.IntPair[] visitedRooms;
    }

    public IntVariable score;
    public IntVariable relicCount;
    public IntVariable keyCount;

    private int trackScore;
    private int trackRelics;

    void Awake()
    {
        LoadState();
    }

    void Update()
    {
        // The caches start at zero, so if the loaded score or relic count is non-zero, the first
        // Update after loading writes the save again.
        if(score != trackScore || relicCount != trackRelics)
        {
            trackScore = score;
            trackRelics = relicCount;
            if(trackRelics > 0)
            {
                // This flag is set once any relic has been counted; LoadState never clears it, so
                // it stays set across resets.
                PlayerPrefs.SetInt("GelBreak_HavePlayed", 1);
            }
            SaveState();
        }
    }

    private void LoadState()
    {
        score.value = 0;
        relicCount.value = 0;
        keyCount.value = 0;
        RoomAnalytics.uuid = "";
        RelicTile.gemsGot.Clear();
        ScoreTracker.visitedRooms.Clear();

        if(PlayerPrefs.HasKey("GelBreak_MainGame"))
        {
            var state = JsonUtility.FromJson<JsonFormat>(PlayerPrefs.GetString("GelBreak_MainGame"));
            RoomAnalytics.uuid = state.uuid;
            score.value = state.score;
            relicCount.value = state.relicCount;
            RelicTile.gemsGot.AddRange(state.gemsGot);
            foreach(var pair in state.visitedRooms)
            {
                ScoreTracker.visitedRooms.Add(pair);
            }
        }
    }

    private void SaveState()
    {
        JsonFormat state = new JsonFormat
        {
            uuid = RoomAnalytics.uuid,
            score = score,
            relicCount = relicCount,
            gemsGot = RelicTile.gemsGot.ToArray(),
        };
        // The room collection is copied into an array sized from its current count, because the
        // save format holds a plain array.
        state.visitedRooms = new ScoreTracker.IntPair[ScoreTracker.visitedRooms.Count];
        ScoreTracker.visitedRooms.CopyTo(state.visitedRooms);

        string json = JsonUtility.ToJson(state);
        PlayerPrefs.SetString("GelBreak_MainGame", json);
    }
}
