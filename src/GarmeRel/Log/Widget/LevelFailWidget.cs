/*
 * Debug HUD control that forces a loss of the current level for a reason picked from a dropdown.
 * Initialize fills the dropdown, and offers the bomb reason only when the level generates timer
 * bombs. LoseClick applies the loss, destroys the widget, toggles its HUD node and closes the HUD.
 */
using System;
using Garmerel.Log.Widget;
using ZalmeNex;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Garmerel.Log.Widget
{

    public class LevelFailWidget : HUDWidget
    {
        [SerializeField]
        private Dropdown _dropdown;

        private const string TURNS_OUT = "Turns out";
        private const string BOMB = "Bomb explosion";

        public LevelFailWidget() : base()
        {
        }

        public override void Initialize()
        {
            _dropdown.AddOptions(CreateOptionList());
        }

        public override void Draw()
        {
        }

        private List<string> CreateOptionList()
        {
            List<string> options = new List<string>();
            options.Add(TURNS_OUT);
            if (LevelScene.levelLib.generateTimerBombs)
            {
                options.Add(BOMB);
            }
            return options;
        }

        public void LoseClick()
        {
            Fail();
            Destroy(gameObject);
            ParentNode.nodeButton.onClick.Invoke();
            HUDDelegate.Instance.CloseHUD();
        }

        private void Fail()
        {
            // The switch matches the visible caption text, so any caption other than the two
            // constants causes no loss.
            switch (_dropdown.captionText.text)
            {
                case TURNS_OUT:
                    LoseByTurns();
                    break;
                case BOMB:
                    LoseByBomb();
                    break;
            }
        }

        private void LoseByTurns()
        {
            // Subtracting all remaining turns takes the count to zero; the additional-moves window
            // then opens with no boost and no callback.
            LevelScene.levelData.DecrementTurnCount(LevelScene.levelData.turnLeftCount);
            WindowsManager.instance.ShowAdditionalMoves(LevelScene.levelData, null, null);
        }

        private void LoseByBomb()
        {
            BoostLibItem boost = BoostLibrary.instance.GetItem(BoostLibrary.ID_ADDITIONAL_TURN_AFTER_LOSE_BOMB);
            // Does nothing if the boost item was not found; otherwise both outcomes of the
            // out-of-moves check restore the timer bombs.
            Action notEnoughMovesAction = () =>
                        {
                            if (boost == null)
                            {
                                return;
                            }
                            if (LevelScene.levelData.CheckOutOfMoves(PFExtension.GetTimestamp()))
                            {
                                PlayPanel.instance.restoreTimerBombs(null);
                            }
                            else
                            {
                                PlayPanel.instance.restoreTimerBombs(null);
                            }
                        };
            
            // Decrements bomb turns by the first timer bomb's turnsTillExplosion, then offers the
            // additional-turn boost with the callback above.
            LevelScene.levelData.DecrementTimerBombsTurns(LevelScene.levelData.TimerBombs[0].turnsTillExplosion);
            WindowsManager.instance.ShowAdditionalMoves(LevelScene.levelData, boost, notEnoughMovesAction);
        }
    }
}
