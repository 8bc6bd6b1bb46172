using System;

namespace OneClickCareAPI
{
    /// <summary>The one-click care checks and fixes the presentation and the services start.</summary>
    public interface IOneClickCare
    {
        bool BeginOneClickCare(FixType fixType, CheckType checkType);

        int FixAIssue(int testItem);

        void BeginFixAll(FixType type);
    }

    /// <summary>The settings page's access to the automatic check settings.</summary>
    public interface IOCCConfigSettingManager
    {
        OCCConfigSettings GetConfigSetting();

        void SaveConfigSetting(OCCConfigSettings configSettings);

        OCCConfigSettings RestoreConfigSetting();
    }

    /// <summary>What the one-click care page offers the logic: a message on the page and the end of a run.</summary>
    public interface IOneClickCarePresentation
    {
        void ShowMessage(object owner, Action show);

        void UpdateCompletedOperation(int result, OCCOperation operation, FixType type);
    }
}
