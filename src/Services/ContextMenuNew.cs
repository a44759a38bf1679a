using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SymeRio.Constants;
using SymeRio.Helpers;
using SymeRio.Models.Settings;

namespace SymeRio.Services;

internal class ContextMenuNew
{
    private ContextMenu contextMenu = new ContextMenu();
    private MenuItem deleteMenuItem;

    // A top-level list of single-resolution items
    private readonly List<string> topLevelSingleResolutions = new List<string>
        {
            "1280 x 720",
            "1920 x 1080",
            "2560 x 1440"
        };

    // A dictionary of aspect ratios and their associated resolutions
    private readonly Dictionary<string, List<string>> aspectRatios =
        new Dictionary<string, List<string>>
        {
            ["4:3"] = new List<string>
            {
                "640 x 480",
                "800 x 600",
                "1024 x 768",
                "1280 x 960",
                "1600 x 1200"
            },
            ["16:9"] = new List<string>
            {
                "1280 x 720",
                "1600 x 900",
                "1920 x 1080",
                "2560 x 1440"
            },
            ["16:10"] = new List<string>
            {
                "640 x 400",
                "800 x 500",
                "1024 x 640",
                "1280 x 800",
                "1440 x 900",
                "1680 x 1050",
                "1920 x 1200",
                "2560 x 1600"
            },
            ["Square"] = new List<string>
            {
                "640 x 640",
                "800 x 800",
                "1024 x 1024",
                "1600 x 1600"
            }
        };

    public event EventHandler<Resolution> ResolutionClicked;
    public event EventHandler RefreshContextMenu;
    public event EventHandler CustomResolutionClicked;

    public string ActualResolution { get; set; }

    /// <summary>
    /// Creates and populates the context menu every time.
    /// </summary>
    public ContextMenu GetContextMenu()
    {
        // Always clear the context menu before building a new one
        contextMenu.Items.Clear();

        // 1) Add the single-resolution items (no extra submenu)
        foreach (var singleRes in topLevelSingleResolutions)
        {
            contextMenu.Items.Add(CreateResolutionMenuItem(singleRes));
        }

        // 2) Add the submenus for each aspect ratio
        foreach (var kvp in aspectRatios)
        {
            // Groups are new each build, so this class keeps no references to them and
            // HandleMonitorResolution must find them through contextMenu.Items.
            var parentMenuItem = new MenuItem
            {
                Header = kvp.Key
            };

            foreach (var resolution in kvp.Value)
            {
                parentMenuItem.Items.Add(CreateResolutionMenuItem(resolution));
            }

            // Add submenu (aspect ratio) to the main context menu
            contextMenu.Items.Add(parentMenuItem);
        }

        // 3) Separator
        contextMenu.Items.Add(new Separator());

        // 4) Saved resolutions
        deleteMenuItem = new MenuItem() { Header = "Delete saved sizes" };
        // Saved sizes are inserted between the first separator and the delete and save items; the
        // delete submenu is shown only when at least one size exists.
        bool hasSavedResolutions = AddSavedResolutionItems(contextMenu, deleteMenuItem);
        if (hasSavedResolutions)
        {
            contextMenu.Items.Add(deleteMenuItem);
        }

        // "Save current" item
        var saveMenuItem = new MenuItem() { Header = "Save current" };
        saveMenuItem.Click += SaveCurrentMenuItem_Click;
        contextMenu.Items.Add(saveMenuItem);

        // 5) Another separator
        contextMenu.Items.Add(new Separator());

        // “Custom” item
        var customMenuItem = new MenuItem() { Header = "Custom" };
        customMenuItem.Click += CustomMenuItem_Click;
        contextMenu.Items.Add(customMenuItem);

        return contextMenu;
    }

    /// <summary>
    /// Helper to create a click-handling item with the given resolution string.
    /// </summary>
    private MenuItem CreateResolutionMenuItem(string resolutionText)
    {
        var menuItem = new MenuItem { Header = resolutionText };
        menuItem.Click += OnResolutionClicked;
        return menuItem;
    }

    /// <summary>
    /// Called when any resolution (single or aspect-ratio) is clicked for screen selection.
    /// </summary>
    private void OnResolutionClicked(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem menuItem)
        {
            var resolution = Resolution.ParseResolutionFromText(menuItem.Header.ToString());
            if (resolution != null)
            {
                ResolutionClicked?.Invoke(this, resolution);
            }
        }
    }

    /// <summary>
    /// Adds any previously saved resolutions into the given menu and delete menu items.
    /// </summary>
    private bool AddSavedResolutionItems(ContextMenu contextMenu, MenuItem deleteMenu)
    {
        BindableList<string> savedResModels = SettingsManager.Settings.Resolutions;

        // No saved resolutions => skip
        if (savedResModels.Count == 0)
            return false;

        foreach (var resolutionText in savedResModels)
        {
            // Directly in the context menu
            contextMenu.Items.Add(CreateResolutionMenuItem(resolutionText));

            // For the "Delete saved sizes" menu
            var deleteMenuItem = new MenuItem { Header = resolutionText };
            deleteMenuItem.Click += DeleteMenuItem_Click;
            deleteMenu.Items.Add(deleteMenuItem);
        }

        return true;
    }

    private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem deleteMenuItem)
        {
            // The Header is the same string used for the resolution
            var resolutionText = deleteMenuItem.Header.ToString();
            SettingsManager.Settings.Resolutions.Remove(resolutionText);

            // Rebuild the context menu
            contextMenu.Items.Clear();
            RefreshContextMenu?.Invoke(this, e);
        }
    }

    private void SaveCurrentMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // ActualResolution is stored as given; if it is null or already saved, that value is added
        // anyway.
        SettingsManager.Settings.Resolutions.Add(ActualResolution);

        // Rebuild the context menu
        contextMenu.Items.Clear();
        RefreshContextMenu?.Invoke(this, e);
    }

    private void CustomMenuItem_Click(object sender, RoutedEventArgs e)
    {
        CustomResolutionClicked?.Invoke(this, e);
    }

    public void HandleMonitorResolution(Size monitorSize)
    {
        // Disable items that are bigger than the monitor resolution
        foreach (var item in contextMenu.Items)
        {
            if (item is MenuItem topLevelItem)
            {
                // Saved sizes stay deletable whatever the monitor.
                if (topLevelItem == deleteMenuItem)
                    continue;

                // Any other item with children is treated as a submenu and only its children are
                // toggled, so the aspect-ratio groups keep their own enabled state.
                if (topLevelItem.HasItems)
                {
                    // For each submenu item
                    foreach (var subItem in topLevelItem.Items)
                    {
                        if (subItem is MenuItem subMenuItem)
                        {
                            ToggleMenuItemEnabled(subMenuItem, monitorSize);
                        }
                    }
                }
                else
                {
                    // Single top-level item
                    ToggleMenuItemEnabled(topLevelItem, monitorSize);
                }
            }
        }
    }

    /// <summary>
    /// Less-than-or-equal means a size exactly equal to the monitor stays enabled, e.g. 1920 x 1080
    /// on a 1920 x 1080 monitor.
    /// </summary>
    private void ToggleMenuItemEnabled(MenuItem menuItem, Size monitorSize)
    {
        var resolution = Resolution.ParseResolutionFromText(menuItem.Header.ToString());
        // Items whose header does not parse, like "Save current" or "Custom", keep whatever
        // enabled state they had.
        if (resolution == null)
            return;

        // Enable only if resolution fits within monitor
        menuItem.IsEnabled = resolution.Width <= monitorSize.Width
                          && resolution.Height <= monitorSize.Height;
    }
}
