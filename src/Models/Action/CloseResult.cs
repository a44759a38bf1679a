/*
 * Reports whether a close attempt succeeded, along with the sending window.
 */
using System.Windows;

namespace SymeRio.Models.Action;

public class CloseResult
{
    public bool Succeeded { get; set; }
    public Window Sender;
}
