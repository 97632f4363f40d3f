/*
 * Renders one row of a level's goal list. Load picks an icon sprite and count text for the given
 * condition and sets a check sprite by asking the level whether that goal is done. A null
 * condition stands for the score goal and shows the first grading point. The type is matched by an
 * if-else chain; a type not listed leaves sprite and label untouched but still gets the unchecked
 * mark. GetWidth and GetHeight report the label's far edges for layout.
 */
using UnityEngine;

public class LevelConditionItemController : MonoBehaviour
{
    [SerializeField]
    UISprite sprite;
    [SerializeField]
    UILabel label;
    [SerializeField]
    UISprite completeSprite;
    public int value;

    /// <summary>
    /// Kept so callers can see which goal a row shows; null for the score row.
    /// </summary>
    public BaseLevelCondition condition { get; private set; }

    void Start()
    {
    }

    public void Load(BaseLevelCondition condition, LevelData level)
    {
        this.condition = condition;

        // Stays false for any type the chain below doesn't match, which leads to the unchecked
        // sprite.
        bool isComplete = false;

        if (condition == null)
        {
            sprite.spriteName = "ico_condition_01";
            // Shows the first threshold in gradingPoints; an empty array would throw here.
            label.text = level.levelLib.gradingPoints[0].ToString();
            isComplete = level.TestScoreGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.SHELL)
        {
            sprite.spriteName = "ico_condition_29";
            // Count comes from the level's cells rather than from the condition.
            label.text = level.cells.TotalShell().ToString();
            isComplete = level.TestShellGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.PEARLS)
        {
            sprite.spriteName = "ico_condition_pearl";
            label.text = level.GetPearlTotalCount().ToString();
            isComplete = level.TestPearlGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.GUIDE)
        {
            sprite.spriteName = "ico_condition_28";

            // The icon is refined only when the level has exactly one guide condition; otherwise
            // ico_condition_28 stays.
            if (level.levelLib.conditions.guide.Count == 1)
            {
                // These are separate ifs, so the last matching key wins: a condition with keys 10
                // and 11 ends on ico_condition_26, and key 6 alone gives the same icon as the
                // default.
                if (condition.counts.GetDict().ContainsKey(10))
                    sprite.spriteName = "ico_condition_27";
                if (condition.counts.GetDict().ContainsKey(6))
                    sprite.spriteName = "ico_condition_28";
                if (condition.counts.GetDict().ContainsKey(11))
                    sprite.spriteName = "ico_condition_26";
            }

            label.text = condition.GetTotalCount().ToString();
            isComplete = level.TestGuideGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.COLOR)
        {
            sprite.spriteName = "ico_condition_16";
            // Here the checks are else-if, so the lowest key wins: keys 2 and 5 give
            // ico_condition_17; with none of keys 1 to 6 the default stays.
            if (level.levelLib.conditions.color.Count == 1)
            {
                if (condition.counts.GetDict().ContainsKey(1))
                {
                    sprite.spriteName = "ico_condition_16";
                }
                else if (condition.counts.GetDict().ContainsKey(2))
                {
                    sprite.spriteName = "ico_condition_17";
                }
                else if (condition.counts.GetDict().ContainsKey(3))
                {
                    sprite.spriteName = "ico_condition_18";
                }
                else if (condition.counts.GetDict().ContainsKey(4))
                {
                    sprite.spriteName = "ico_condition_19";
                }
                else if (condition.counts.GetDict().ContainsKey(5))
                {
                    sprite.spriteName = "ico_condition_20";
                }
                else if (condition.counts.GetDict().ContainsKey(6))
                {
                    sprite.spriteName = "ico_condition_21";
                }
            }
            label.text = condition.GetTotalCount().ToString();
            isComplete = level.TestColorConditionComplete();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.COLOR_BIRD)
        {
            // COLOR_BIRD and BIRD share an icon but use different completion tests.
            sprite.spriteName = "ico_condition_02";
            label.text = condition.GetTotalCount().ToString();
            isComplete = level.TestColorBirdGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.BIRD)
        {

            sprite.spriteName = "ico_condition_02";
            label.text = condition.GetTotalCount().ToString();
            isComplete = level.TestBirdGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.BOMB)
        {
            sprite.spriteName = "ico_condition_42";
            label.text = condition.GetTotalCount().ToString();
            isComplete = level.TestTimerBombGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.DARK_MATTER)
        {
            sprite.spriteName = "ico_condition_57";
            // Count and completion for this and the next three types come from data held on the
            // level, not from the condition.
            label.text = level.badMechanicsConditionData.GoalCount.ToString();
            isComplete = level.badMechanicsConditionData.TestGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.BAD_MECHANICS)
        {
            sprite.spriteName = "ico_condition_49";
            label.text = level.goodMechanicsConditionData.GoalCount.ToString();
            isComplete = level.goodMechanicsConditionData.TestGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.MOUSE)
        {
            sprite.spriteName = "mouse (1)";
            label.text = level.mouseMechanicsConditionData.GoalCount.ToString();
            isComplete = level.mouseMechanicsConditionData.TestGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.IVY)
        {
            sprite.spriteName = "telce";
            label.text = level.ivyMechanicsConditionData.GoalCount.ToString();
            isComplete = level.ivyMechanicsConditionData.TestGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.NUT)
        {
            sprite.spriteName = "ico_nut";
            label.text = condition.GetTotalCount().ToString();
            isComplete = level.TestNutGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.WREATH)
        {
            sprite.spriteName = "ico_conditions_wreath_60x60";
            label.text = condition.GetTotalCount().ToString();
            isComplete = level.TestBurstBubblesGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.RAVEL)
        {
            sprite.spriteName = "ico_conditions_ravel_60x60";
            // This type and the four below show condition.value instead of GetTotalCount.
            label.text = condition.value.ToString();
            isComplete = level.TestRavelGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.COLOR_BOMB)
        {
            sprite.spriteName = "ico_conditions_colorbomb_60x60";
            label.text = condition.value.ToString();
            isComplete = level.TestColorBombsGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.HPOLOSAT)
        {
            sprite.spriteName = "ico_conditions_hpolosat_60x60";
            label.text = condition.value.ToString();
            isComplete = level.TestHPolosatGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.VPOLOSAT)
        {
            sprite.spriteName = "ico_conditions_vpolosat_60x60";
            label.text = condition.value.ToString();
            isComplete = level.TestVPolosatGoalDone();
        }
        else if (condition.type == BaseLevelCondition.LevelConditionType.BOMB_BONUS)
        {
            sprite.spriteName = "ico_conditions_bomb_60x60";
            label.text = condition.value.ToString();
            isComplete = level.TestBombGoalDone();
        }

        // Every path ends here, so each Load call resets the check mark.
        completeSprite.spriteName = isComplete ? "check01_01" : "check01_02";
    }


    public float GetWidth()
    {
        // Right edge of the label in its parent's space, e.g. x 40 and width 60 give 100.
        return label.transform.localPosition.x + label.width;
    }

    public float GetHeight()
    {
        // Same measure vertically: local y plus label height.
        return label.transform.localPosition.y + label.height;
    }


}
