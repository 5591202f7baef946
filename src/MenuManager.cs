/*
 * Shows one menu at a time and routes keyboard input to it. Open and Close are the only methods
 * that change current and the static getMenuOpen flag. Update calls them on Escape and when an
 * option is picked.
 */
using UnityEngine;
using HitchLib;

/// <summary>
/// Escape opens the default menu and closes it again; Up and Down move the highlight, PlaceTile
/// picks. While a menu is open, getMenuOpen tells the editor and the hero to ignore input.
/// </summary>
public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// The flag is static, so it holds the result of the last Open or Close by any manager.
    /// </summary>
    public static bool getMenuOpen = false;

    public MenuController[] menus;
    public int defaultMenu;
    /// <summary>
    /// A menu that is open whenever the manager is enabled, and that Escape does not close.
    /// </summary>
    public bool keepOpen;

    public Color normalColor = Color.white;
    public Color highlightColor = Color.white;
    public Color disabledHighlightColor = Color.white;

    private MenuController current;

    void Awake()
    {
        // Every menu starts hidden, so only the menu Open activates is shown.
        foreach (MenuController menu in menus)
        {
            menu.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        if (keepOpen)
        {
            Open(menus[defaultMenu]);
        }
    }

    void OnDisable()
    {
        // Closing on disable clears getMenuOpen, so a disabled manager does not keep input
        // blocked.
        Close();
    }

    void Update()
    {
        if (Input.GetButtonDown("Escape"))
        {
            if (current == null)
            {
                Open(menus[defaultMenu]);
            }
            else if (!keepOpen)
            {
                Close();
            }
            // Escape ends the frame's handling, so Up, Down or a pick pressed in the same frame is
            // ignored.
            return;
        }
        if (current == null)
        {
            return;
        }
        // Selection stays within 0 to Length - 1 and does not wrap: Up at 0 and Down on the last
        // option do nothing.
        if (Input.GetButtonDown("Up") && current.selection > 0)
        {
            current.selection -= 1;
            Highlight();
        }
        if (Input.GetButtonDown("Down") && current.selection < current.options.Length - 1)
        {
            current.selection += 1;
            Highlight();
        }
        if (Input.GetButtonDown("PlaceTile"))
        {
            MenuController.MenuOption option = current.options[current.selection];
            if (option.disabled)
            {
                // A disabled option raises nothing and leaves the menu open.
                return;
            }
            if (option.optionEvent != null)
            {
                // The event is raised before the menu changes, so its listeners still see the old
                // menu as current.
                option.optionEvent.Raise();
            }
            if (option.showMenu != null)
            {
                Open(option.showMenu);
            }
            else if (option.closeMenu)
            {
                Close();
            }
        }
    }

    private void Open(MenuController menu)
    {
        if (current != null)
        {
            current.gameObject.SetActive(false);
        }
        current = menu;
        // Each open starts on the first option, also when a menu is reopened.
        current.selection = 0;
        current.gameObject.SetActive(true);
        getMenuOpen = true;
        Highlight();
    }

    private void Close()
    {
        if (current != null)
        {
            current.gameObject.SetActive(false);
        }
        current = null;
        getMenuOpen = false;
    }

    private void Highlight()
    {
        for (int i = 0; i < current.options.Length; i++)
        {
            MenuController.MenuOption option = current.options[i];
            if (i != current.selection)
            {
                option.buttonText.color = normalColor;
            }
            else
            {
                // Only the selected option gets a highlight colour, with its own colour when it is
                // disabled.
                option.buttonText.color = option.disabled ? disabledHighlightColor : highlightColor;
            }
        }
    }
}
