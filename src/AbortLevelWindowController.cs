/*
 * Confirms leaving a level in progress. Confirming costs one life, saves, returns to the map, logs
 * the level as lost and closes. Cancelling resumes play and closes. Both buttons clear Main's
 * shownQuitConfirm flag. The window opens itself at the end of Start, once both handlers are
 * attached.
 */
using UnityEngine;


using Assets.Game.Scripts.SocialNetworking;
using System;

using Garmerel.Native.Crossplatform;


public class AbortLevelWindowController : WindowController
{
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UILabel textLabel;

    [SerializeField] private GameObject confirmButton;
    [SerializeField] private GameObject cancelBtn;

    private System.Action confirmCallback;

    protected override void Start()
    {
        // Both flags are assigned before base.Start runs.
        showHider = true;
        isCenter = true;
        base.Start();

        UIEventListener.Get(confirmButton).onClick += (_) =>
        {
            Main.instance.shownQuitConfirm = false;
            // The life is removed before Save, so the lost life is in the saved data before the
            // scene changes.
            UserData.instance.life.ChangeCount(-1);
            UserData.instance.Save();
            SceneManager.instance.ShowMap();
            // Whole seconds of real time since the level started, truncated by the cast; for
            // example 125.8 s elapsed logs 125.
            int spendTime = (int)(Time.realtimeSinceStartup - PlayPanel.levelTimeStart);
            LogTable.AddTransactionLevel(LevelScene.levelLib.id, LevelScene.levelData.useBoost, LevelScene.levelData.useTurns,
            LevelScene.levelData.turnsCount, LogTable.TransactionType.LEVEL_LOSING,
            LevelScene.levelData.levelLib.GetCompleteStarsCount(LevelScene.levelData.score), LevelScene.levelData.score,
            spendTime, PlayPanel.match3Self, PlayPanel.match3All);
            this.Close();
        };

        UIEventListener.Get(cancelBtn).onClick += (_) =>
        {
            PlayPanel.instance.Resume();
            Main.instance.shownQuitConfirm = false;
            this.Close();
        };
        Open();
    }

    public void Load(System.Action confirmCallback = null)
    {
        this.confirmCallback = confirmCallback;
    }
}
