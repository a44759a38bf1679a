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
    /// Sets an empty list and applies it, which clears the tasks from the shell. Setting alone
    /// does not reach the shell, since WPF applies a set list only once it has been modified.
    /// </summary>
    public static void RemoveJumpList()
    {
        var jumpList = new JumpList();
        JumpList.SetJumpList(Application.Current, jumpList);
        jumpList.Apply();
    }

    private static JumpTask CreateTask(string title, string arguments) =>
        new JumpTask { Title = title, Arguments = arguments, ApplicationPath = Environment.ProcessPath };
}
