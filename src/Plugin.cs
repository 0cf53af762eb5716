using System.Reflection;
using BepInEx;
using ValheimRcon.Commands;

namespace Ratatoskr
{
    /// <summary>
    /// Started by BepInEx: applies the Language setting, reads the saved player names and registers the
    /// commands with ValheimRcon.
    /// </summary>
    [BepInPlugin("ratatoskr", "Ratatoskr", "1.0.0")]
    [BepInDependency(ValheimRcon.Plugin.Guid)]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Translations.Load(Config.Bind("General", "Language", "English", "Item names in this language: a column header of the game's localization tables").Value);
            PlayerNames.Load();
            RconCommandsUtil.RegisterAllCommands(Assembly.GetExecutingAssembly());
        }
    }
}
