/*
 * Debug HUD nodes that change game state or saved user data, each deriving from HUDNode and
 * calling its base handler. Click nodes act on shared singletons: UserData for money and saves,
 * LevelScene.levelData for turns, PlayPanel for shuffling, and a static flag on IxbeTro. Each
 * IsVisible override gates its node by the scene SceneManager.instance reports and returns false
 * whenever that instance is null. Nodes without an override keep the base visibility. Several
 * toggle nodes add nothing beyond the base call and differ only in visibility.
 */
using UnityEngine;

namespace Garmerel.Log.Node
{
    public class HacksNode : HUDNode
    {
        public HacksNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);

        }
    }

    public class AddMoneyNode : HUDNode
    {
        const int MONEY_TO_ADD = 50000;

        public AddMoneyNode()
            : base()
        {
        }

        public override void OnClick()
        {
            base.OnClick();

            // The currency is looked up at index 2 in CurrencyLibrary, and its name is the key
            // passed to AddCount. Save(true) follows in the same click.
            UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, MONEY_TO_ADD);
            UserData.instance.Save(true);
        }

        public override bool IsVisible()
        {
            // True in any scene other than the load and start scenes, and only once SceneManager
            // exists.
            bool isVisible = SceneManager.instance != null &&
                (SceneManager.instance.IsLoadScene() == false && SceneManager.instance.IsStartScene() == false);
            return isVisible;
        }
    }

    public class DecrementTurnNode : HUDNode
    {
        public DecrementTurnNode() : base() { }

        public override void OnClick()
        {
            base.OnClick();

            // Subtracts one turn per click from LevelScene's static level data. IsVisible returns
            // true only in the level scene.
            LevelScene.levelData.DecrementTurnCount(1);
        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsLevelScene();
            return isVisible;
        }
    }

    public class EraseCloudNode : HUDNode
    {
        public EraseCloudNode() : base() { }

        public override void OnClick()
        {
            base.OnClick();

            // Deletes the cloud save through UserData in a single click. Visibility uses the same
            // load/start-scene exclusion as AddMoneyNode.
            UserData.instance.DeleteCloudSave();
        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null &&
                (SceneManager.instance.IsLoadScene() == false && SceneManager.instance.IsStartScene() == false);
            return isVisible;
        }
    }

    public class LevelDownNode : HUDNode
    {
        public LevelDownNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);

        }

        public override bool IsVisible()
        {
            // Map scene only, as with LevelUpNode and OpenLevelNode. The level win/fail and
            // TransformGems nodes instead require the level scene.
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsMapScene();
            return isVisible;
        }
    }

    public class LevelFailNode : HUDNode
    {
        public LevelFailNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);

        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsLevelScene();
            return isVisible;
        }
    }

    public class LevelUpNode : HUDNode
    {
        public LevelUpNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);

        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsMapScene();
            return isVisible;
        }
    }

    public class LevelWinNode : HUDNode
    {
        public LevelWinNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);

        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsLevelScene();
            return isVisible;
        }
    }

    public class OpenLevelNode : HUDNode
    {
        public OpenLevelNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);

        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsMapScene();
            return isVisible;
        }
    }

    public class RequestModeSetterNode : HUDNode
    {
        public RequestModeSetterNode() : base() { }

        public override void OnClick()
        {
            // The flag flips before the base OnClick, unlike the other click nodes, so it already
            // holds its new value when the base handler runs.
            IxbeTro.MakeTryRequests = !IxbeTro.MakeTryRequests;
            base.OnClick();
        }

    }

    public class SaveLocalNode : HUDNode
    {
        public SaveLocalNode() : base() { }

        public override void OnClick()
        {
            base.OnClick();

            // Serialises UserData to JSON and writes it to a per-player file. The file is created
            // first if absent, then "Saved" is logged.
            string jsonString = UserData.instance.MakeJsonData();
            string path = GetCurrentUserDataFilePath();
            bool isExists = FileManager.GetFileExists(path);
            if (!isExists)
            {
                FileManager.CreateFile(path);
            }

            FileManager.SetFileContents(path, jsonString);
            UnityEngine.Debug.Log("Saved");
        }

        /// <summary>
        /// Builds the path from the platform and id settings; GetUserDataFilePath sets the layout.
        /// </summary>
        string GetCurrentUserDataFilePath()
        {
            string platform = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform);
            string id = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.id);

            return GetUserDataFilePath(platform, id);
        }

        string GetUserDataFilePath(string platform, string id)
        {
            // Example: platform "web" and id "123" give GetPersistentDataPath() +
            // "/UserData/web_123", with no file extension.
            string filename = platform + "_" + id;
            string path = FileManager.GetPersistentDataPath() + "/UserData/" + filename;

            return path;
        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null &&
                (SceneManager.instance.IsLoadScene() == false && SceneManager.instance.IsStartScene() == false);
            return isVisible;
        }
    }

    public class ShuffleNode : HUDNode
    {
        public ShuffleNode() : base() { }

        public override void OnClick()
        {
            base.OnClick();

            // Scene and PlayPanel are re-checked at click time because IsVisible does not check
            // PlayPanel.instance. Otherwise the click only logs a message.
            if (SceneManager.instance != null && SceneManager.instance.IsLevelScene() && PlayPanel.instance != null)
            {
                PlayPanel.instance.ShuffleGems();
            }
            else
            {
                UnityEngine.Debug.Log("Can't shuffle gems from HUD");
            }
        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsLevelScene();
            return isVisible;
        }
    }

    public class TransformGemsNode : HUDNode
    {
        public TransformGemsNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);

        }

        public override bool IsVisible()
        {
            bool isVisible = SceneManager.instance != null && SceneManager.instance.IsLevelScene();
            return isVisible;
        }
    }
}
