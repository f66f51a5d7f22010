/*
 * Empty per-session state type that Everest creates for this module.
 */
namespace Celeste.Mod.WelsaNo;

public class WelsaNoModuleSession : EverestModuleSession {
}
