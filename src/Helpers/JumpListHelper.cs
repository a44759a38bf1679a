using System.Windows.Shell;

namespace SymeRio.Helpers;

/// <summary>
/// The taskbar jump list. Each task starts this exe again with an --exec-task argument, which that
/// second launch hands on to the running instance.
/// </summary>
public static class JumpListHelper
{
    public static void CreateJumpList()
    {
        var jumpList = new JumpList();
        jumpList.JumpItems.Add(CreateTask("Preferences", "--exec-task-preferences"));
        jumpList.JumpItems.Add(CreateTask("About", "--exec-task-about"));
        jumpList.JumpItems.Add(CreateTask("Quit", "--exec-task-quit"));
        // Setting the list also applies it to the shell.
        JumpList.SetJumpList(Application.Current, jumpList);
    }

    /// <summary>
    /// Applies an empty list, which clears the tasks from the shell.
    /// </summary>
    public static void RemoveJumpList()
    {
        JumpList.SetJumpList(Application.Current, new JumpList());
    }

    private static JumpTask CreateTask(string title, string arguments) =>
        new JumpTask { Title = title, Arguments = arguments, ApplicationPath = Environment.ProcessPath };
}
