using System;
using System.Collections.Generic;
using UnityEngine;
using HitchLib;

/// <summary>
/// Adds score for each room entered the first time; the rooms visited are kept in visitedRooms.
/// </summary>
public class ScoreTracker : MonoBehaviour
{
    [Serializable]
    public struct IntPair
    {
        public int x;
        public int y;

        public IntPair(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    private class MethodEvent : IGameEventListener
    {
        private readonly Action method;
        public MethodEvent(Action method)
        {
            this.method = method;
        }
        public void OnEventRaised()
        {
            method();
        }
    }

    public static HashSet<IntPair> visitedRooms = new HashSet<IntPair>();

    public GameEvent roomInitEvent;
    public IntVariable score;
    public IntVariable screenX;
    public IntVariable screenY;
    public int roomScore = 100;

    private MethodEvent roomInitMethod;

    void Awake()
    {
        roomInitMethod = new MethodEvent(RoomEntered);
    }

    void OnEnable()
    {
        roomInitEvent.RegisterListener(roomInitMethod);
    }

    void OnDisable()
    {
        roomInitEvent.UnregisterListener(roomInitMethod);
    }

    /// <summary>
    /// The room play starts in is not entered, so it scores nothing, now or later.
    /// </summary>
    void Start()
    {
        visitedRooms.Add(new IntPair(screenX, screenY));
    }

    private void RoomEntered()
    {
        if (visitedRooms.Add(new IntPair(screenX, screenY)))
        {
            score.value += roomScore;
        }
    }
}
