/*
 * Builds the pools and prefab references used by gem and board effects. InitBoom and InitColorBomb
 * build pools from the Gems/gems prefab, InitBomb and InitLine from the shared effects prefab, and
 * InitBoosts loads single Transform prefabs. extraTime and timerBomb are not stored; they are
 * loaded from Resources on each read.
 */
using UnityEngine;

public class SpecialEffectsContent
{
    public MovieClipPoolHelper bombBigBoom { get; private set; }

    public MovieClipPoolHelper bombBoom { get; private set; }

    public MovieClipPoolHelper bombFront { get; private set; }

    public Transform boostFireDrops { get; private set; }

    public Transform boostGhostFireHit { get; private set; }

    public Transform boostMagicWave { get; private set; }

    public Transform boostMovingGemsHand { get; private set; }

    public MovieClipPoolHelper boom { get; private set; }

    public MovieClipPoolHelper colorBombBlast { get; private set; }

    public MovieClipPoolHelper colorBombPartsBack { get; private set; }

    public MovieClipPoolHelper colorBombPartsFront { get; private set; }

    public MovieClipPoolHelper colorBombToken { get; private set; }

    public GameObject extraTime
    {
        get
        {
            return Resources.Load<GameObject>("SpecialEffects/extraTime/ExtraTime");
        }
    }

    public MovieClipPoolHelper explosion { get; private set; }

    public Transform MagicWaveKommet { get; private set; }

    public MovieClipPoolHelper lineBoom1 { get; private set; }

    public MovieClipPoolHelper lineBoom3 { get; private set; }

    public MovieClipPoolHelper lineFront { get; private set; }

    public MovieClipPoolHelper lineOver1 { get; private set; }

    public MovieClipPoolHelper lineOver3 { get; private set; }

    public MovieClipPoolHelper lineTransform { get; private set; }

    /// <summary>
    /// The shared effects prefab that the bomb and line pools are built from. The constructor loads
    /// it before InitBomb and InitLine run, since both read it.
    /// </summary>
    private GameObject prefab;

    public GameObject timerBomb
    {
        get
        {
            return Resources.Load<GameObject>("SpecialEffects/timerBomb/timerBomb");
        }
    }

    public Transform timerBombBoom { get; private set; }

    public SpecialEffectsContent()
    {
        prefab = Resources.Load<GameObject>("SpecialEffects/effects");
        InitBoom();
        InitBomb();
        InitLine();
        InitColorBomb();
        InitBoosts();
    }

    /// <summary>
    /// Covers all fifteen pool helpers. The Transform prefab references and the two properties
    /// loaded on demand are left untouched.
    /// </summary>
    public void Clear()
    {
        boom.Clear();
        explosion.Clear();
        bombFront.Clear();
        bombBoom.Clear();
        bombBigBoom.Clear();
        lineFront.Clear();
        lineTransform.Clear();
        lineBoom1.Clear();
        lineOver1.Clear();
        lineBoom3.Clear();
        lineOver3.Clear();
        colorBombToken.Clear();
        colorBombPartsFront.Clear();
        colorBombPartsBack.Clear();
        colorBombBlast.Clear();
    }

    private void InitBomb()
    {
        bombFront = new MovieClipPoolHelper(prefab, "bomb_front");
        bombBoom = new MovieClipPoolHelper(prefab, "bomb_boom");
        bombBigBoom = new MovieClipPoolHelper(prefab, "bomb_big_boom");
    }

    private void InitBoom()
    {
        GameObject game = Resources.Load<GameObject>("Gems/gems");
        boom = new MovieClipPoolHelper(game, "boom");
        explosion = new MovieClipPoolHelper(game, "explosion");
        // Resources.Load with typeof(Transform) returns the prefab's Transform, or null if nothing
        // exists at the path, in which case timerBombBoom stays null.
        timerBombBoom = Resources.Load("Gems/TimerBoom", typeof(Transform)) as Transform;
    }

    private void InitBoosts()
    {
        boostGhostFireHit = Resources.Load("SpecialEffects/GhostFire", typeof(Transform)) as Transform;
        boostMovingGemsHand = Resources.Load("SpecialEffects/MovindGems", typeof(Transform)) as Transform;
        boostFireDrops = Resources.Load("SpecialEffects/FireDrops", typeof(Transform)) as Transform;
        boostMagicWave = Resources.Load("SpecialEffects/MagicWave", typeof(Transform)) as Transform;
        MagicWaveKommet = Resources.Load("SpecialEffects/Kommet", typeof(Transform)) as Transform;
    }

    private void InitColorBomb()
    {
        // Builds the four token pools from Gems/gems, just as InitBoom builds boom and explosion.
        GameObject game = Resources.Load<GameObject>("Gems/gems");
        colorBombToken = new MovieClipPoolHelper(game, "token_gem");
        colorBombPartsFront = new MovieClipPoolHelper(game, "token_parts_front");
        colorBombPartsBack = new MovieClipPoolHelper(game, "token_parts_back");
        colorBombBlast = new MovieClipPoolHelper(game, "token_blast");
    }

    private void InitLine()
    {
        lineFront = new MovieClipPoolHelper(prefab, "polosatik_front");
        lineTransform = new MovieClipPoolHelper(prefab, "polosatik_transform");
        lineBoom1 = new MovieClipPoolHelper(prefab, "polosatik_boom1");
        lineOver1 = new MovieClipPoolHelper(prefab, "polosatik_over1");
        lineBoom3 = new MovieClipPoolHelper(prefab, "polosatik_boom3");
        lineOver3 = new MovieClipPoolHelper(prefab, "polosatik_over3");
    }

    /// <summary>
    /// Passes counts to Fill for eleven pools, e.g. 50 each for boom and colorBombBlast and 1 each
    /// for lineOver3 and lineBoom3. lineFront, lineTransform and both colorBomb part pools are not
    /// filled here.
    /// </summary>
    public void Preload()
    {
        boom.Fill(50);
        explosion.Fill(10);
        bombFront.Fill(5);
        bombBoom.Fill(5);
        bombBigBoom.Fill(3);
        lineOver1.Fill(5);
        lineBoom1.Fill(5);
        lineOver3.Fill(1);
        lineBoom3.Fill(1);
        colorBombToken.Fill(5);
        colorBombBlast.Fill(50);
    }


}
