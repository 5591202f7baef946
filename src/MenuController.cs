using System;
using UnityEngine;
using TMPro;
using HitchLib;

/// <summary>
/// One menu: its options, in order, and the one highlighted. MenuManager shows it and reads input.
/// </summary>
public class MenuController : MonoBehaviour
{
    [Serializable]
    public class MenuOption
    {
        public TextMeshProUGUI buttonText;
        /// <summary>
        /// Raised when the option is picked.
        /// </summary>
        public GameEvent optionEvent;
        /// <summary>
        /// Menu shown after the pick; with none, closeMenu decides whether the menus close.
        /// </summary>
        public MenuController showMenu;
        public bool closeMenu = true;
        public bool disabled;
    }

    public MenuOption[] options;
    public int selection;
}
