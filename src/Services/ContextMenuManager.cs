/*
 * Builds a WPF context menu of preset and saved window sizes, grouped by aspect ratio, and turns
 * clicks into events. GetContextMenu fills one reused ContextMenu. Clicking a size parses its
 * header and raises ResolutionClicked. Saving or deleting a size edits the settings list, empties
 * the menu and raises RefreshContextMenu. HandleMonitorResolution reads the group fields that
 * GetContextMenu sets, so it must run after that method.
 */
using System.Windows.Controls;
using SymeRio.Constants;
using SymeRio.Models.Settings;
using SymeRio.Helpers;

namespace SymeRio.Services;

internal class ContextMenuManager
{
/// <summary>
/// One menu instance lasts for the object's lifetime. GetContextMenu only appends to it, so it must
/// be emptied before another build or every item appears twice.
/// </summary>
private ContextMenu contextMenu { get; set; } = new();
private MenuItem deleteMenuItem;
/// <summary>
/// Group items are kept so HandleMonitorResolution can reach their child sizes; they stay null
/// until GetContextMenu runs.
/// </summary>
private MenuItem menuItem43;
private MenuItem menuItem169;
private MenuItem menuItem1610;
private MenuItem menuItemSquare;

public event EventHandler<Resolution> ResolutionClicked;
public event EventHandler RefreshContextMenu;
public event EventHandler CustomResolutionClicked;
public string ActualResolution { get; set; }

public ContextMenu GetContextMenu()
{

List<MenuItem> menuItems = [
    new MenuItem() { Header = "1280 x 720" },
    new MenuItem() { Header = "1920 x 1080" },
    new MenuItem() { Header = "2560 x 1440" },
];

menuItem43 = new MenuItem() { Header = "4:3" };
menuItems.Add(menuItem43);
List<MenuItem> menuItems4by3 = [
    new MenuItem() { Header = "640 x 480" },
    new MenuItem() { Header = "800 x 600" },
    new MenuItem() { Header = "1024 x 768" },
    new MenuItem() { Header = "1280 x 960" },
    new MenuItem() { Header = "1600 x 1200" },
];

menuItem169 = new MenuItem() { Header = "16:9" };
menuItems.Add(menuItem169);
List<MenuItem> menuItems16by9 = [
    new MenuItem() { Header = "1280 x 720" },
    new MenuItem() { Header = "1600 x 900" },
    new MenuItem() { Header = "1920 x 1080" },
    new MenuItem() { Header = "2560 x 1440" },
];

menuItem1610 = new MenuItem() { Header = "16:10" };
menuItems.Add(menuItem1610);
List<MenuItem> menuItems16by10 = [
    new MenuItem() { Header = "640 x 400" },
    new MenuItem() { Header = "800 x 500" },
    new MenuItem() { Header = "1024 x 640" },
    new MenuItem() { Header = "1280 x 800" },
    new MenuItem() { Header = "1440 x 900" },
    new MenuItem() { Header = "1680 x 1050" },
    new MenuItem() { Header = "1920 x 1200" },
    new MenuItem() { Header = "2560 x 1600" },
];

menuItemSquare = new MenuItem() { Header = "Square" };
menuItems.Add(menuItemSquare);
List<MenuItem> menuItemsSquare = [
    new MenuItem() { Header = "640 x 640" },
    new MenuItem() { Header = "800 x 800" },
    new MenuItem() { Header = "1024 x 1024" },
    new MenuItem() { Header = "1600 x 1600" },
];

foreach (var item in menuItems)
{
    contextMenu.Items.Add(item);
    item.Click += OnResolutionClicked;
}

foreach (var item in menuItems4by3)
{
    menuItem43.Items.Add(item);
    item.Click += OnResolutionClicked;
}

foreach (var item in menuItems16by9)
{
    menuItem169.Items.Add(item);
    item.Click += OnResolutionClicked;
}

foreach (var item in menuItems16by10)
{
    menuItem1610.Items.Add(item);
    item.Click += OnResolutionClicked;
}

foreach (var item in menuItemsSquare)
{
    menuItemSquare.Items.Add(item);
    item.Click += OnResolutionClicked;
}

contextMenu.Items.Add(new Separator());
deleteMenuItem = new MenuItem() { Header = "Delete saved sizes"};
// Each saved size is added twice: once as a selectable top-level item and once as a child of the
// delete item. The delete item is only shown when at least one saved size exists.
var hasSavedResolutions = AddSavedResolutionItems(contextMenu, deleteMenuItem);
var saveMenuItem = new MenuItem() { Header = "Save current"};
saveMenuItem.Click += SaveCurrentMenuItem_Click;
if (hasSavedResolutions)
    contextMenu.Items.Add(deleteMenuItem);
contextMenu.Items.Add(saveMenuItem);
contextMenu.Items.Add(new Separator());
var customMenuItem = new MenuItem() { Header = "Custom" };
customMenuItem.Click += CustomMenuItem_Click;
contextMenu.Items.Add(customMenuItem);

return contextMenu;
}

private void CustomMenuItem_Click(object sender, RoutedEventArgs e)
{
CustomResolutionClicked?.Invoke(this, e);
}

private bool AddSavedResolutionItems(ContextMenu contextMenu, MenuItem deleteMenuItem)
{
    // An empty saved list adds nothing and returns false.
    BindableList<string> resList = SettingsManager.Settings.Resolutions;
    foreach (var res in resList)
    {
        var resMenu = new MenuItem() { Header = res };
        resMenu.Click += OnResolutionClicked;
        contextMenu.Items.Add(resMenu);
        var deleteMenu = new MenuItem() { Header = res };
        deleteMenu.Click += DeleteMenuItem_Click;
        deleteMenuItem.Items.Add(deleteMenu);
    }
    return resList.Count > 0;
}

private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
{
// The header holds the saved text itself, so it serves as the value removed from settings.
var resolutionText = ((MenuItem) sender).Header.ToString();
SettingsManager.Settings.Resolutions.Remove(resolutionText);
// Clearing before the event leaves the shared menu empty, so the next GetContextMenu call rebuilds
// it from the updated list instead of appending to the old items.
contextMenu.Items.Clear();
RefreshContextMenu?.Invoke(this, e);
}

private void SaveCurrentMenuItem_Click(object sender, RoutedEventArgs e)
{
// Whatever ActualResolution holds at click time is appended as-is.
SettingsManager.Settings.Resolutions.Add(ActualResolution);
contextMenu.Items.Clear();
RefreshContextMenu?.Invoke(this, e);
}

private void OnResolutionClicked(object sender, RoutedEventArgs e)
{
var menuItem = sender as MenuItem;
if (menuItem != null)
{
    // Header text such as "1024 x 768" is parsed into a Resolution; a null result raises nothing.
    var resolution = Resolution.ParseResolutionFromText(menuItem.Header.ToString());
    if (resolution != null)
        ResolutionClicked?.Invoke(this, resolution);
}
}

public void HandleMonitorResolution(Size monitorSize)
{
// Separators are not MenuItem, so they arrive as null and are skipped. The four groups' children
// are then handled separately.
foreach (object item in contextMenu.Items)
{
    HandleItemResolution(item as MenuItem, monitorSize);
}
HandleMainItemResolution(menuItem43, monitorSize);
HandleMainItemResolution(menuItem169, monitorSize);
HandleMainItemResolution(menuItem1610, monitorSize);
HandleMainItemResolution(menuItemSquare, monitorSize);
}

private void HandleMainItemResolution(MenuItem menuItem, Size monitorSize)
{
foreach (object item in menuItem.Items)
{
    HandleItemResolution(item as MenuItem, monitorSize);
}
}

private void HandleItemResolution(MenuItem item, Size monitorSize)
{
if (item != null && item.GetType() != typeof(Separator))
{
    var res = Resolution.ParseResolutionFromText(item.Header.ToString());
    if (res != null)
    {
        // Both checks are strict. On a 1920 x 1080 monitor, 1600 x 900 is enabled, but 1920 x 1080
        // is disabled because its width is not smaller. Items whose header does not parse keep
        // their current state.
        if (res.Width < monitorSize.Width)
        {
            if (res.Height < monitorSize.Height)
            {
                item.IsEnabled = true;
                return;
            }
            item.IsEnabled = false;
            return;
        }

        item.IsEnabled = false;
    }
}
}
}
