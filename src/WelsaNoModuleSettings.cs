/*
 * Empty settings type that Everest instantiates for this module's options.
 */
namespace Celeste.Mod.WelsaNo;

public class WelsaNoModuleSettings : EverestModuleSettings {
}
