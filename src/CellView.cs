/*
 * Draws one board cell and its special elements from CellData onto three layer transforms, and
 * later plays their removal. Most Add methods also reparent the cell to the layer their element
 * needs, so the last one applied decides the layer. Shell, pearl shell and block are recorded when
 * drawn. The matching Transform method can then break them into parts through the caller's
 * animation function and redraw whatever the updated CellData holds.
 */
using System;
using UnityEngine;

public class CellView : MonoBehaviour
{
    private const float SCALE = 0.4f;

    private Transform backLayer;

    private MovieClipPoolHelper blockPoolHelper;

    public CellData cell;

    private GameObject ravelPrefab;

    private MovieClipPoolHelper fetterPoolHelper;

    private MovieClipPoolHelper fogPoolHelper;

    /// <summary>
    /// The standalone fog sprite. Null means none exists yet, and GetSingleFogSpriteTransform
    /// creates one on demand.
    /// </summary>
    private GameObject fogSpriteGO;

    /// <summary>
    /// Loaded in Start, so CreateSingleFogSprite needs Start to have run first.
    /// </summary>
    private GameObject fogSpritePrefab;

    private Transform frontLayer;

    private Transform highFrontLayer;

    /// <summary>
    /// Records the block currently drawn, so TransformBlock knows there are parts to break. It is
    /// set by AddBlock and cleared by TransformBlock.
    /// </summary>
    private CellElementLibItem lastBlock;

    /// <summary>
    /// Records the shell currently drawn, for TransformShell.
    /// </summary>
    private CellElementLibItem lastShell;

    /// <summary>
    /// Records the pearl shell currently drawn, for TransformShellPearl.
    /// </summary>
    private CellElementLibItem lastShellPearl;

    public RavelController ravelController;

    private MovieClipPoolHelper shellPoolHelper;

    /// <summary>
    /// Set only by AddTornado, so it stays null for cells without a tornado.
    /// </summary>
    private UILabel tornadoCounterLabel;

    public PearlController pearlController;

    private void Start()
    {
        fogSpritePrefab = Resources.Load<GameObject>("SpecialTiles/fog_sprite");
    }

    public void Load(CellData cell, Transform backLayer, Transform frontLayer, Transform highFrontLayer)
    {
        this.cell = cell;
        this.backLayer = backLayer;
        this.frontLayer = frontLayer;
        this.highFrontLayer = highFrontLayer;
        // The cell starts on the back layer, and the Add calls below may move it. For example, a
        // cell with a block and a tornado ends on backLayer, because AddTornado runs after
        // AddBlock has moved it to frontLayer.
        transform.parent = backLayer;
        if (cell.shell != null)
        {
            AddShell(cell.shell, cell.shellColor);
        }
        if (cell.shellPearl != null)
        {
            AddShellPearl(cell.shellPearl);
        }
        if (cell.block != null)
        {
            AddBlock(cell.block);
        }
        if (cell.hasFetter)
        {
            AddFetter();
        }
        if (cell.ravel != null)
        {
            AddRavel(cell.ravel);
        }
        if (cell.hasRuneReceiver)
        {
            AddRuneReceiver();
        }
        if (cell.hasFog)
        {
            AddFog();
        }
        if (cell.hasTornado)
        {
            AddTornado();
        }
        if (cell.hasPortal)
        {
            AddPortal();
        }
        if (cell.hasFloor)
        {
            AddFloor();
        }
        if (cell.hasGenerator)
        {
            AddGenerator();
        }
        if (cell.hasChameleon)
        {
            AddChameleon();
        }
        if (cell.hasPearl)
        {
            // The controller is created before AddPearl, which forwards to it. TransformShellPearl
            // also uses it to start the pearl animation.
            pearlController = this.gameObject.AddComponent<PearlController>();
            pearlController.SetCell(cell);
            AddPearl();
        }
    }

    private void AddShell(CellElementLibItem shell, ColorLibItem color = null)
    {
        if (cell.row == 4 && cell.col == 4)
        {
            UnityEngine.Debug.Log("Adding Shell");
        }
        // Gives the eight pieces part1 to part8 under shell_parts the sprites named
        // shellName_parts_N, with every colour channel set to 4.
        Action<string> action = delegate (string shellName)
        {
            for (int i = 1; i < 9; i++)
            {
                transform.Find("shell_parts").Find("part" + i).GetComponent<tk2dSprite>().SetSprite(shellName + "_parts_" + i);
                transform.Find("shell_parts").Find("part" + i).GetComponent<tk2dSprite>().color = new Color(4, 4, 4, 4);
            }
        };
        string text = string.Empty;
        // Coloured shells need a colour. Id 16 becomes shell_<colour id>_2 and id 17 becomes
        // shell_<colour id>_3; colour 5 with id 17 gives shell_5_3 and pieces shell_5_3_parts_1
        // onward. Other coloured ids keep the empty name. Plain shells use shell_00_ plus the id.
        if (shell.isColored)
        {
            if (shell.id == 16)
            {
                text = "shell_" + color.id + "_2";
            }
            else if (shell.id == 17)
            {
                text = "shell_" + color.id + "_3";
            }
        }
        else
        {
            text = "shell_00_" + shell.id;
        }
        transform.Find("shell").GetComponent<tk2dSprite>().SetSprite(text);
        action.Invoke(text);
        transform.Find("shell").gameObject.SetActive(value: true);
        lastShell = shell;
        transform.parent = backLayer;
    }

    private void AddShellPearl(CellElementLibItem shellPearl)
    {
        Action<string> action = delegate (string shellName)
        {
            for (int i = 1; i < 9; i++)
            {
                transform.Find("shell_parts").Find("part" + i).GetComponent<tk2dSprite>().SetSprite(shellName + "_parts_" + i);
                transform.Find("shell_parts").Find("part" + i).GetComponent<tk2dSprite>().color = new Color(4, 4, 4, 4);
            }
        };
        string text = string.Empty;
        // Pearl shells reuse the shell and shell_parts children of ordinary shells, with sprites
        // named shell_2_ plus the id.
        text = "shell_2_" + shellPearl.id;
        transform.Find("shell").GetComponent<tk2dSprite>().SetSprite(text);
        action.Invoke(text);
        transform.Find("shell").gameObject.SetActive(value: true);
        lastShellPearl = shellPearl;
        transform.parent = backLayer;
    }

    private void AddBlock(CellElementLibItem block)
    {
        Action<string> action = delegate (string shellName)
        {
            for (int i = 1; i < 9; i++)
            {
                transform.Find("block_parts").Find("part" + i).GetComponent<tk2dSprite>().SetSprite(shellName + "_parts_" + i);
                transform.Find("block_parts").Find("part" + i).GetComponent<tk2dSprite>().color = new Color(4, 4, 4, 4);
            }
        };
        string text = string.Empty;
        // Only block ids 4, 7 and 14 map to a sprite (trash_1, trash_2, trash_3). Any other id
        // leaves the name empty.
        if (block.id == 4)
        {
            text = "trash_1";
        }
        else if (block.id == 7)
        {
            text = "trash_2";
        }
        else if (block.id == 14)
        {
            text = "trash_3";
        }
        transform.Find("block").GetComponent<tk2dSprite>().SetSprite(text);
        action.Invoke(text);
        transform.Find("block").gameObject.SetActive(value: true);
        lastBlock = block;
        transform.parent = frontLayer;
    }

    private void AddRavel(CellElementLibItem ravelItem)
    {
        // The prefab is loaded once per CellView and reused for later ravels.
        if (ravelPrefab == null)
        {
            ravelPrefab = Resources.Load<GameObject>("Mechanics/ravel");
        }
        GameObject gameObject = UnityEngine.Object.Instantiate(ravelPrefab);
        gameObject.transform.parent = transform;
        transform.parent = frontLayer;
        ravelController = gameObject.GetComponent<RavelController>();
        // The ravel item's id sets the starting state. TransformRavel later calls SetPrevState on
        // this controller.
        ravelController.SetInitialState(ravelItem.id);
    }

    private void AddFetter()
    {
        // Unlike shell and block pieces, the ice pieces keep their own colour; only their sprites
        // ice_parts_1 to ice_parts_8 are set.
        Action<string> action = delegate (string shellName)
        {
            for (int i = 1; i < 9; i++)
            {
                transform.Find("ice_parts").Find("part" + i).GetComponent<tk2dSprite>().SetSprite(shellName + "_parts_" + i);
            }
        };
        transform.Find("ice").GetComponent<tk2dSprite>().SetSprite("ice");
        action.Invoke("ice");
        transform.Find("ice").gameObject.SetActive(value: true);
        transform.parent = frontLayer;
    }

    private void AddPearl()
    {
        pearlController.AddPearl();
    }

    public void RemoveRavel(Action onRavelDestroy = null)
    {
        if (ravelController != null)
        {
            // lockCount is raised before Kill and lowered only in the callback passed to it, so
            // the cell stays locked until the ravel reports it is gone. Clearing ravelController
            // turns a second call into a no-op.
            Action action = delegate
            {
                cell.lockCount--;
            };
            cell.lockCount++;
            ravelController.Kill(onRavelDestroy, action);
            ravelController = null;
        }
    }

    private void AddRuneReceiver()
    {
        transform.parent = highFrontLayer;
        transform.Find("receiver").gameObject.SetActive(value: true);
    }

    private void AddFloor()
    {
        transform.parent = highFrontLayer;
        transform.Find("stupor").gameObject.SetActive(value: true);
    }

    private void AddGenerator()
    {
        transform.parent = highFrontLayer;
        transform.Find("generator").gameObject.SetActive(value: true);
    }

    private void AddFog()
    {
        GameObject gameObject = transform.Find("fog").gameObject;
        gameObject.SetActive(value: true);
        // With worldPositionStays false, the cell keeps its local position, rotation and scale
        // relative to the new layer rather than its world placement.
        transform.SetParent(frontLayer, false);
        Vector3 position = CalcFogPosition(gameObject.transform.position);
        gameObject.transform.position = position;
    }

    /// <summary>
    /// Lowers z by a random amount of up to 0.1, leaving x and y unchanged. For z = -1 the result
    /// lies between -1.1 and -1, so fog on different cells does not all sit at one depth.
    /// </summary>
    private Vector3 CalcFogPosition(Vector3 position)
    {
        float z = position.z;
        float minZ = z - 0.1f;
        float z2 = Garmerel.Random.Range(minZ, z);
        Vector3 result = position;
        result.z = z2;
        return result;
    }

    /// <summary>
    /// Same as AddFog; unlike ShowFog it takes no callback.
    /// </summary>
    public void AddFogSilently()
    {
        AddFog();
    }

    public Transform CreateSingleFogSprite()
    {
        // Replaces the per-cell fog child with a standalone sprite under frontLayer, placed at the
        // cell's world position.
        fogSpriteGO = UnityEngine.Object.Instantiate(fogSpritePrefab);
        fogSpriteGO.transform.position = transform.position;
        fogSpriteGO.transform.parent = frontLayer;
        transform.Find("fog").gameObject.SetActive(value: false);
        return fogSpriteGO.transform;
    }

    public Transform GetSingleFogSpriteTransform()
    {
        if (fogSpriteGO == null)
        {
            CreateSingleFogSprite();
        }
        return fogSpriteGO.transform;
    }

    /// <summary>
    /// Clearing the field lets GetSingleFogSpriteTransform create a fresh sprite later.
    /// </summary>
    public void DestroySingleFogSprite()
    {
        if (fogSpriteGO != null)
        {
            UnityEngine.Object.Destroy(fogSpriteGO);
            fogSpriteGO = null;
        }
    }

    private void AddChameleon()
    {
        GameObject prefab = Resources.Load<GameObject>("SpecialTiles/chameleon_background");
        GameObject gameObject = UnityEngine.Object.Instantiate(prefab);
        gameObject.transform.parent = transform;
        transform.parent = backLayer;
    }

    private void AddTornado()
    {
        GameObject prefab = Resources.Load<GameObject>("SpecialTiles/tornado_background");
        GameObject gameObject = UnityEngine.Object.Instantiate(prefab);
        gameObject.transform.parent = transform;
        tornadoCounterLabel = gameObject.transform.GetComponentInChildren<UILabel>();
        transform.parent = backLayer;
    }

    /// <summary>
    /// Only cells loaded with a tornado have a label. For other cells the text is dropped and a
    /// message is logged.
    /// </summary>
    public void SetTornadoCounterText(string text)
    {
        if (tornadoCounterLabel != null)
        {
            tornadoCounterLabel.text = text;
        }
        else
        {
            Debug.Log("Tornado label is null");
        }
    }

    private void AddPortal()
    {
        CellContent cellContent = ContentHelper.instance.cellContent;
        // This local named transform is the portal instance and hides the component's own
        // transform, so the cell is reached through this.transform. Input portals take priority,
        // then colour-converter outputs, then plain outputs.
        Transform transform = cell.hasPortalInput ? UnityEngine.Object.Instantiate(cellContent.inputPortal) : (cell.hasPortalColorConverter ? UnityEngine.Object.Instantiate(cellContent.outputColorConverterPortal) : UnityEngine.Object.Instantiate(cellContent.outputPortal));
        transform.parent = this.transform;
        transform.localScale = new Vector3(60f, 60f);
        float portalOffset = 35f;
        // After scaling by 60, input portals sit at y = -35 + 1 = -34 and both output kinds at y =
        // 35 - 5 = 30. All of them sit at z = -1 in the cell's local space.
        Vector3 localPosition = cell.hasPortalInput ? new Vector3(0f, (0f - portalOffset) + 1f, -1f) : (cell.hasPortalColorConverter ? new Vector3(0f, portalOffset - 5f, -1f) : new Vector3(0f, portalOffset - 5f, -1f));
        transform.transform.localPosition = localPosition;
        this.transform.parent = backLayer;
    }

    /// <summary>
    /// Meant for after CellData has changed. If a shell was drawn, its sprite is hidden and the
    /// shell_parts pieces go to showPartsFunc with a callback that hides them. Then any shell
    /// CellData still holds is drawn again with its current sprite.
    /// </summary>
    public void TransformShell(Action<GameObject, Action> showPartsFunc)
    {
        if (lastShell != null)
        {
            lastShell = null;
            transform.Find("shell").gameObject.SetActive(value: false);
            Action callback = delegate
            {
                transform.Find("shell_parts").gameObject.SetActive(value: false);
            };
            transform.Find("shell_parts").gameObject.SetActive(value: true);
            showPartsFunc(transform.Find("shell_parts").gameObject, callback);
        }
        if (cell.shell != null)
        {
            AddShell(cell.shell, cell.shellColor);
        }
    }

    public void TransformShellPearl(Action<GameObject, Action> showPartsFunc)
    {
        if (lastShellPearl != null)
        {
            lastShellPearl = null;
            transform.Find("shell").gameObject.SetActive(value: false);
            Action callback = delegate
            {
                transform.Find("shell_parts").gameObject.SetActive(value: false);
            };
            transform.Find("shell_parts").gameObject.SetActive(value: true);
            showPartsFunc(transform.Find("shell_parts").gameObject, callback);
        }
        // Once the pearl shell is gone, a cell holding a pearl starts the pearl animation.
        if (cell.shellPearl == null && cell.hasPearl)
        {
            pearlController.BeginAnim();
        }
        if (cell.shellPearl != null)
        {
            AddShellPearl(cell.shellPearl);
        }
    }

    public void TransformBlock(Action<GameObject, Action> showPartsFunc)
    {
        if (lastBlock != null)
        {
            lastBlock = null;
            transform.Find("block").gameObject.SetActive(value: false);
            Action callback = delegate
            {
                transform.Find("block_parts").gameObject.SetActive(value: false);
            };
            transform.Find("block_parts").gameObject.SetActive(value: true);
            showPartsFunc(transform.Find("block_parts").gameObject, callback);
        }
        if (cell.block != null)
        {
            AddBlock(cell.block);
        }
    }

    public void TransformRavel()
    {
        if (ravelController != null)
        {
            ravelController.SetPrevState();
        }
    }

    /// <summary>
    /// Unlike the Transform methods, this checks no record, so it breaks the ice each time it is
    /// called and does not redraw it.
    /// </summary>
    public void BlowFetter(Action<GameObject, Action> showPartsFunc)
    {
        transform.Find("ice").gameObject.SetActive(value: false);
        Action callback = delegate
        {
            transform.Find("ice_parts").gameObject.SetActive(value: false);
        };
        transform.Find("ice_parts").gameObject.SetActive(value: true);
        showPartsFunc(transform.Find("ice_parts").gameObject, callback);
    }

    public void DeleteFog()
    {
        transform.Find("fog").gameObject.SetActive(value: false);
    }

    public void ShowFog(Action callback)
    {
        AddFog();
        // The callback runs right away after the fog is shown, not after any animation.
        if (callback != null)
        {
            callback();
        }
    }

    public void Cleanup()
    {
        // Only deactivates the cell object; nothing is destroyed or reset.
        gameObject.SetActive(value: false);
    }
}
