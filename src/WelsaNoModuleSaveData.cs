/*
 * Empty save-data type that Everest stores with each save file.
 */
namespace Celeste.Mod.WelsaNo;

public class WelsaNoModuleSaveData : EverestModuleSaveData {
}
