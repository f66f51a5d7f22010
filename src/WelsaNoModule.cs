/*
 * Everest entry point for WelsaNo. The constructor stores the single instance in Instance and
 * turns on verbose logging. The static accessors cast the base class's settings, session and save
 * data to this module's types, which Everest creates from the Type overrides.
 */
using System;

namespace Celeste.Mod.WelsaNo;

public class WelsaNoModule : EverestModule {
    public static WelsaNoModule Instance { get; private set; }

    public override Type SettingsType => typeof(WelsaNoModuleSettings);
    public static WelsaNoModuleSettings Settings => (WelsaNoModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(WelsaNoModuleSession);
    public static WelsaNoModuleSession Session => (WelsaNoModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(WelsaNoModuleSaveData);
    public static WelsaNoModuleSaveData SaveData => (WelsaNoModuleSaveData) Instance._SaveData;

    public WelsaNoModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(WelsaNoModule), LogLevel.Verbose);
    }

    public override void Load() {

    }

    public override void Unload() {
    }
}
