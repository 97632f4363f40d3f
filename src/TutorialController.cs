/*
 * Drives scripted tutorials on levels 0 to 7, mapping each level ID to a scenario and running that
 * scenario as a chain of steps. CheckNeedTutorial is the entry point. For a mapped level whose
 * scenario UserData has not yet marked as passed, it records the level in currentScenario and
 * starts the scenario. Most scenarios open a help window through WindowsManager and continue in a
 * callback that shows TutorialHider and TutorialArrow over chosen cells and waits for PlayPanel
 * events. Each step unsubscribes itself before moving on, and the last step calls FinishScenario,
 * which saves the level as passed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialController
{
    /// <summary>
    /// True only between the boost scenario's first and second steps; UpdateOrientation checks it.
    /// </summary>
    private bool needShowArrowForBoost = false;                                    // нужно ли показать стрелку для ученического бустера
    public enum Scenarios
    {
        INTRODUCE,                         // инструктаж
        MATCH3,                            // пример на три в ряд
        BOMB,                              // пример на бомбочку
        LINE,                              // пример на полоску
        BOMB_AND_LINE,                     // пример на бомбочку с полоской
        CBOMB,                             // пример на инопланетянина
        SHELL,                             // пример на оболочку
        BOOST_WHIP,                        // пример на ученический бустер
    }

    /// <summary>
    /// Maps level ID to scenario and is filled once by InitScenarios. Any ID not in it never gets a
    /// tutorial.
    /// </summary>
    private Dictionary<int, Scenarios> scenarios = new Dictionary<int, Scenarios>();
    /// <summary>
    /// Level ID of the running scenario, or -1 when none is running. FinishScenario reads it to
    /// know which level to save.
    /// </summary>
    private int currentScenario = -1;

    /// <summary>
    /// Built eagerly by the static initialiser, so the constructor's subscription to SceneManager
    /// happens when the type is initialised.
    /// </summary>
    private static readonly TutorialController _instance = new TutorialController();
    public static TutorialController instance       // инстанс класса
    {
        get { return _instance; }
    }

    /// <summary>
    /// конструктор
    /// </summary>
    public TutorialController()
    {
        InitScenarios();
        // Paired with the unsubscription in Clear.
        SceneManager.instance.onScreenOrientationChange += UpdateOrientation;
    }

    /// <summary>
    /// обработчик измнения положения экрана
    /// </summary>
    /// <param name="newOrientation"></param>
    public void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (needShowArrowForBoost) // если нужно показать стрелку для ученического бустера
        {
        }
    }

    /// <summary>
    /// инициализация сценариев
    /// </summary>
    private void InitScenarios() // привязка ID уровня к сценарию
    {
        // Dictionary.Add throws on a repeated key, so each level ID can appear here only once.
        scenarios.Add(0, Scenarios.INTRODUCE);
        scenarios.Add(1, Scenarios.MATCH3);
        scenarios.Add(2, Scenarios.BOMB);
        scenarios.Add(3, Scenarios.LINE);
        scenarios.Add(4, Scenarios.BOMB_AND_LINE);
        scenarios.Add(5, Scenarios.CBOMB);
        scenarios.Add(6, Scenarios.SHELL);
        scenarios.Add(7, Scenarios.BOOST_WHIP);
    }

    /// <summary>
    /// проверка, нужно ли показать сценарий
    /// </summary>
    /// <param name="levelID"></param>
    /// <returns></returns>
    public bool CheckNeedTutorial(int levelID)
    {
        // An unmapped level returns false without consulting saved progress.
        if (!scenarios.ContainsKey(levelID)) return false;

        bool needTutorial = !TestScenatioPassed(levelID);
        // Showing the scenario is a side effect of the check: a true result means the scenario has
        // already been started.
        if (needTutorial) ShowScenario(levelID);
        return needTutorial;
    }

    /// <summary>
    /// проверка, был ли показан сценарий раньше
    /// </summary>
    /// <param name="levelID"></param>
    /// <returns></returns>
    public bool TestScenatioPassed(int levelID)
    {
        return UserData.instance.tutorial.TestScenarioPassed(levelID);
    }

    /// <summary>
    /// получить сценарий по ID уровня
    /// </summary>
    /// <param name="levelID"></param>
    /// <returns></returns>
    public Scenarios GetScenarioByLevelID(int levelID)
    {
        // Unlike CheckNeedTutorial, this does not check the map first, so an unmapped ID makes the
        // indexer throw KeyNotFoundException.
        return scenarios[levelID];
    }

    /// <summary>
    /// показать сценарий
    /// </summary>
    /// <param name="levelID"></param>
    private void ShowScenario(int levelID)
    {
        if (!scenarios.ContainsKey(levelID)) return;

        Scenarios scenario = scenarios[levelID];
        // Every case stores the level ID before starting, so FinishScenario, reached from the
        // scenario's last step, knows which level to mark as passed.
        switch (scenario)
        {
            case Scenarios.INTRODUCE:
                currentScenario = levelID;
                ShowIntroduceScenario(levelID);
                break;
            case Scenarios.MATCH3:
                currentScenario = levelID;
                ShowMatch3Scenario(levelID);
                break;
            case Scenarios.BOMB:
                currentScenario = levelID;
                ShowBombScenario(levelID);
                break;
            case Scenarios.LINE:
                currentScenario = levelID;
                ShowLineScenario(levelID);
                break;
            case Scenarios.BOMB_AND_LINE:
                currentScenario = levelID;
                ShowBombAndLineScenario(levelID);
                break;
            case Scenarios.CBOMB:
                currentScenario = levelID;
                ShowCBombScenario(levelID);
                break;
            case Scenarios.SHELL:
                currentScenario = levelID;
                ShowShellScenario(levelID);
                break;
            case Scenarios.BOOST_WHIP:
                currentScenario = levelID;
                ShowBoostWhipScenario(levelID);
                break;
        }
    }

    /// <summary>
    /// показать сценарий вступления
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowIntroduceScenario(int scenarioID)
    {
        // The intro has no on-screen steps: it grants one ghost fire boost and is marked as passed
        // at once.
        UserData.instance.AddBoost(BoostLibrary.ID_GHOST_FIRE, 1);
        FinishScenario();
    }

    /// <summary>
    /// показать сценарий матча 3
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowMatch3Scenario(int scenarioID)
    {
        // The help window is passed the first step as its callback. The field hints appear only
        // when WindowsManager invokes it.
        WindowsManager.instance.ShowTutorialHelp(scenarioID, Match3ScenarioStep1);
    }
    private void Match3ScenarioStep1()
    {
        // The hider spans four columns starting at row 0, column 1, giving x 35, y -35 and a size
        // of 280 by 70. The arrow sits at x 70, y 0.
        ShowHiderForCells(0, 1, 4);
        ShowArrowForCells(0, 1);
        // Step 2 runs on the next cell hit. Like every later step, it removes its own handler
        // first, so one hit advances exactly one step.
        PlayPanel.instance.onHitCell += Match3ScenarioStep2;
    }
    private void Match3ScenarioStep2()
    {
        PlayPanel.instance.onHitCell -= Match3ScenarioStep2;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        FinishScenario();
    }

    /// <summary>
    /// показать сценарий с бомбочкой
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowBombScenario(int scenarioID)
    {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, BombScenarioStep1);
    }
    private void BombScenarioStep1()
    {
        ShowHiderForCells(1, 3, 2);
        ShowArrowForCells(1, 3);
        PlayPanel.instance.onHitCell += BombScenarioStep2;
    }
    private void BombScenarioStep2()
    {
        PlayPanel.instance.onHitCell -= BombScenarioStep2;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        // The second bomb step switches to a column strip one column wide and four rows tall at
        // row 2, column 4. That gives 70 by 280 at x 245, y 105, with the arrow rotation set to
        // -90.
        ShowHiderForCells(2, 4, 1, 4);
        ShowArrowForCells(2, 4, -90);
        PlayPanel.instance.onHitCell += BombScenarioStep3;
    }
    private void BombScenarioStep3()
    {
        PlayPanel.instance.onHitCell -= BombScenarioStep3;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        FinishScenario();
    }

    /// <summary>
    /// показать сценарий с полоской
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowLineScenario(int scenarioID)
    {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, LineScenarioStep1);
    }
    private void LineScenarioStep1()
    {
        ShowHiderForCells(1, 3, 1, 2);
        ShowArrowForCells(1, 3, -90);
        PlayPanel.instance.onHitCell += LineScenarioStep2;
    }
    private void LineScenarioStep2()
    {
        PlayPanel.instance.onHitCell -= LineScenarioStep2;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        ShowHiderForCells(2, 3, 1, 4);
        ShowArrowForCells(2, 3, -90);
        PlayPanel.instance.onHitCell += LineScenarioStep3;
    }
    private void LineScenarioStep3()
    {
        PlayPanel.instance.onHitCell -= LineScenarioStep3;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        FinishScenario();
    }

    /// <summary>
    /// показать сценарий с бомбочкой и полоской
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowBombAndLineScenario(int scenarioID)
    {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, BombAndLineScenarioStep1);
    }
    private void BombAndLineScenarioStep1()
    {
        ShowHiderForCells(4, 2, 2);
        ShowArrowForCells(4, 2);
        PlayPanel.instance.onHitCell += BombAndLineScenarioStep2;
    }
    private void BombAndLineScenarioStep2()
    {
        PlayPanel.instance.onHitCell -= BombAndLineScenarioStep2;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        FinishScenario();
    }

    /// <summary>
    /// показать сценарий с инопланетянином
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowCBombScenario(int scenarioID)
    {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, CBombScenarioStep1);
    }
    private void CBombScenarioStep1()
    {
        ShowHiderForCells(3, 4, 1, 2);
        ShowArrowForCells(3, 4, -90);
        PlayPanel.instance.onHitCell += CBombScenarioStep2;
    }
    private void CBombScenarioStep2()
    {
        PlayPanel.instance.onHitCell -= CBombScenarioStep2;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        ShowHiderForCells(4, 4, 1, 2);
        ShowArrowForCells(4, 4, -90);
        PlayPanel.instance.onHitCell += CBombScenarioStep3;
    }
    private void CBombScenarioStep3()
    {
        PlayPanel.instance.onHitCell -= CBombScenarioStep3;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        FinishScenario();
    }

    /// <summary>
    /// показать сценарий с оболочкой
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowShellScenario(int scenarioID)
    {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, ShellScenarioStep1);
    }
    private void ShellScenarioStep1()
    {
        ShowHiderForCells(1, 1, 1, 4);
        ShowArrowForCells(1, 1, -90);
        PlayPanel.instance.onHitCell += ShellScenarioStep2;
    }
    private void ShellScenarioStep2()
    {
        PlayPanel.instance.onHitCell -= ShellScenarioStep2;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        FinishScenario();
    }

    /// <summary>
    /// показать сценарий с ученическим бустером
    /// </summary>
    /// <param name="scenarioID"></param>
    private void ShowBoostWhipScenario(int scenarioID)
    {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, BoostWhipScenarioStep1);
    }
    private void BoostWhipScenarioStep1()
    {
        needShowArrowForBoost = true;
        // Adds one ghost fire boost only when the key is missing or the count is zero or less. An
        // existing positive count is left unchanged.
        if (!UserData.instance.boosts.ContainsKey(BoostLibrary.ID_GHOST_FIRE) || UserData.instance.boosts[BoostLibrary.ID_GHOST_FIRE] <= 0)
        {
            UserData.instance.AddBoost(BoostLibrary.ID_GHOST_FIRE, 1);
        }
        // обработать нажатие чтобы показать дальше
        PlayPanel.instance.onGhostFireChooseCell += BoostWhipScenarioStep2;
    }
    private void BoostWhipScenarioStep2()
    {
        PlayPanel.instance.onGhostFireChooseCell -= BoostWhipScenarioStep2;
        needShowArrowForBoost = false;
        TutorialArrow.instance.Hide();
        // Unlike the other steps, this shows only a single hider cell at row 5, column 4 (x 245, y
        // 315, 70 by 70), with no arrow.
        ShowHiderForCells(5, 4);
        PlayPanel.instance.onHitCell += BoostWhipScenarioStep3;
    }
    private void BoostWhipScenarioStep3()
    {
        PlayPanel.instance.onHitCell -= BoostWhipScenarioStep3;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        FinishScenario();
    }

    /// <summary>
    /// завершить сценарий
    /// </summary>
    private void FinishScenario()
    {
        // The guard makes a repeated finish harmless: after the first call currentScenario is -1,
        // so nothing more is saved.
        if (currentScenario >= 0)
        {
            UserData.instance.tutorial.PassScenario(currentScenario);
            currentScenario = -1;
        }
    }

    /// <summary>
    /// показать подложку для выделенных ячеек
    /// </summary>
    /// <param name="baseRow"></param>
    /// <param name="baseCol"></param>
    /// <param name="colCount"></param>
    /// <param name="rowCount"></param>
    private void ShowHiderForCells(int baseRow, int baseCol, int colCount = 1, int rowCount = 1)
    {
        // Column sets x and row sets y, both shifted by -35. For example, row 1, column 3 with two
        // columns gives x 175, y 35, and a width of 70 that is doubled to 140 on the next line.
        Rect hiderRect = new Rect(baseCol * 70 - 35f, baseRow * 70 - 35f, 70, 70);
        hiderRect.width *= colCount;
        hiderRect.height *= rowCount;
        TutorialHider.instance.Show(hiderRect);
    }

    /// <summary>
    /// показать стрелку для ячейки
    /// </summary>
    /// <param name="baseRow"></param>
    /// <param name="baseCol"></param>
    /// <param name="rotation"></param>
    private void ShowArrowForCells(int baseRow, int baseCol, int rotation = 0)
    {
        // Unlike the hider, the arrow rectangle has no -35 shift and is always 70 by 70. For
        // example, row 2, column 4 gives x 280, y 140.
        Rect arrowRect = new Rect(baseCol * 70, baseRow * 70, 70, 70);
        TutorialArrow.instance.Show(arrowRect, rotation);
    }

    /// <summary>
    /// показать стрелку с определенными координатами
    /// </summary>
    /// <param name="position"></param>
    private void ShowArrow(Vector3 position)
    {
        TutorialArrow.instance.Show(position);
    }

    /// <summary>
    /// очистить обсчета событий
    /// </summary>
    public void Clear()
    {
        // Undoes the constructor's subscription and resets the hider and arrow. It does not mark
        // any running scenario as passed.
        SceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
        TutorialHider.instance.Clear();
        TutorialArrow.instance.Clear();
    }
}
