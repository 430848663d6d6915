/*
 * Edits the settings list through a form whose saved key, _originalSettingKey, decides what save
 * and delete act on. Selecting a Setting in SettingsGrid loads it and records its key, while "new"
 * clears both. On save, a changed key goes to RenameSetting with the old key, and any other case
 * goes to SaveSetting. Delete uses the recorded key, not the text box. Each successful change
 * reloads the data and resets the form to a new setting.
 */
using System.Windows;
using System.Windows.Controls;
using BoekhoudenApp.Core;

namespace BoekhoudenApp.Windows;

public partial class MainWindow
{
    /// <summary>
    /// The key of the setting in the form before editing; null while the form holds a new setting.
    /// </summary>
    private string? _originalSettingKey;

    private void SettingsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SettingsGrid.SelectedItem is Setting setting)
        {
            ShowSettingForm(setting);
        }
    }

    private void NewSetting_Click(object sender, RoutedEventArgs e)
    {
        ShowSettingForm(null);
    }

    private void SaveSetting_Click(object sender, RoutedEventArgs e)
    {
        // The key is trimmed but the value is stored exactly as typed, including surrounding
        // spaces.
        var setting = new Setting(SettingKey.Text.Trim(), SettingValue.Text);
        var originalKey = _originalSettingKey;
        var saved = RunAction(
            SettingsResultText,
            () =>
            {
                // Editing key "a" to "b" renames it. An unchanged key, or a new setting (original
                // key null), goes to SaveSetting.
                if (originalKey is not null && originalKey != setting.Key)
                {
                    _repository.RenameSetting(originalKey, setting);
                }
                else
                {
                    _repository.SaveSetting(setting);
                }
            },
            $"Instelling '{setting.Key}' opgeslagen.");
        if (saved)
        {
            LoadData();
            ShowSettingForm(null);
        }
    }

    private void DeleteSetting_Click(object sender, RoutedEventArgs e)
    {
        // The key the form was loaded with is used, so typing another key before deleting does not
        // change which setting is removed.
        if (_originalSettingKey is not { } key)
        {
            SettingsResultText.Text = "Kies eerst een instelling.";
            return;
        }

        if (Confirm($"Instelling '{key}' verwijderen?")
            && RunAction(SettingsResultText, () => _repository.DeleteSetting(key), $"Instelling '{key}' verwijderd."))
        {
            LoadData();
            ShowSettingForm(null);
        }
    }

    /// <summary>
    /// Fills the form with a setting to change, or empties it and the list's selection for a new
    /// one (null).
    /// </summary>
    private void ShowSettingForm(Setting? setting)
    {
        // Setting the key first means that clearing the grid selection below, which fires
        // SettingsGrid_SelectionChanged, finds no Setting and leaves the empty form as it is.
        _originalSettingKey = setting?.Key;
        if (setting is null)
        {
            SettingsGrid.SelectedItem = null;
        }

        SettingKey.Text = setting?.Key ?? string.Empty;
        SettingValue.Text = setting?.Value ?? string.Empty;
        SettingFormTitle.Text = setting is null ? "Nieuwe instelling" : "Instelling wijzigen";
        SettingSaveButton.Content = setting is null ? "Toevoegen" : "Opslaan";
    }
}
