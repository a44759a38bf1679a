/*
 * Edits proxy and logging settings. On load it fills the controls from the shared settings object
 * and the stored proxy credential. On save it writes the choices back, persists them, stores the
 * credential and applies the new log level before closing. Combo boxes map to enum values through
 * each item's Tag text.
 */
using System.Windows;
using System.Windows.Controls;
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Helpers.WinApi;
using SymeRio.Models.Settings;
using SymeRio.Managers;
using System.Linq;

namespace SymeRio.Views.Windows;

public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();
        Loaded += Window_Loaded;

        ProxyAuthModeComboBox.SelectionChanged += ProxyAuthModeComboBox_SelectionChanged;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        var settings = SettingsManager.Settings;

        // With no stored credential, the user name and password fields start empty.
        if (!CredentialManager.ReadCredential(Constants.GENERAL.CREDENTIAL_PROXY, out string userName, out string password))
        {
            userName = "";
            password = "";
        }

        ProxyTypeComboBox.SelectedItem = FindComboBoxItem(ProxyTypeComboBox, settings.ProxyType.ToString().ToLower());
        ProxyHostTextBox.Text = settings.ProxyHost;
        // A port of zero or less shows as an empty box; saving an empty or non-numeric box stores
        // 0 again.
        ProxyPortTextBox.Value = settings.ProxyPort > 0 ? settings.ProxyPort : null;
        ProxyAuthModeComboBox.SelectedItem = FindComboBoxItem(ProxyAuthModeComboBox, settings.ProxyAuthMode.ToString().ToLower());
        ProxyUsernameTextBox.Text = userName;
        ProxyPasswordTextBox.Password = password;
        LogLevelComboBox.SelectedItem = FindComboBoxItem(LogLevelComboBox, settings.LogLevel.ToString().ToLower());
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        var settings = SettingsManager.Settings;

        settings.ProxyType = GetComboBoxSelectedValued<ProxyType>(ProxyTypeComboBox);
        settings.ProxyAuthMode = GetComboBoxSelectedValued<ProxyAuthMode>(ProxyAuthModeComboBox);
        settings.ProxyHost = ProxyHostTextBox.Text;
        settings.ProxyPort = int.TryParse(ProxyPortTextBox.Text, out int port) ? port : 0;
        settings.LogLevel = GetComboBoxSelectedValued<LogLevelName>(LogLevelComboBox);
        
        SettingsManager.SaveSettings();

        CredentialManager.WriteCredential(Constants.GENERAL.CREDENTIAL_PROXY, ProxyUsernameTextBox.Text, ProxyPasswordTextBox.Password);

        LoggingManager.SetLogLevel(settings.LogLevel);

        this.Close();
    }

    private T GetComboBoxSelectedValued<T>(ComboBox comboBox) where T : struct, Enum
    {
        var selected = comboBox.SelectedItem as ComboBoxItem;
        // Parsing ignores case. With no selection, no Tag or an unknown value, TryParse leaves
        // enumValue at default(T), and that value is returned.
        Enum.TryParse<T>(selected?.Tag?.ToString(), true, out var enumValue);
        return enumValue;
    }

    private object? FindComboBoxItem(ComboBox comboBox, string value)
    {
        // Tags are compared exactly, so they must equal the lowercased enum names passed in. With
        // no match the first item is selected, and an empty item list throws.
        return comboBox.Items
            .OfType<ComboBoxItem>()
            .FirstOrDefault(i => i.Tag?.ToString() == value) ?? comboBox.Items[0];
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void OpenLogFileButton_Click(object sender, RoutedEventArgs e)
    {
        if (LoggingManager.IsLogFileExists())
        {
            LoggingManager.OpenLogFile();
        }
        else
        {
            MessageBox.Show("Sorry, can't open. The log file does not exist.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ProxyAuthModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Checks the item's Name, not its Tag, to decide whether the user name and password boxes
        // can be edited.
        var isCustomAuth = (ProxyAuthModeComboBox.SelectedItem as ComboBoxItem)?.Name == "custom";
        ProxyUsernameTextBox.IsEnabled = isCustomAuth;
        ProxyPasswordTextBox.IsEnabled = isCustomAuth;
    }
}
