// Platform services: the English texts with their #{name} parameters from the game's language file,
// and the back button, which goes to the open dialog when there is one (DialogSystem closes it) and
// to the scene's own back handler otherwise.
using UnityEngine;

public class PlatformTests
{
    // Localization is internal to the game's assembly: its overloads by their parameter form.
    static readonly Type Localization = typeof(Engine).Assembly.GetType("Localization");

    static string Text(string key) => (string)Localization.GetMethod("getLocalization", new[] { typeof(string) }).Invoke(null, new object[] { key });

    static string Text<T>(string key, T parameters) =>
        (string)Localization.GetMethod("getLocalization", new[] { typeof(string), typeof(T) }).Invoke(null, new object[] { key, parameters });

    [Fact]
    public void LocalizationFillsParametersInEachForm()
    {
        const string key = "dialog_purchase_missing_content";
        const string expected = "You are missing 40 coins and 5 ability points. Buy them for 3 qual?";
        var dictionary = new Dictionary<string, string> { { "coins", "40" }, { "abilityPoints", "5" }, { "qual", "3" } };
        LocalizationParameter[] array = dictionary.Select(p => new LocalizationParameter { Key = p.Key, Value = p.Value }).ToArray();

        Assert.Equal(expected, Text(key, dictionary));
        Assert.Equal(expected, Text(key, dictionary.ToArray()));
        Assert.Equal(expected, Text(key, (IList<LocalizationParameter>)array.ToList()));
        Assert.Equal(expected, Text(key, array));
        Assert.Equal(expected, ValmeniaText.LocalizeText(key, dictionary));

        // No parameters leaves the marks; an unknown key gives the key; null gives an empty text.
        Assert.Equal("The game server is under maintenance. #{text}", Text("dialog_maintenance_text", new LocalizationParameter[0]));
        Assert.Equal("no_such_text", Text("no_such_text", dictionary));
        Assert.Equal("", Text(null));
    }

    [Fact]
    public void BackButtonClosesTheOpenDialogBeforeTheScene()
    {
        using GameRun run = GameRun.AtMainMenu();

        // The main menu has no back handler of its own: back closes the dialog.
        DialogBase dialog = OpenConfirm();
        Input.PressKey(KeyCode.Escape);
        Assert.True(run.RunUntil(() => dialog == null, 5), "back did not close the dialog in the main menu");
        Assert.False(DialogSystem.instance.modalityActive);
        Assert.Equal("MainMenu", GameRun.ActiveScene);

        // The event scene handles back: with a dialog open only the dialog closes, then back leaves.
        Engine.Instance.sceneHelper.LoadScene("EventScene");
        Assert.True(run.RunUntil(() => GameRun.Find<EventWindow>() != null, 5), "no event scene");
        dialog = OpenConfirm();
        Input.PressKey(KeyCode.Escape);
        Assert.True(run.RunUntil(() => dialog == null, 5), "back did not close the dialog in the event scene");
        Assert.Equal("EventScene", GameRun.ActiveScene);
        Input.PressKey(KeyCode.Escape);
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu", 5), "back did not leave the event scene");
    }

    static DialogBase OpenConfirm()
    {
        DialogBase dialog = DialogSystem.instance.createDialog(new DialogConfirmDetails
        {
            title = Text("dialog_forfeit_title"),
            content = Text("dialog_forfeit_content"),
            buttonYes = new DialogButtonDetails { buttonTitle = Text("btn_yes") },
        });
        Assert.NotNull(dialog);
        Assert.True(DialogSystem.instance.modalityActive);
        return dialog;
    }
}
